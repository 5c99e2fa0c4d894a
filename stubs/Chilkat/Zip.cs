/*
 * STAND-IN for the Chilkat zip component (not served by any package registry). It opens and
 * extracts archives through System.IO.Compression. It holds no unlock code and accepts none, so it
 * stays locked: ZipFileCompression's unlock check stays in force and refuses every archive.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Chilkat
{
    public class Zip
    {
        private ZipArchive m_archive;

        public string LastErrorText { get; private set; } = string.Empty;

        public int FileCount
        {
            get { return m_archive == null ? 0 : m_archive.Entries.Count; }
        }

        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "Component is locked: no unlock code is accepted.";
            return false;
        }

        public bool IsUnlocked()
        {
            return false;
        }

        public bool OpenZip(string path)
        {
            CloseZip();
            try
            {
                m_archive = ZipFile.OpenRead(path);
                return true;
            }
            catch (Exception e)
            {
                LastErrorText = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Opens a self-extracting executable as the zip archive it carries.
        /// </summary>
        public bool OpenEmbedded(string path, string resourceName)
        {
            return OpenZip(path);
        }

        public bool Extract(string directory)
        {
            try
            {
                m_archive.ExtractToDirectory(directory);
                return true;
            }
            catch (Exception e)
            {
                LastErrorText = e.Message;
                return false;
            }
        }

        public void CloseZip()
        {
            if (m_archive != null)
                m_archive.Dispose();
            m_archive = null;
        }
    }
}
