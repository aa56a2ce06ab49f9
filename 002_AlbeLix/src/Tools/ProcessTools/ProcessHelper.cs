using System;
using System.Diagnostics;
using System.Linq;

namespace AlbeLix.Tools.ProcessTools
{
    public static class ProcessHelper
    {
        private static readonly string[] DesignerProcesses = { "devenv", "XDesProc", "WpfSurface", "Blend" };

        /// <summary>
        /// True inside a XAML designer's process.
        /// </summary>
        public static bool IsInDesignMode
        {
            get { return DesignerProcesses.Contains(Process.GetCurrentProcess().ProcessName, StringComparer.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// True when a test framework is loaded into this process.
        /// </summary>
        public static bool IsInUnitTestMode
        {
            get
            {
                return AppDomain.CurrentDomain.GetAssemblies().Any(assembly =>
                {
                    var name = assembly.GetName().Name;
                    return name.StartsWith("xunit", StringComparison.OrdinalIgnoreCase) || name.StartsWith("Microsoft.VisualStudio.TestPlatform", StringComparison.OrdinalIgnoreCase) ||
                           name.StartsWith("nunit", StringComparison.OrdinalIgnoreCase);
                });
            }
        }
    }
}
