/*
 * Extracts a zip archive, or a zip embedded in an .exe, into a directory using the Chilkat Zip
 * component, and throws with Chilkat's last error text on any failure.
 */
using System;
using Chilkat;
using StructureMap;

namespace PriroRio.Common
{
    [Pluggable("ZIP")]
    public sealed class ZipFileCompression : IFileCompression
    {

        #region IFileCompression Members

        public void Uncompress(string file, string directory)
        {
            // Chilkat is smart enough to know if it is a EXE
            Chilkat.Zip zip = new Zip();
            try
            {
                zip.UnlockComponent("YOUR_CHILKAT_ZIP_UNLOCK_CODE");
                // Try opening the file
                if (zip.IsUnlocked() &&
                    System.IO.File.Exists(file) &&
                    (zip.OpenZip(file) ||
                    (file.ToUpper().EndsWith(".EXE") && zip.OpenEmbedded(file, "zip"))))
                {
                    // An archive with no entries counts as a failure; CloseZip in the finally
                    // block runs whether extraction returns or throws.
                    if (zip.FileCount > 0 && zip.Extract(directory)) return;
                }

                throw new Exception("Uncompressing failed: " + zip.LastErrorText);
            }
            finally
            {
                zip.CloseZip();
            }
        }
        #endregion
    }
}
