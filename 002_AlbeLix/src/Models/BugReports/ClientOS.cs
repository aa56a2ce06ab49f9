using System;

namespace AlbeLix.Models.BugReports
{
    /// <summary>
    /// The client machine: operating system, its bitness, the .NET runtime and the UI culture.
    /// </summary>
    public class ClientOS
    {
        public string OsVersion { get; set; }
        public string ServicePack { get; set; }
        public bool Is64BitOperatingSystem { get; set; }
        public bool Is64BitProcess { get; set; }
        public string FrameworkVersion { get; set; }
        public string Culture { get; set; }
        public int ProcessorCount { get; set; }

        public override string ToString()
        {
            return "OS: " + OsVersion + " " + ServicePack + (Is64BitOperatingSystem ? " 64 bit" : " 32 bit") +
                   ", process " + (Is64BitProcess ? "64 bit" : "32 bit") + ", .NET " + FrameworkVersion + ", " + Culture +
                   ", " + ProcessorCount + " processors";
        }
    }
}
