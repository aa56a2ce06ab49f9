/*
 * Picks server-side software entries that may match a locally found application. A first pass
 * keeps entries matching in any one of these ways: the name contains the app name or its
 * camel-case-split form; the name or author name contains the publisher; the author or entry URL
 * contains the about URL; or the URL contains the update URL. If nothing matched, or all
 * possibilities are requested, entries whose name contains any token of two or more characters
 * from the app name and publisher are added. When all possibilities are requested and the list is
 * still empty, the whole server list is returned. All matching uses String.Contains, which is
 * ordinal and case-sensitive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model.Comparing
{
    public class BigServerSideListFilter
    {
        private readonly AppInfoViewModel AppInfoViewModel;
        private readonly List<ServersideSoftwareInfoViewModel> FullServerList;

        public BigServerSideListFilter(AppInfoViewModel appInfoViewModel, List<ServersideSoftwareInfoViewModel> fullServerList)
        {
            FullServerList = fullServerList;
            AppInfoViewModel = appInfoViewModel;
        }

        /// <param name="showAllPossibilities">test all possibilities. This makes no sense except in the autoAssigning List where manual Select Show all possibilitites</param>
        public List<ServersideSoftwareInfoViewModel> FilterServerSideList(bool showAllPossibilities = false)
        {
            var resultList = new List<ServersideSoftwareInfoViewModel>();

            string appName = AppInfoViewModel.ApplicationName;
            // ApplicationName must not be null here, because both this call and the Split below
            // dereference it. For example, "MyApp" becomes "My App".
            string camelCaseTokenizable = SplitCamelCase(appName);


            // Splits on space, comma, hyphen, underscore and exclamation mark; for example,
            // "My-App 2" gives "My", "App" and "2".
            string[] nameParts = appName.Split(new[] { ' ', ',', '-', '_', '!' });
            string[] publisherParts = (AppInfoViewModel.Publisher ?? string.Empty).Split(new[] { ' ', ',', '-', '_', '!' });

            var allParts = new List<string>();
            allParts.AddRange(nameParts);
            allParts.AddRange(publisherParts);

            var displayNameToken = new List<string>();
            foreach (string part in allParts)
            {
                // Keeps only tokens of two or more characters, which drops the empty strings
                // produced by adjacent separators and single characters. For example, "My", "App"
                // and "2" leave "My" and "App".
                if (part.Length > 1)
                    displayNameToken.Add(part);
            }


            // Each test first checks the source field for null, so missing publisher or URL data
            // on either side simply fails that test instead of throwing.
            resultList.AddRange(FullServerList.Where(item =>
                (AppInfoViewModel.ApplicationName != null && item.Name != null && (item.Name.Contains(AppInfoViewModel.ApplicationName) || item.Name.Contains(camelCaseTokenizable)))
                                                       || (AppInfoViewModel.Publisher != null && ((item.Name != null && item.Name.Contains(AppInfoViewModel.Publisher)) || (item.Author != null && item.Author.Name != null && item.Author.Name.Contains(AppInfoViewModel.Publisher))))
                                                       || (AppInfoViewModel.AboutInfoUrl != null && ((item.Author != null && item.Author.Url != null && item.Author.Url.Contains(AppInfoViewModel.AboutInfoUrl)) || (item.Url != null && item.Url.Contains(AppInfoViewModel.AboutInfoUrl)))) 
                                                       || (AppInfoViewModel.UpdateInfoUrl != null && item.Url != null && item.Url.Contains(AppInfoViewModel.UpdateInfoUrl))

            ));


            //If this list gets empty first filter does no result so show all possibilities that has word in allParts
            if (resultList.Count == 0 || showAllPossibilities)
            {
                foreach (ServersideSoftwareInfoViewModel item in FullServerList)
                {
                    foreach (string itemWord in displayNameToken)
                    {
                        if (item.Name != null && item.Name.Contains(itemWord))
                        {
                            // Skips entries already added by the first pass, so the result holds
                            // no duplicates.
                            if (!resultList.Contains(item))
                                resultList.Add(item);
                            // One matching token is enough to include an entry, so its remaining
                            // tokens are not checked.
                            break;
                        }
                    }
                }
            }

            // The full list is used only when all possibilities are requested explicitly. A plain
            // call can still return an empty list.
            if (resultList.Count == 0 && showAllPossibilities)
            {
                resultList.AddRange(FullServerList);
            }

            return resultList;
        }

        

        /// <summary>
        /// Inserts a space before every uppercase letter and trims the leading one, so "MyApp"
        /// becomes "My App" and "XMLTool" becomes "X M L Tool".
        /// </summary>
        public static string SplitCamelCase(string input)
        {
            return Regex.Replace(input, "([A-Z])", " $1", RegexOptions.Compiled).Trim();
        }
    }
}
