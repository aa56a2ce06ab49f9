using System;
using System.Windows;
using UpdateYeti;

namespace SoftwareRecommender
{
    /// <summary>
    /// Starts UpdateYeti's App, whose addresses without an assembly name point at UpdateYeti's
    /// resources.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.ResourceAssembly = typeof(App).Assembly;
            App.Main();
        }
    }
}
