/*
 * Hands out increasing integer IDs, starting at 1, from one static counter shared by every caller.
 */
namespace BranoMex.Hydra.Internal
{
    #region "PluginServices"
    public static class PluginServices
    {
        #region "Get e.g. instance ID of plugin"
        //
        // Returns next ID
        //
        private static int fNextID = 0;

        public static int GetNextID()
        {
            // The lock makes increment and read one step, so concurrent callers never get the same
            // ID.
            lock (typeof(PluginServices))
            {
                fNextID++;
                return fNextID;
            }
        }

        #endregion "Get e.g. instance ID of plugin"
    }
    #endregion "PluginServices"
}
