/*
 * Declares the MSXML DOM node interface with only its text property. Elements and node arguments
 * are passed through this type.
 */
namespace MSXML2
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// TypeIdentifier with this GUID lets the runtime treat this declaration as the same type as
    /// the MSXML node interface.
    /// </summary>
    [ComImport, global::System.Runtime.InteropServices.TypeIdentifier, Guid("2933BF80-7B36-11D2-B20E-00C04F983E60")]
    public interface IXMLDOMNode
    {
        [DispId(0x18)]
        string text { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x18)][param: MarshalAs(UnmanagedType.BStr)] set; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x18)][return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
