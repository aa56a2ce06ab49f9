using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace UpdateYeti.Tests
{
    public class RemoveServiceTests
    {
        [Fact]
        public void WithoutArgumentItEndsUpdateYetiAndReturns()
        {
            // A copy of sleep named UpdateYeti stands in for the running program.
            var exe = Path.Combine(TestEnvironment.NewFolder(), "UpdateYeti");
            File.Copy("/bin/sleep", exe);
            File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            var yeti = Process.Start(exe, "60");
            try
            {
                // Program.Main is private; removing the task fails without Task Scheduler and Main
                // catches that itself.
                var main = Type.GetType("RemoveService.Program, RemoveService").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                main.Invoke(null, new object[] { new string[0] });

                Assert.True(yeti.WaitForExit(5000));
            }
            finally
            {
                if (!yeti.HasExited) yeti.Kill();
            }
        }
    }
}
