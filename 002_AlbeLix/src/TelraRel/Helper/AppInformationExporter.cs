/*
 * Writes the given AppInformation as JSON to a file named config in the given directory, replacing
 * any old one.
 */
using System;
using AlbeLix.Tools.Serialization;
using System.IO;
using AlbeLix.Models;

namespace TelraRel.Helper
{
    public class AppInformationExporter
    {
        public static void ExportAppInformation(string directoryName, AppInformation appInfo)
        {
            // Any exception is caught and ignored, so a failed write goes unnoticed by the caller.
            try
            {
                string configFilePath = Path.Combine(directoryName, "config");

                if (File.Exists(configFilePath))
                {
                    File.Delete(configFilePath);
                }

                SerializationHelper.JsonSerializeToFile(appInfo, configFilePath);
            }
            catch (Exception) { }
        }
    }
}
