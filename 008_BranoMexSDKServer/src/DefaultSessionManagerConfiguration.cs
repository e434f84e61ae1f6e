using System;

namespace BranoMex.SDK.Server
{
    internal sealed class DefaultSessionManagerConfiguration : ISessionManagerConfiguration
    {
        public SessionManagerType ManagerType { get; set; } = SessionManagerType.Memory;
        public int Timeout { get; set; } = 600;
        public Guid OlympiaApplicationId
        {
            // Every read yields a different Guid and writes are discarded, so read it once to keep
            // a stable id.
            get { return Guid.NewGuid(); }
            set { }
        }
        public string OlympiaHost { get; set; } = "127.0.0.1";
        public int OlympiaPort { get; set; } = 8011;
    }
}
