// Stand-in for Chilkat's SFtpDir (Chilkat is not served): a directory listing read by SFtp.ReadDir.
namespace Chilkat
{
    using System.Collections.Generic;

    public class SFtpDir
    {
        private readonly List<SFtpFile> files;

        internal SFtpDir(string originalPath, List<SFtpFile> files)
        {
            OriginalPath = originalPath;
            this.files = files;
        }

        /// <summary>
        /// The path given to OpenDir.
        /// </summary>
        public string OriginalPath { get; }

        public int NumFilesAndDirs
        {
            get { return files.Count; }
        }

        public SFtpFile GetFileObject(int index)
        {
            return index >= 0 && index < files.Count ? files[index] : null;
        }
    }
}
