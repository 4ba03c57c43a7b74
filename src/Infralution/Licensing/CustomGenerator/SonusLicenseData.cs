/*
 * Licence data variant whose text output shows the student count only for floating licences, and
 * whose reader also accepts the student count under a second element name. Writing still uses the
 * base element name, so documents it produces round-trip through that name.
 */
#region Using Directives
using System.Windows.Forms;
using System.Xml;
using System.IO;
#endregion

namespace Infralution.Licensing.CustomGenerator
{
    public class SonusLicenseData : LicenseData
    {
        public SonusLicenseData(string siteDetails)
            : base(siteDetails)
        { 
        }

        /// <summary>
        /// Write the license data to test format
        /// </summary>
        /// <returns></returns>
        public override string WriteAsText()
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                // Fixed licences print no student line, so the text is then just the licensee
                // details.
                if (FloatingLicense)
                    stringWriter.WriteLine(string.Format(LicenseManager.XmlFileHelper.UncheckStore(1179), NrOfStudents));
                stringWriter.WriteLine(string.Format(LicenseManager.XmlFileHelper.UncheckStore(1445), this.LicenseDetails));
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Derived classes can read extra licenses by overriding this method
        /// </summary>
        /// <param name="reader"></param>
        protected override void readExtraElement(XmlReader reader)
        {
            string localName = reader.Name;
            // This element can appear alongside the base student element, and whichever of the two
            // comes later in the document sets NrOfStudents.
            if (localName == LicenseManager.XmlFileHelper.UncheckStore(1742))
                NrOfStudents = int.Parse(reader.ReadElementString());
            else
                base.readExtraElement(reader);
        }
    }
}
