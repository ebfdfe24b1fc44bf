/*
 * Declares two MSXML DOM interfaces as COM imports, so managed code can read and set node text and
 * append children on native DOM objects.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace MSXML2
{
    /// <summary>
    /// TypeIdentifier together with the Guid lets the runtime treat this declaration as the same
    /// type as any other declaration with this interface identity.
    /// </summary>
    [ComImport]
    [Guid("2933BF80-7B36-11D2-B20E-00C04F983E60")]
    [TypeIdentifier]
    public interface IXMLDOMNode
    {
        //
        // Summary:
        //     Gets or sets the text of a node.
        //
        // Returns:
        //     The text of the node.
        [DispId(24)]
        string text { [MethodImpl(MethodImplOptions.InternalCall)][DispId(24)][return: MarshalAs(UnmanagedType.BStr)]get; [MethodImpl(MethodImplOptions.InternalCall)][DispId(24)][param: In][param: MarshalAs(UnmanagedType.BStr)]set; }
    }
    /// <summary>
    /// The element interface extends the node interface and adds child appending.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid("2933BF86-7B36-11D2-B20E-00C04F983E60")]
    public interface IXMLDOMElement : IXMLDOMNode
    {
        /// <summary>
        /// The runtime forwards the call to the COM object; the returned interface is wrapped as a
        /// managed node.
        /// </summary>
        [DispId(16)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IXMLDOMNode appendChild([In][MarshalAs(UnmanagedType.Interface)] IXMLDOMNode newChild);

        /// <summary>
        /// The text property is declared again with new so the element interface carries its own
        /// accessors under the same DispId 24, with strings marshalled as BSTR.
        /// </summary>
        [DispId(24)]
        new string text { [MethodImpl(MethodImplOptions.InternalCall)][DispId(24)][return: MarshalAs(UnmanagedType.BStr)]get; [MethodImpl(MethodImplOptions.InternalCall)][DispId(24)][param: In][param: MarshalAs(UnmanagedType.BStr)]set; }
    }
}
