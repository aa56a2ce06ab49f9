using System;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The Windows Script Host shell object, created through its ProgID; CreateShortcut opens a
    /// shortcut file as an IWshShortcut.
    /// </summary>
    public class WshShell
    {
        private readonly dynamic _shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));

        public object CreateShortcut(string pathLink)
        {
            return _shell.CreateShortcut(pathLink);
        }
    }
}
