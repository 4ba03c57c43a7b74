/*
 * Puts ".%d" in front of a path's extension, or adds it at the end if there is none: "app.log"
 * becomes "app.%d.log" and "app" becomes "app.%d".
 */
using System.IO;

namespace LicenseManager
{
    static class FileNameExtensions
    {
        public static string WithRollOverPlaceholder(this string str)
        {
            if (Path.HasExtension(str))
            {
                int index = str.LastIndexOf(Path.GetExtension(str));
                return str.Insert(index, ".%d");
            }
            return str + ".%d";

        }
    }
}
