// Stand-in for Chilkat's SFtpFile (Chilkat is not served): one entry of an SFtpDir listing.
namespace Chilkat
{
    public class SFtpFile
    {
        public string Filename { get; internal set; }

        public bool IsDirectory { get; internal set; }
    }
}
