/*
 * Helpers shared by the windows of the program.
 */
using System;
using System.IO;

namespace LicenseManager
{
    internal static class Common
    {
        /// <summary>
        /// Creates the folder where it is missing and answers whether a file can be written in it
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static bool CheckFolderPermissions(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                string probe = Path.Combine(folder, Path.GetRandomFileName());
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
