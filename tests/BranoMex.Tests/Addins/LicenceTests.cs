using System;
using BranoMex.Everwood;
using Microsoft.Win32;
using Xunit;

namespace BranoMex.Tests.Addins
{
    public class LicenceTests
    {
        /// <summary>
        /// This is the code every check returns when no licence exists; uid then stays null.
        /// </summary>
        const int Missing = 6;

        [Fact]
        public void WithoutALicenceEveryConfirmationAnswersThatNoneWasFound()
        {
            var build = Guid.NewGuid();
            string uid;

            Assert.Equal(Missing, IdeServices.ConfirmLicense("2026-01-15", "Everwood.Tests.Product", 1, 2, 0, build, false, out uid));
            Assert.Null(uid);
            Assert.Equal(Missing, IdeServices.ConfirmLicenseWithoutTrial("2026-01-15", "Everwood.Tests.Product", 1, 2, 0, build, false, out uid));
            Assert.Null(uid);
            Assert.Equal(Missing, IdeServices.ValidateLicenseWithTrial("2026-01-15", "Everwood.Tests.Product", 1, 2, 0, build, false, out uid));
            Assert.Null(uid);
            Assert.Equal(Missing, IdeServices.ValidateLicense("2026-01-15", "Everwood.Tests.Product", 1, 2, 0, build, false, out uid));
            Assert.Null(uid);
            // Dates must be in the yyyy-MM-dd form. Any other form throws instead of returning a
            // code.
            Assert.Throws<FormatException>(() => IdeServices.ConfirmLicense("15.01.2026", "Everwood.Tests.Product", 1, 2, 0, build, false, out uid));
        }

        [Fact]
        public void ADownloadThatTheServerRefusesLeavesTheProductUnlicensed()
        {
            const string settings = @"Software\BranoMex\Everwood\License";
            using (var key = Registry.CurrentUser.CreateSubKey(settings))
                key.SetValue("Server", "http://127.0.0.1:1/licenses/");
            try
            {
                string uid;
                Assert.Equal(Missing, IdeServices.DownloadAndConfirmLicense("2026-01-15", "Everwood.Tests.Product", 1, 2, 0, Guid.NewGuid(), false, out uid));
                Assert.Null(uid);
            }
            finally
            {
                // Passing false means a value that is already gone does not throw, so the cleanup
                // cannot hide the test's own outcome.
                using (var key = Registry.CurrentUser.CreateSubKey(settings))
                    key.DeleteValue("Server", false);
            }
        }
    }
}
