// Stand-in for the maker's online account service ("Live") that the IDE add-ins sign in to before
// the welcome screen shows (IdeServices.ShowWelcomeForm calls Live.WelcomeLogin). That service is
// not to be had; this one signs nobody in: it only notes that the welcome screen asked.
using System;

namespace BranoMex.Everwood.Live
{
    public static class Live
    {
        /// <summary>
        /// Set when the welcome screen last asked to sign in; nobody is ever signed in here.
        /// </summary>
        public static DateTime? LastWelcomeLogin { get; private set; }

        public static bool SignedIn
        {
            get { return false; }
        }

        public static void WelcomeLogin()
        {
            LastWelcomeLogin = DateTime.Now;
        }
    }
}
