using System;
using AlbeLix.Tools.Application;
using PritaNix.Controls.NotifyIcon;
using ZenviRio;
using ZenviRio.Managers;
using Xunit;

namespace UpdateYeti.Tests
{
    /// <summary>
    /// The balloon rules that run without WPF. NotificationScheduler is a WPF element, so its
    /// dropping of balloons with an ignored key (Balloon) cannot run here.
    /// </summary>
    [Collection("AlbeLix settings")]
    public class BalloonRulesTests
    {
        public BalloonRulesTests()
        {
            TestEnvironment.NewFolder();
        }

        [Fact]
        public void NeverShowAgainIsStoredUnderTheKeyTheSchedulerReads()
        {
            var storeName = "Balloons" + Guid.NewGuid().ToString("N");
            Static.PersistentStore = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, storeName);
            var model = new BalloonModel { UniqueIgnoreKey = "updates_available" };

            model.IgnoreThisBalloonInTheFuture();

            var readBack = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, storeName);
            Assert.True(readBack.Get(NotificationScheduler.ignorePrefix + "updates_available", false));
            Assert.False(readBack.Get(NotificationScheduler.ignorePrefix + "network_issue", false));
        }
    }
}
