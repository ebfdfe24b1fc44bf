/*
 * Numbered error codes, one for each step of building, signing, verifying or certificate handling
 * that can fail in the bank communication.
 */
namespace NordeaCorporateAccessCommunication
{
    public enum ErrorEnums
    {
        /// <summary>
        /// Codes run from 1001 through 1010 with no gaps, each one higher than the last.
        /// </summary>
        GENERATESOAPREQUESTERROR = 1001,   // 0x000003E9
        GENERATESENDFILEAPPLICATIONREQUEST = 1002,   // 0x000003EA
        GENERATEGETFILELISTAPPLICATIONREQUEST = 1003,   // 0x000003EB
        GENERATEGETUSERINFOAPPLICATIONREQUEST = 1004,   // 0x000003EC
        GENERATEGETFILEAPPLICATIONREQUEST = 1005,   // 0x000003ED
        SIGNAPPLICATIONREQUESTERROR = 1006,   // 0x000003EE
        SIGNSOAPREQUESTERROR = 1007,   // 0x000003EF
        CHECKSOAPSIGNATUREERROR = 1008,   // 0x000003F0
        GETCERTIFICATEERROR = 1009,   // 0x000003F1
        RENEWCERTIFICATEERROR = 1010   // 0x000003F2
    }
}
