using System;

namespace BranoMex.SDK.Server
{
    internal sealed class DefaultSessionManagerConfiguration : ISessionManagerConfiguration
    {
        public SessionManagerType ManagerType
        {
            get { return SessionManagerType.Memory; }
        }
        public int Timeout
        {
            get { return 600; }
        }
        public Guid ApplicationId
        {
            // A new Guid is created on every read, so successive reads return different ids.
            get { return Guid.NewGuid(); }
        }
        public string OlympiaHost
        {
            get { return "127.0.0.1"; }
        }
        public int OlympiaPort
        {
            get { return 8011; }
        }
    }
}
