using System;
using System.IO;

namespace AlbeLix.Tools.Application
{
    public static class ImageTools
    {
        /// <summary>
        /// The pack URI of an image in PritaNix's Images folder.
        /// </summary>
        public static string CreatePritaNixImagePackUri(string fileName)
        {
            return "pack://application:,,,/PritaNix;component/Images/" + fileName;
        }

        public static bool IsResourceExists(string packUri)
        {
            try
            {
                return System.Windows.Application.GetResourceStream(new Uri(packUri)) != null;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
