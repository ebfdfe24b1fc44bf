/*
 * Declares the dual COM interface through which the ERP calls TelveVik to send mail, create RSA
 * keys and move files to and from SFTP. Most operations come in pairs: a method ending in _NET
 * that takes and returns System.Xml documents, and a method of the same name without the suffix
 * that takes and returns MSXML2 DOMDocument30 objects. The pairing lets COM callers that hold
 * MSXML documents pass them directly. The Guid and InterfaceIsDual attributes fix the interface's
 * COM identity and allow both early and late binding. Changing the Guid, or the order or
 * signatures of members, changes the interface that registered COM clients bind to.
 */
using System.Runtime.InteropServices;
using System.Xml;
using MSXML2;

namespace TelveVik
{
    /// <summary>
    /// The COM interface the ERP calls TelveVik through (the class exposes no class interface of its own).
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("EC71E314-CBBB-46DC-8D0A-EFEE7CDBC01C")]
    [System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITelveVik
    {
        /// <summary>
        /// Takes and returns no document, so it is the one member with neither a _NET nor an MSXML
        /// form.
        /// </summary>
        string GetPublicIP();

        /// <summary>
        /// The trailing parameters have defaults, so COM callers may leave them out;
        /// useDefaultCredentials then stays true, and userName and password stay empty.
        /// </summary>
        XmlDocument SendMail_NET(XmlDocument xmlKey, string recipient, string sender, string subject, string body,
            string host, int port, bool enableSSL, bool useDefaultCredentials = true, string userName = "", string password = "");

        /// <summary>
        /// Each DOMDocument30 form takes the same arguments in the same order as its _NET twin, so
        /// a caller can switch forms by changing only the document type.
        /// </summary>
        DOMDocument30 SendMail(DOMDocument30 xmlKey, string recipient, string sender, string subject, string body,
            string host, int port, bool enableSSL, bool useDefaultCredentials = true, string userName = "", string password = "");

        XmlDocument CreateRSAKey_NET(string password);

        DOMDocument30 CreateRSAKey(string password);

        XmlDocument UploadMultipleFilesToSFTP_NET(XmlDocument xmlKey, string userName, string password, string directory);

        DOMDocument30 UploadMultipleFilesToSFTP(DOMDocument30 xmlKey, string userName, string password, string directory);

        XmlDocument UploadFileToSFTPXML_NET(XmlDocument xmlKey, string userName, string password, XmlDocument doc,
            string fileName = "", string encoding = "utf-8");

        DOMDocument30 UploadFileToSFTPXML(DOMDocument30 xmlKey, string userName, string password, DOMDocument30 doc,
            string fileName = "", string encoding = "utf-8");

        XmlDocument UploadFileToSFTP_NET(XmlDocument xmlKey, string userName, string password, string file);

        DOMDocument30 UploadFileToSFTP(DOMDocument30 xmlKey, string userName, string password, string file);

        XmlDocument GetFileListFromSFTP_NET(XmlDocument xmlKey, string userName, string password);

        DOMDocument30 GetFileListFromSFTP(DOMDocument30 xmlKey, string userName, string password);

        XmlDocument GetAllFilesFromSFTP_NET(XmlDocument xmlKey, string userName, string password, string saveLocation);

        DOMDocument30 GetAllFilesFromSFTP(DOMDocument30 xmlKey, string userName, string password, string saveLocation);

        XmlDocument GetFilesFromSFTPWithFilter_NET(XmlDocument xmlKey, string userName, string password, string saveLocation, string filter);

        DOMDocument30 GetFilesFromSFTPWithFilter(DOMDocument30 xmlKey, string userName, string password, string saveLocation, string filter);

        XmlDocument GetFilesWithFilterFromSFTPXML_NET(XmlDocument xmlKey, string userName, string password, string filter);

        /// <summary>
        /// This Base64 variant has only a _NET form, so callers that pass MSXML documents have no
        /// matching method.
        /// </summary>
        XmlDocument GetFilesWithFilterFromSFTPXMLBase64_NET(XmlDocument xmlKey, string userName, string password, string filter);

        DOMDocument30 GetFilesWithFilterFromSFTPXML(DOMDocument30 xmlKey, string userName, string password, string filter);

        XmlDocument GetSpecificFileFromSFTPXML_NET(XmlDocument xmlKey, string userName, string password, string fileName);

        DOMDocument30 GetSpecificFileFromSFTPXML(DOMDocument30 xmlKey, string userName, string password, string fileName);

        XmlDocument GetSpecificFileFromSFTP_NET(XmlDocument xmlKey, string userName, string password, string fileName, string saveLocation);

        DOMDocument30 GetSpecificFileFromSFTP(DOMDocument30 xmlKey, string userName, string password, string fileName, string saveLocation);
    }
}
