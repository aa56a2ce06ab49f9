using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using AlbeLix.Tools.Application;
using ApiServer;
using GarmeTo;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Tests
{
    /// <summary>
    /// The API stand-in on a copy of its data for the UpdateYeti tests, with the GarmeTo and
    /// UpdateYeti addresses pointed at it (restored on Dispose); the test info file is written first.
    /// </summary>
    internal sealed class YetiServer : IDisposable
    {
        // SpecialRules and FileSystemApplication read it into static fields when they first load,
        // so it is written before any UpdateYeti test runs; its InfoVersion is above the stand-in's,
        // so no later call downloads another over it.
        private const string InfoPlist = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<plist version=""1.0""><dict>
<key>InfoVersion</key><integer>99</integer>
<key>IgnoredUpdatesIf</key><array><string>beta</string></array>
<key>IgnoreFolders</key><array><string>Common Files</string></array>
<key>KnownCollectionFolders</key><array><string>Suites</string></array>
<key>ReplaceTheseServerVersionStringsWithDot</key><array><string>_</string></array>
<key>ReplaceTheseServerVersionStringsIfNameWith</key><dict><key>Foo Editor__#__ build </key><string>.</string></dict>
<key>AdaptationRegistry</key><array><dict><key>ApplicationName</key><string>Java*</string><key>Publisher</key><string>Oracle*</string>
<key>NewRegistryValue</key><string>Java8</string><key>ChangeApplicationName</key><string>Java 8</string></dict></array>
</dict></plist>";

        private static readonly Lazy<bool> InfoFileWritten = new Lazy<bool>(WriteInfoFile);

        private readonly string garmeToUrl = AlbeLix.Properties.Settings.Default.GarmeToUrl;
        private readonly string yetiUrl = UpdateYeti.Properties.Settings.Default.UpdateYetiApiUrl;

        public YetiServer()
        {
            var data = TestEnvironment.NewFolder();
            _ = InfoFileWritten.Value;
            var source = Path.Combine(AppContext.BaseDirectory, "data");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(data, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Promotions and text messages are shown through WPF, which throws here.
            File.Delete(Path.Combine(data, "promotions.xml"));
            File.Delete(Path.Combine(data, "textmessages.xml"));
            // A beta release, for IgnoredUpdatesIf.
            var catalogue = Path.Combine(data, "catalogue.json");
            File.WriteAllText(catalogue, File.ReadAllText(catalogue).Replace("\"version\":\"23.01\"", "\"version\":\"24.01 beta\""));
            Server.Start(GarmeToTests.FreePort(), data);
            AlbeLix.Properties.Settings.Default.GarmeToUrl = Server.BaseUrl + "/api/";
            UpdateYeti.Properties.Settings.Default["UpdateYetiApiUrl"] = Server.BaseUrl + "/api/updateyeti/api.php";
        }

        public StandIn Server { get; } = new StandIn();

        public void Dispose()
        {
            Server.Dispose();
            AlbeLix.Properties.Settings.Default.GarmeToUrl = garmeToUrl;
            UpdateYeti.Properties.Settings.Default["UpdateYetiApiUrl"] = yetiUrl;
        }

        private static bool WriteInfoFile()
        {
            var path = ApplicationTools.GetLocalAppDataPath() + UpdateableInfoProvider.InfoFileName;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Delete(path);
            Static.ZipHelper.WriteTextToZipFile(InfoPlist, UpdateableInfoProvider.InfoEntryName, null, path);
            UpdateableInfoProvider.Instance.Update();
            return true;
        }

        /// <summary>
        /// The entries of the answer's "uy" list, read as GetServerSideSoftwareInfoList reads them
        /// but through the contract of ServersideSoftwareInfo: Json.NET cannot reflect the view
        /// model's icon members, WPF types, where WPF is absent.
        /// </summary>
        public static List<ServersideSoftwareInfoViewModel> Entries(GarmeToCall call)
        {
            var json = XDocument.Parse(call.Response).Root.Element("uy").Value;
            return JsonConvert.DeserializeObject<List<ServersideSoftwareInfoViewModel>>(json, new JsonSerializerSettings { ContractResolver = new BaseClassContract() });
        }

        private class BaseClassContract : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                if (objectType != typeof(ServersideSoftwareInfoViewModel))
                    return base.CreateObjectContract(objectType);
                var contract = base.CreateObjectContract(typeof(ServersideSoftwareInfo));
                contract.DefaultCreator = () => new ServersideSoftwareInfoViewModel();
                return contract;
            }
        }
    }
}
