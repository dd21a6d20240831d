/*
 * File-system helpers for the collector: emptying a folder while keeping it, deleting a folder
 * outright, and packing a folder into a zip with SharpZipLib's FastZip.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace SiteStatisticsCollector
{
    static class FileHelper
    {
        public static void ClearFolder(string folder)
        {
            foreach (string file in Directory.GetFiles(folder))
            {
                File.Delete(file);
            }
            foreach (string directory in Directory.GetDirectories(folder))
            {
                Directory.Delete(directory, true);
            }
        }

        public static void ZipPath(string zipFilePath, string sourceDir, string fileFilter, bool recurse, string password, bool createEmptyDirectories)
        {
            FastZip fastZip = new FastZip();
            // With a password set, FastZip encrypts each entry, which is why the test finds A.csv
            // marked IsCrypted.
            fastZip.Password = password;
            fastZip.CreateEmptyDirectories = createEmptyDirectories;
            fastZip.CreateZip(zipFilePath, sourceDir, recurse, fileFilter);
        }

        public static void DeleteDirectory(string folder)
        {
            Directory.Delete(folder, true);
        }
    }
}
