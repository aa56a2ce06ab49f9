/*
 * Declares a COM interface, matched by its GUID, that exposes only a shortcut's target path as a
 * string.
 */
namespace IWshRuntimeLibrary
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [TypeIdentifier]
    [DefaultMember("FullName")]
    [ComImport]
    public interface IWshShortcut
    {
        /// <summary>
        /// Both accessors share dispatch id 1005, and the string crosses to COM as a BSTR in each
        /// direction.
        /// </summary>
        string TargetPath {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1005)]
            get;
            [DispId(1005)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
