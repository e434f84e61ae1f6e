using System;
using System.ComponentModel;

namespace BranoMex.DataAbstract.Linq
{
    /// <summary>
    /// At type load, finds whether this is Mono and whether its BindingList&lt;T&gt; raises
    /// ListChanged when an item property changes.
    /// </summary>
    internal static class MonoCompatibility
    {
        static bool fUseMonoWorkaround;

        static MonoCompatibility()
        {
            // find out if we're running inside Mono
            if (Type.GetType("Mono.Runtime") == null)
                return; // running on microsoft CLR

            // Assumes the workaround is needed. Only the ListChanged handler clears this.
            fUseMonoWorkaround = true;

            // Test to check for a Mono bug in the BindingList<T> implementation in 2.x branch
            // https://bugzilla.novell.com/show_bug.cgi?id=483033
            var testBindingList = new BindingList<MonoBindingListTestClass>();
            var testBindableObj = testBindingList.AddNew();
            // Attached after AddNew, so the add itself cannot clear the flag; only the property
            // change can.
            testBindingList.ListChanged += new ListChangedEventHandler(testBindingList_ListChanged);
            // Must differ from the default false, or the setter raises nothing.
            testBindableObj.Change = true;
        }

        public static bool UseMonoWorkaround
        {
            get { return fUseMonoWorkaround; }
            // Lets callers override the detected value.
            set { fUseMonoWorkaround = value; }
        }

        static void testBindingList_ListChanged(object sender, ListChangedEventArgs e)
        {
            fUseMonoWorkaround = false; // the list raised ListChanged, so the Mono bug defined above is not present
        }
    }
}
