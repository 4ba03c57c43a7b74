/*
 * Loads an embedded resource once into a static byte array, then reads strings out of it by
 * offset, each one prefixed with its length.
 */
using System;
using System.IO;
using System.Text;

namespace LicenseManager
{
    internal sealed class XmlFileHelper
    {
        static XmlFileHelper()
        {
            if (Data == null)
            {
                const string resource = "TGljZW5zZU1hbmFnZXIk";
                // The resource name is stored in base64 and decoded as UTF-8 before the lookup.
                // The stream and 97 are passed to ActivityConverter.ClearVector, whose result
                // becomes Data.
                byte[] decoded = Convert.FromBase64String(resource);
                string str = Encoding.UTF8.GetString(decoded, 0, decoded.Length);
                Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(str);
                Data = ActivityConverter.ClearVector(97L, stream);
            }
        }

        /// <summary>
        /// A reference to the static data array.
        /// </summary>
        internal static readonly byte[] Data;


        internal static string UncheckStore(int offset)
        {
            int length = 0;
            // The prefix length depends on the first byte's top bits. A clear high bit gives one
            // byte (0x05 gives 5), 10 gives two bytes (0x81 0x02 gives 258), and 11 gives four
            // bytes.
            if ((Data[offset] & 0x80) == 0)
            {
                length = Data[offset];
                offset++;
            }
            else if ((Data[offset] & 0x40) == 0)
            {
                length = (Data[offset] & ~0x80) << 8;
                length |= Data[offset + 1];
                offset += 2;
            }
            else
            {
                length = (Data[offset] & ~0xC0) << 24;
                length |= Data[offset + 1] << 16;
                length |= Data[offset + 2] << 8;
                length |= Data[offset + 3];
                offset += 4;
            }

            if (length < 1)
                return String.Empty;

            // The length counts bytes, not characters. The string is interned, so repeated reads
            // share one instance.
            string str = Encoding.Unicode.GetString(Data, offset, length);
            return String.Intern(str);

        }
    }
}
