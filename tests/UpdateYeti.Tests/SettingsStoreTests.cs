using System;
using System.Linq;
using AlbeLix.Interfaces;
using ZenviRio;
using ZenviRio.Managers;
using Xunit;

namespace UpdateYeti.Tests
{
    /// <summary>
    /// A complex value that is stored and read back whole.
    /// </summary>
    [Serializable]
    public class StoredWindow
    {
        public string Title { get; set; }
        public int Width { get; set; }
    }

    public class SettingsStoreTests
    {
        public SettingsStoreTests()
        {
            TestEnvironment.NewFolder();
        }

        [Fact]
        public void XmlManagerStoresTypedValuesAndASecondKeeperReadsThem()
        {
            // A unique app name makes the XML store start empty.
            var appName = "XmlStore" + Guid.NewGuid().ToString("N");
            StoresAndReadsBack(() => new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, appName));
        }

        [Fact]
        public void IniManagerStoresTypedValuesInItsFolderAndASecondKeeperReadsThem()
        {
            var folder = TestEnvironment.NewFolder();
            StoresAndReadsBack(() => new SettingsKeeper("IniStore", folder));
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(folder, "IniStore.settings.xml")));
        }

        /// <summary>
        /// Three keepers are created so that reading back shows persisted values, not one
        /// instance's cache.
        /// </summary>
        private static void StoresAndReadsBack(Func<SettingsKeeper> create)
        {
            var first = create();
            IKeyValueStore store = first;
            var when = new DateTime(2024, 5, 17, 8, 30, 0);

            Assert.True(store.Set("name", "Foo Editor"));
            Assert.True(store.Set("enabled", true));
            Assert.True(store.Set("count", 42));
            Assert.True(store.Set("kind", DayOfWeek.Friday));
            Assert.True(store.Set("when", when));
            Assert.True(store.Set("window", new StoredWindow { Title = "Main", Width = 640 }));
            Assert.True(first.SetEntry("colour", "theme", "blue"));
            Assert.True(store.Set("ANTIX_PREF_a", 1));
            Assert.True(store.Set("ANTIX_PREF_b", 2));

            var second = create();
            Assert.Equal("Foo Editor", second.Get("name", "none"));
            Assert.True(second.Get("enabled", false));
            Assert.Equal(42, second.Get("count", 0));
            Assert.Equal(DayOfWeek.Friday, second.Get("kind", DayOfWeek.Monday));
            Assert.Equal(when, second.Get("when", DateTime.MinValue));
            Assert.Equal(640, second.Get<StoredWindow>("window", null).Width);
            // An absent key gives the default that was passed in.
            Assert.Equal("missing", second.Get("absent", "missing"));
            Assert.Equal("blue", second.GetEntry("colour", "theme").Value);
            Assert.Null(second.GetEntry("colour", "other"));
            Assert.Single(second.GetAllEntries("theme"));
            // The order of entries is not relied on, hence the sort.
            Assert.Equal(new[] { "ANTIX_PREF_a", "ANTIX_PREF_b" }, second.GetEntriesThatStartWith("ANTIX_PREF_").Select(e => e.Key).OrderBy(k => k));

            Assert.True(second.RemoveEntry("count"));
            Assert.True(second.RemoveEntry("window"));
            // Removing a key that is already gone returns false.
            Assert.False(second.RemoveEntry("count"));
            var third = create();
            // Removed keys stay gone for a new keeper, and the others remain.
            Assert.Equal(-1, third.Get("count", -1));
            Assert.Null(third.Get<StoredWindow>("window", null));
            Assert.Equal("Foo Editor", third.Get("name", "none"));
        }
    }
}
