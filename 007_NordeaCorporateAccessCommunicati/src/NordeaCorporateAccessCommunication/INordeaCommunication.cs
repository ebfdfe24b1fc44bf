/*
 * Exposes the bank file operations and certificate operations to COM clients. These cover sending,
 * listing and fetching files, user info, certificate expiry checks and getting a certificate. XML
 * goes in and out as MSXML DOMDocument30 objects.
 */
namespace NordeaCorporateAccessCommunication
{
    using MSXML2;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The fixed GUID and dual interface type let clients bind early or late. Reordering or
    /// inserting members breaks early-bound callers.
    /// </summary>
    [Guid("84BD632B-3E8F-4B1B-A5C5-72E0A1EC443E"), InterfaceType(ComInterfaceType.InterfaceIsDual), ComVisible(true)]
    public interface INordeaCommunication
    {
        DOMDocument30 SendFile_COM(ref DOMDocument30 keyXml, string senderId, string custId, DOMDocument30 content, string targetId, string fileTypeString, string receiverIdString);
        DOMDocument30 GetFileList_COM(ref DOMDocument30 keyXml, string senderId, string custId, string statusString, string targetId, string fileTypeString, string receiverIdString);
        /// <summary>
        /// Unlike its sibling methods, this one takes custId before senderId.
        /// </summary>
        DOMDocument30 GetUserInfo_COM(ref DOMDocument30 keyXml, string custId, string senderId, string receiverIdString, string targetIdString);
        DOMDocument30 GetFiles_COM(ref DOMDocument30 keyXml, string senderId, string custId, string statusString, string targetId, DOMDocument30 files, string fileTypeString, string receiverIdString);
        DOMDocument30 GetDocumentFromNode(IXMLDOMNode node);
        bool CheckCertificateExpiration_COM(DOMDocument30 keyXml);
        DOMDocument30 GetCertificate_COM(string senderId, string custId, string certificateHolder, string activationCode, string countryCode);
    }
}
