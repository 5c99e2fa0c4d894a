using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace PriroRio.Common
{
    public class FileUtils
    {
        /// <summary>
        /// Calculate the total size of the directory
        /// </summary>
        /// <param name="directory">directory to test</param>
        /// <returns>size in bytes of directory</returns>
        public static long CalculateDirectorySize(string directory)
        {
            //Recurse through all files and sub directories
            string[] files = Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories);
            
            //Keep a running total
            long size = 0;
            
            //Calculate total size
            foreach (string file in files)
            {
                FileInfo info = new FileInfo(file);
                size += info.Length;
            }
            
            return size;
        }

        /// <summary>
        /// Removes illegal file characters for cross platform support
        /// </summary>
        /// <param name="file">file name</param>
        /// <returns>cleaned up name</returns>
        public static string RemoveIllegalFileChars(string file)
        {
            //There are characters that are illegal for a file based on the system. We want to replace these.
            return Regex.Replace(file, @"(\\|\/|\:|\*|\?|\""|\<|\>|\|)", string.Empty);

        }

        /// <summary>
        /// Calculates the MD5 Hash for the input file.
        /// </summary>
        /// <param name="file">Full path file location</param>
        /// <returns>The MD5 Hash.</returns>
        public static String GetMD5ChecksumForFile(String file)
        {
            FileStream inStream = null;
            try
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                inStream = File.OpenRead(file);
                string s = BitConverter.ToString(md5.ComputeHash(inStream)).Replace("-", string.Empty).ToLower();
                inStream.Close();
                return s;
            }
            catch
            {
                if (inStream != null) inStream.Close();
                throw;
            }
        }

        /// <summary>
        /// Finds the first directory that can be used.
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public static string FindUnusedDirectory(string directory)
        {
            string tmpName = directory;
            int index = 1;
            while (Directory.Exists(tmpName))
                tmpName = String.Format("{0}({1})", directory, index++);

            return tmpName;
        }

        public static void ReallyDeleteDirectory(DirectoryInfo directory)
        {
            foreach (FileInfo f in directory.GetFiles())
            {
                // File has set read-only attribute, 
                // remove that attribute from the file so it can be deleted
                f.Attributes = FileAttributes.Normal;
                f.Delete();
            }

            foreach (DirectoryInfo d in directory.GetDirectories())
            {
                ReallyDeleteDirectory(d);
            }

            directory.Delete();
        }
    }
}
