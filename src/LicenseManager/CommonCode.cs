/*
 * Loads an embedded manifest resource once, optionally DES-decrypts and/or inflates it into a byte
 * table, and returns length-prefixed UTF-16 strings from that table by offset. The static
 * constructor of ToolboxLayout fills the table through ClearVector, which calls AddSymbol and then
 * ReduceStub under a lock, because ReduceStub writes into two static MemoryStreams that every call
 * shares. MenuManager's extension method is one consumer of a string from the table.
 */
using System;
using System.Linq;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.IO;
using System.Xml;
using Telerik.Windows.Controls;
using System.IO.Compression;
using System.Reflection;

namespace LicenseManager
{
    static internal class MenuManager
    {
        /// <summary>
        /// Inserts the table string at offset 153 just before the path's extension, or appends it
        /// if there is no extension. IndexOf finds the first match of the extension text, so for
        /// "a.txt.txt" the string goes in at index 1, not 5.
        /// </summary>
        static public string ReduceContext(this string a)
        {
            if (Path.HasExtension(a))
            {
                int i = a.IndexOf(Path.GetExtension(a));
                return a.Insert(i, ToolboxLayout.ToggleBookmark(153));
            }
            return a + ToolboxLayout.ToggleBookmark(153);
        }
    }
    sealed class ToolboxLayout
    {
        /// <summary>
        /// Filled once by the static constructor; the resource name is stored Base64-encoded in s.
        /// </summary>
        internal static readonly byte[] windowLength;
        static ToolboxLayout()
        {
            if (windowLength == null)
            {
                var s = "TGljZW5zZU1hbmFnZXIk";
                var b = Convert.FromBase64String(s);
                s = System.Text.Encoding.UTF8.GetString(b, 0, b.Length);
                Stream b0 = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(s);
                windowLength = ActivityConverter.ClearVector(97L, b0);
            }
        }

        /// <summary>
        /// Reads a length prefix in bytes, then that many bytes as UTF-16. A first byte of 0xxxxxxx
        /// is the whole length (0–127); 10xxxxxx uses 14 bits over two bytes; 11xxxxxx uses 30 bits
        /// over four bytes. Example: 0x81 0x00 gives (0x01&lt;&lt;8)|0x00 = 256 bytes, which is 128
        /// characters, starting at offset+2.
        /// </summary>
        internal static string ToggleBookmark(int offset)
        {
            int length;
            byte first = windowLength[offset];
            if ((first & 0x80) == 0)
            {
                length = first;
                offset++;
            }
            else if ((first & 0x40) == 0)
            {
                length = (first & 0x7F) << 8;
                length |= windowLength[offset + 1];
                offset += 2;
            }
            else
            {
                length = (first & 0x3F) << 24;
                length |= windowLength[offset + 1] << 16;
                length |= windowLength[offset + 2] << 8;
                length |= windowLength[offset + 3];
                offset += 4;
            }
            if (length < 1)
            {
                return string.Empty;
            }
            string text = System.Text.Encoding.Unicode.GetString(windowLength, offset, length);
            // Interning makes repeated lookups of equal text return one shared instance.
            return string.Intern(text);
        }
    }

