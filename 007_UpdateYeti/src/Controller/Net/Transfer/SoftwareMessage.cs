using System;
using System.Security.Policy;
using System.Xml;

namespace UpdateYeti.Controller.Net.Transfer
{
    public class SoftwareMessage
    {
        public string ServerSoftwareId { get { return _serverSoftwareId; } set { _serverSoftwareId = value; } }

        public string[] ApplicationNames { get; set; }
        public string[] Category { get; set; }
        public string License { get; set; }
        public string UpdateKind { get; set; }

        public Url Url { get; set; }
        public Url ApplicationImage { get; set; }

        public bool IconNeededByServer { get; set; }
        public long FileSize { get; set; }

        public string NewVersion { get; set; }

        private string _serverSoftwareId = "";

        public string ClientApplicationVersion { get; set; }
        public string Language { get; set; }
        public string InstallationPath { get; set; }
        public bool IconIsMissing { get; set; }
        public bool MajorUpdateAvailable { get; set; }
        public bool MinorUpdateAvailable { get; set; }
        public double ClientApplicationId { get; set; }
        public string IconUrl { get { return _iconUrl; } set { _iconUrl = value; } }
        private string _iconUrl;

        public void LoadXml(XmlDocument xmldoc)
        {
            if (xmldoc == null) return;
            if (xmldoc.DocumentElement == null) return;

            ApplicationNames = ExtractNodesList("/root/applicationnames/applicaitionname", xmldoc);
            Category = ExtractNodesList("/root/categories/category", xmldoc);
            License = xmldoc.SelectSingleNode("/root/license").InnerText;
            UpdateKind = xmldoc.SelectSingleNode("/root/updatekind").InnerText;
            string url = xmldoc.SelectSingleNode("/root/url").InnerText;
            Url = new Url(url);
            url = xmldoc.SelectSingleNode("/root/imgageurl").InnerText;
            ApplicationImage = new Url(url);
            string iconNeededByServerStr =
                xmldoc.SelectSingleNode("/root/iconnededbyserver").InnerText;
            iconNeededByServerStr = iconNeededByServerStr.Trim().ToLower();
            IconNeededByServer = iconNeededByServerStr.Equals("true");
            
            FileSize = long.Parse(xmldoc.SelectSingleNode("/root/filesize").InnerText.Trim());

            NewVersion = xmldoc.SelectSingleNode("/root/newversion").InnerText;

            Language = xmldoc.SelectSingleNode("/root/Language").InnerText;
            InstallationPath = xmldoc.SelectSingleNode("/root/installationpath").InnerText;
           
            string iconIsMissingStr =
                xmldoc.SelectSingleNode("/root/iconismissing").InnerText;
            iconIsMissingStr = iconIsMissingStr.Trim().ToLower();
            IconIsMissing = iconIsMissingStr.Equals("true");
        }
        private static string[] ExtractNodesList(string path, XmlDocument xmldoc)
        {
            XmlNodeList xmlNodeList = xmldoc.DocumentElement.SelectNodes(path);
            string[] al = new string[1];

            if (xmlNodeList != null)
            {
                al = new string[xmlNodeList.Count];
                for (int i = 0; i < xmlNodeList.Count; i++)
                {
                    al[i] = xmlNodeList[i].InnerText;
                }
            }
            return al;
        }
    }
}
