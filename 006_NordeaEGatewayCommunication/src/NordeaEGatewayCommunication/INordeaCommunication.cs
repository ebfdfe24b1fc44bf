/*
 * Exposes the bank communication operations to COM clients through a dual interface, taking and
 * returning MSXML DOM documents instead of managed types.
 */
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Pkcs;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Math;
using System.Runtime.InteropServices;
namespace NordeaEGatewayCommunication
{
    /// <summary>
    /// The fixed Guid is the interface identity that registered clients bind to. Because the
    /// interface is dual, early-bound clients also rely on the order of its methods, so changing
    /// either breaks them.
    /// </summary>
    [ComVisible(true)]
    [Guid("84BD632B-3E8F-4B1B-A5C5-72E0A1EC443E")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INordeaCommunication
    {
        /// <summary>
        /// keyXml is passed by ref in the four request methods, so the callee can give the caller a
        /// different document back.
        /// </summary>
        MSXML2.DOMDocument30 SendFile_COM(ref MSXML2.DOMDocument30 keyXml, string custId, MSXML2.DOMDocument30 content, string targetId, string fileTypeString, string receiverIdString);
        MSXML2.DOMDocument30 GetFileList_COM(ref MSXML2.DOMDocument30 keyXml, string custId, string statusString, string targetId, string fileTypeString, string receiverIdString);
        MSXML2.DOMDocument30 GetUserInfo_COM(ref MSXML2.DOMDocument30 keyXml, string custId, string receiverIdString);
        MSXML2.DOMDocument30 GetFiles_COM( ref MSXML2.DOMDocument30 keyXml, string custId, string statusString, string targetId, MSXML2.DOMDocument30 files, string fileTypeString, string receiverIdString);
        MSXML2.DOMDocument30 GetDocumentFromNode(MSXML2.IXMLDOMNode node);
        /// <summary>
        /// Unlike the request methods, it receives keyXml by value and returns only a flag.
        /// </summary>
        bool CheckCertificateExpiration_COM(MSXML2.DOMDocument30 keyXml);
        /// <summary>
        /// This is the only operation that takes no key document. It works from customer, holder,
        /// activation code and country strings.
        /// </summary>
        MSXML2.DOMDocument30 GetCertificate_COM(string custId, string certificateHolder, string activationCode, string countryCode);
    }
}
