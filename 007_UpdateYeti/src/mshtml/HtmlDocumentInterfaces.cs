/*
 * Declares a minimal set of embedded HTML interfaces, each matched to its COM counterpart by GUID.
 * They expose a document's script object, its body and active element, an element's style and
 * inner HTML, and a style's overflow value. IHTMLDocument2 extends IHTMLDocument, so a document
 * held as IHTMLDocument2 also reaches Script. Elements and styles come back as interface pointers,
 * strings cross as BSTRs, and the script object comes back as an IDispatch.
 */
namespace mshtml
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    // IHTMLDocument
    [TypeIdentifier, Guid("626FC520-A41E-11CF-A731-00A0C9082637"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument
    {
        /// <summary>
        /// Returned as an IDispatch, so script members are reached only by late binding, such as
        /// dynamic or InvokeMember.
        /// </summary>
        object Script {
            [return: MarshalAs(UnmanagedType.IDispatch)]
            [DispId(1001)]
            get;
        }
    }

    // IHTMLDocument2
    [TypeIdentifier, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        /// <summary>
        /// Embedded mshtml interfaces, declared as dispatch interfaces: the calls go by the DispIds,
        /// which must match mshtml's, so only the members used need to be declared.
        /// </summary>
        IHTMLElement body {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1004)]
            get;
        }
        
        /// <summary>
        /// Uses dispatch id 1005, one above body's 1004; both getters return the element as an
        /// interface pointer.
        /// </summary>
        IHTMLElement activeElement {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1005)]
            get;
        }
    }
    
    // IHTMLElement
    [Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier, ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        IHTMLStyle style {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(-2147418038)]
            get;
        }

        /// <summary>
        /// Setting this replaces the element's HTML content with the given string, passed as a
        /// BSTR.
        /// </summary>
        string innerHTML {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(-2147417086)]
            get;
            [DispId(-2147417086)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    // IHTMLStyle
    [TypeIdentifier, Guid("3050F25E-98B5-11CF-BB82-00AA00BDCE0B"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLStyle
    {
        /// <summary>
        /// Read and written as a BSTR holding a CSS overflow keyword.
        /// </summary>
        string overflow {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(-2147413102)]
            get;
            [DispId(-2147413102)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
