/*
 * Round-trips licence XML through the LicenseMgr singleton. The tests check that a read attaches
 * each authentication to its key, that saving twice gives identical text, and that an empty key
 * list survives. Save returns a fresh temporary path, so its result can be passed straight to
 * Open.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Infralution.Licensing;
using Xunit;

namespace LicenseManager.Tests
{
    /// <summary>
    /// Open and Save of a licence file, as MainWindow.ReadXmlFile and WriteXmlFile do them
    /// </summary>
    public class LicenseFileTests
    {
        private static List<LicenseKey> Open(string path)
        {
            // Ignoring DTD processing lets a file with a DOCTYPE line be read without the reader
            // fetching or applying that DTD.
            var reader = new XmlTextReader(path) { DtdProcessing = DtdProcessing.Ignore };
            var keys = LicenseMgr.Instance().ReadLicenseData(reader, null);
            reader.Close();
            return keys;
        }

        private static string Save(List<LicenseKey> keys)
        {
            string path = Path.GetTempFileName();
            var writer = new XmlTextWriter(path, Encoding.UTF8);
            LicenseMgr.Instance().WriteLicenseData(writer, keys);
            // Closing flushes the writer, so the file is complete before Open or ReadAllText reads
            // it.
            writer.Close();
            return path;
        }

        [Fact]
        public void OpenJoinsEachAuthenticationToItsKey()
        {
            var keys = Open(Path.Combine("Data", "Licenses.xml"));

            Assert.Equal(new[] { "AAAA-1111", "BBBB-2222" }, keys.Select(k => k.Key));
            Assert.Equal(101, keys[0].SerialNo);
            Assert.Equal(new[] { "pc1", "pc3" }, keys[0].Authentications.Select(a => a.ComputerShortname));
            // Same checks object identity, so each authentication points back to the very key it
            // was listed under.
            Assert.All(keys[0].Authentications, a => Assert.Same(keys[0], a.LicenseKey));
            Assert.Equal("pc2", Assert.Single(keys[1].Authentications).Computer);
            // the .hst history lists VALID for Active alone
            Assert.Equal(new[] { true, false }, keys[0].Authentications.Select(a => a.Status == AuthenticationStatus.Active));
        }

        [Fact]
        public void SavedFileReadsBackTheSame()
        {
            // Comparing the first and second saves, not the source file, tests that write then
            // read loses nothing.
            string first = Save(Open(Path.Combine("Data", "Licenses.xml")));
            var reread = Open(first);
            string second = Save(reread);

            // Three is two authentications under the first key plus one under the second.
            Assert.Equal(3, reread.Sum(k => k.Authentications.Count));
            Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
        }

        [Fact]
        public void EmptyFileSavesAndOpens()
        {
            Assert.Empty(Open(Save(new List<LicenseKey>())));
        }
    }
}
