using System;
using UpdateYeti;

namespace SoftwareRecommender
{
    /// <summary>
    /// Starts UpdateYeti's App. The application's resources are this assembly's: the project links
    /// UpdateYeti's images, so the addresses without an assembly name resolve here.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            App.Main();
        }
    }
}