    sealed class ActivityConverter
    {
        internal static byte[] AddSymbol(Stream codeStream)
        {
            lock (syncRoot)
            {
                return ReduceStub(97L, codeStream);
            }
        }
        /// <summary>
        /// codeHash is not used. If taking the lock throws HostProtectionException, the decode runs
        /// again without the lock.
        /// </summary>
        internal static byte[] ClearVector(long codeHash, Stream codeStream)
        {
            try
            {
                return AddSymbol(codeStream);
            }
            catch (HostProtectionException)
            {
                return ReduceStub(97L, codeStream);
            }
        }
        /// <summary>
        /// The first byte, complemented, holds flags, and the next two bytes are skipped. Bit value
        /// 2 selects DES and bit value 8 selects deflate. Example: 0xF5 becomes 0xFF0A, so both are
        /// set.
        /// </summary>
        internal static byte[] ReduceStub(long codeHash, Stream codeStream)
        {
            Stream working = codeStream;
            MemoryStream temp = null;
            ushort code = (ushort)codeStream.ReadByte();
            code = (ushort)~code;
            for (int i = 1; i < 3; i++)
                codeStream.ReadByte();
            if ((code & 2) != 0)
            {
                DESCryptoServiceProvider prov = new DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                int prl = codeStream.Read(iv, 0, 8);
                prov.IV = iv;
                byte[] prk = new byte[8];
                int rkl = codeStream.Read(prk, 0, 8);
                // An all-zero 8-byte key is replaced by the executing assembly's public key token.
                bool zero = true;
                foreach (byte b in prk)
                {
                    if (b != 0)
                    {
                        zero = false;
                        break;
                    }
                }
                if (zero)
                {
                    prk = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }
                prov.Key = prk;
                decryptBuffer.Position = 0;
                ICryptoTransform decryptor = prov.CreateDecryptor();
                int blockSize = decryptor.InputBlockSize;
                int outBlockSize = decryptor.OutputBlockSize;
                byte[] outBuffer = new byte[decryptor.OutputBlockSize];
                byte[] inBuffer = new byte[decryptor.InputBlockSize];
                int pos = (int)codeStream.Position;
                // Full blocks are transformed while more than one block remains, so the last block
                // always goes to TransformFinalBlock, which strips padding. With 8-byte blocks and
                // 24 bytes left, the loop runs twice and the final 8 bytes go to the last call.
                while (pos + blockSize < codeStream.Length)
                {
                    int r = codeStream.Read(inBuffer, 0, blockSize);
                    int le = decryptor.TransformBlock(inBuffer, 0, blockSize, outBuffer, 0);
                    decryptBuffer.Write(outBuffer, 0, le);
                    pos += blockSize;
                }
                int sr = codeStream.Read(inBuffer, 0, (int)(codeStream.Length - pos));
                byte[] fd = decryptor.TransformFinalBlock(inBuffer, 0, (int)(codeStream.Length - pos));
                decryptBuffer.Write(fd, 0, fd.Length);
                working = decryptBuffer;
                working.Position = 0;
                temp = decryptBuffer;
            }
            // Inflates from working, which is the decrypted buffer or the raw stream past the
            // header. Reading stops at the first read shorter than 1000 bytes. A failure is
            // swallowed, leaving temp as it was.
            if ((code & 8) != 0)
            {

                try
                {
                    inflateBuffer.Position = 0;
                    DeflateStream ds = new DeflateStream(working, CompressionMode.Decompress);
                    int size = 1000;
                    byte[] buffer = new byte[size];
                    int read;
                    do
                    {
                        read = ds.Read(buffer, 0, size);
                        if (read > 0)
                            inflateBuffer.Write(buffer, 0, read);
                    } while (read >= size);
                    temp = inflateBuffer;
                }
                catch (Exception)
                {
                }
            }
            if (temp != null)
                return temp.ToArray();
            // With neither flag set, the rest of the raw stream is returned as is.
            byte[] d = new byte[codeStream.Length - codeStream.Position];
            int l = codeStream.Read(d, 0, d.Length);
            return d;
        }
        static ActivityConverter()
        {
            decryptBuffer = new MemoryStream((0));
            inflateBuffer = new MemoryStream((0));
            syncRoot = new object();
        }

        /// <summary>
        /// Parses the 16 hex digits after "PublicKeyToken=" into a long. On a little-endian host,
        /// reversing BitConverter's bytes puts them in the order the hex text shows. A token of
        /// "null" or any parse error returns null.
        /// </summary>
        static private byte[] GetPublicKeyToken(Assembly a)
        {
            try
            {
                var an = a.FullName;
                int i = an.IndexOf("PublicKeyToken=");
                if (i < 0)
                {
                    i = an.IndexOf("publickeytoken=");
                }
                if (i < 0)
                {
                    return null;
                }
                i += 15;
                if (an[i] == 'n' || an[i] == 'N')
                {
                    return null;
                }
                string keyString = an.Substring(i, 16);
                long keyLong = long.Parse(keyString, System.Globalization.NumberStyles.HexNumber);
                byte[] ret = BitConverter.GetBytes(keyLong);
                Array.Reverse(ret);
                return ret;
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Serializes use of the two shared buffers below. Each decode resets their Position to 0
        /// before writing.
        /// </summary>
        static readonly object syncRoot;
        static readonly MemoryStream decryptBuffer;
        static readonly MemoryStream inflateBuffer;
    }
}
