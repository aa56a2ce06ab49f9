using System;
using System.Globalization;
using System.Runtime.InteropServices;
using AlbeLix.Models.BugReports;

namespace AlbeLix.Tools.Windows
{
    public static class OSVersionInfo
    {
        public static ClientOS GetClientOsData()
        {
            return new ClientOS
            {
                OsVersion = Environment.OSVersion.VersionString,
                ServicePack = Environment.OSVersion.ServicePack,
                Is64BitOperatingSystem = Environment.Is64BitOperatingSystem,
                Is64BitProcess = Environment.Is64BitProcess,
                FrameworkVersion = RuntimeInformation.FrameworkDescription,
                Culture = CultureInfo.CurrentUICulture.Name,
                ProcessorCount = Environment.ProcessorCount
            };
        }
    }
}
