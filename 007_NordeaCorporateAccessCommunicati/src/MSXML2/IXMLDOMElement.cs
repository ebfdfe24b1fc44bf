/*
 * Declares the part of the MSXML DOM element interface that this program calls: appending a child
 * node and getting or setting element text. The COM runtime supplies both members.
 */
namespace MSXML2
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, global::System.Runtime.InteropServices.TypeIdentifier, Guid("2933BF86-7B36-11D2-B20E-00C04F983E60")]
    public interface IXMLDOMElement : IXMLDOMNode
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x10)]
        IXMLDOMNode appendChild([MarshalAs(UnmanagedType.Interface), In] IXMLDOMNode newChild);

        /// <summary>
        /// It uses the same DispId 0x18 as the text property on IXMLDOMNode, so both dispatch to
        /// one property.
        /// </summary>
        [DispId(0x18)]
        string text { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x18)][param: MarshalAs(UnmanagedType.BStr)] set; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x18)][return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
