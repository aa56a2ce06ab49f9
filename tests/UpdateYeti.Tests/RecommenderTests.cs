using System;
using System.Linq;
using AlbeLix.Tools.Application;
using UpdateYeti.Model.Recommender;
using UpdateYeti.Model.Recommender.JsonObjects;
using Xunit;

namespace UpdateYeti.Tests
{
    /// <summary>
    /// The recommender's server side against the stand-in.
    /// </summary>
    [Collection("AlbeLix settings")]
    public class RecommenderTests : IDisposable
    {
        /// <summary>
        /// xUnit calls Dispose after each test, so each test gets a server of its own.
        /// </summary>
        private readonly YetiServer yeti = new YetiServer();

        public void Dispose()
        {
            yeti.Dispose();
        }

        [Fact]
        public void ServerHelperCreatesUpdatesListsAndRemovesARecommendation()
        {
            // With the stored list and the cached list both cleared, the list can only come from
            // the server.
            Static.PersistentStore.RemoveEntry("recommendations");
            RecommendationModel.Recommendations = null;
            var recommendation = new Recommendation { Type = "tipp", Title = "Try Zip Packer", From = "01.01.2024", To = "31.12.2099", TimeToShow = "10" };
            Recommendation Listed() => RecommendationModel.Recommendations.Single(r => r.Uid == recommendation.Uid);

            recommendation.Uid = ServerHelper.CreateRecommendation(new[] { recommendation }).Single().Uid;
            recommendation.Title = "Zip Packer 24 is out";
            var updated = ServerHelper.UpdateRecommendation(new[] { recommendation }).Single();
            ServerHelper.DownloadRecommendations();

            Assert.Equal((3, true, 3), (recommendation.Uid, updated.Result, updated.Uid));
            Assert.Equal(new[] { 1, 2, 3 }, RecommendationModel.Recommendations.Select(r => r.Uid));
            Assert.Equal(("Zip Packer 24 is out", UploadedType.Uploaded), (Listed().Title, Listed().Uploaded));

            ServerHelper.DeleteRecommendation(recommendation);
            ServerHelper.DownloadRecommendations();

            // Gone from the server: the local copy stays, marked for the next upload, and is saved.
            Assert.Equal(UploadedType.NotUploaded, Listed().Uploaded);
            Assert.Contains("Zip Packer 24 is out", Static.PersistentStore.Get("recommendations", ""));
            var appEndpoint = "/api/" + AlbeLix.Properties.Settings.Default.AppName.ToLower() + "/api.php";
            // Create, update and remove go to the app's endpoint, named by their exact command
            // strings.
            Assert.Equal(new[] { "CreateRecommendation", "UpdateRecommenation", "RemoveRecommenation" },
                yeti.Server.Requests.Where(r => r.Path == appEndpoint).Select(r => r.Fields["command"]));
            // Each DownloadRecommendations sends one GetAllRecommendation to the updateyeti
            // endpoint.
            Assert.Equal(2, yeti.Server.Requests.Count(r => r.Path == "/api/updateyeti/api.php" && r.Fields["command"] == "GetAllRecommendation"));
        }

        [Fact]
        public void TheRecommendersStartListsAllProgramsOfTheServerBeforeAnyViewFollowsTheList()
        {
            // Without the stored list, the programs must come from the server.
            Static.PersistentStore.RemoveEntry("list");

            // What SoftwareRecommendationViewModel starts on a pool thread.
            ServerHelper.DownloadAllPrograms();
            ApplicationBaseInfoList.Create();

            Assert.Equal(new[] { "Bar Browser", "Baz Office Suite", "Foo Editor", "Foo Viewer", "Note Pad Plus", "Quill Mail", "Qux Photo Studio", "Zip Packer" },
                ApplicationBaseInfoList.List.Select(a => a.ApplicationName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Contains(ApplicationBaseInfoList.List, a => a.ApplicationName == "Foo Editor" && a.ApplicationUninstallKey == "Foo_is1");
        }
    }
}
