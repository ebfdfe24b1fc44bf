/*
 * Gives each named error case a fixed integer code, from 1001 to 1010, covering request building,
 * request signing, SOAP signature checking and certificate retrieval or renewal.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Pkcs;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Math;




namespace EGateWayTest
{
    public enum ErrorEnums
    {
        
         /// <summary>
         /// Every value is set explicitly and rises by one, so adding or reordering members leaves
         /// the existing codes unchanged.
         /// </summary>
         GENERATESOAPREQUESTERROR = 1001,
        GENERATESENDFILEAPPLICATIONREQUEST = 1002,
        GENERATEGETFILELISTAPPLICATIONREQUEST = 1003,
        GENERATEGETUSERINFOAPPLICATIONREQUEST = 1004,
        GENERATEGETFILEAPPLICATIONREQUEST = 1005,
        SIGNAPPLICATIONREQUESTERROR = 1006,
        SIGNSOAPREQUESTERROR = 1007,
        CHECKSOAPSIGNATUREERROR = 1008,
        GETCERTIFICATEERROR = 1009,
        RENEWCERTIFICATEERROR = 1010

    }

}
