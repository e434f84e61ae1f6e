using System;
using AddinManagement;
using Addins;
using Microsoft.Win32;
using Xunit;

namespace BranoMex.Tests.Addins
{
    public class RegistryTests
    {
        [Fact]
        public void TheAdapterReadsTheCurrentUsersValues()
        {
            // A fresh key per run keeps this test clear of other runs' values, and the finally
            // block removes the whole tree.
            string keyName = @"Software\BranoMex\Everwood\Tests\" + Guid.NewGuid().ToString("N");
            using (var key = Registry.CurrentUser.CreateSubKey(keyName))
            {
                key.SetValue("Name", "Demo");
                key.SetValue("Count", 3);
            }
            try
            {
                var adapter = new RegistryAdapter();
                var values = adapter.LoadValues(keyName);
                Assert.Equal("Demo", values["Name"]);
                Assert.Equal(3, values["Count"]);
                // SetValue returns the stored value when the name exists ("Demo", not "x") and the
                // passed value when it does not.
                Assert.Equal("Demo", adapter.SetValue(keyName, "Name", "x"));
                Assert.Equal("x", adapter.SetValue(keyName, "Missing", "x"));
                // A missing key gives an empty collection, whereas RegistryReader gives null for
                // one.
                Assert.Empty(adapter.LoadValues(keyName + @"\Missing"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(keyName);
            }
        }

        [Fact]
        public void TheReaderReadsTheMachinesValuesAndFallsBackOnMissingOrMistypedOnes()
        {
            string keyName = @"Software\BranoMex\Everwood\Tests\" + Guid.NewGuid().ToString("N");
            // Writing under LocalMachine needs rights to that hive.
            using (var key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                key.SetValue("A", "one");
                key.SetValue("B", "two");
            }
            try
            {
                var reader = new RegistryReader();
                var values = reader.ReadRegistryKeyValues<string>(keyName);
                Assert.Equal("one", values["A"]);
                Assert.Equal("two", values["B"]);
                Assert.Equal("one", reader.ReadRegistryKeyValue(keyName, "A", "default"));
                // A stored value of another type than the default gives back the default: the
                // string "one" read as int yields 7.
                Assert.Equal(7, reader.ReadRegistryKeyValue(keyName, "A", 7));
                Assert.Null(reader.ReadRegistryKeyValues<string>(keyName + @"\Missing"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(keyName);
            }
        }
    }
}
