/*
 * Extends the classroom-control licence data with an application type and an Interpreter option,
 * adding both to the XML and listing them with the inherited feature flags in the text form. Each
 * hook calls its base version first, so inherited fields are cleared, read and written before the
 * ones declared here.
 */
#region Using Directives
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;
#endregion

namespace Infralution.Licensing.CustomGenerator
{
    public class TCCLicenseData : ClassroomCtrlLicenseData
    {
        public TCCLicenseData(String siteDetails)
            : base(siteDetails)
        {
            // A new licence defaults to the Live application type with the webcam feature on.
            this.ApplicationType = AvidanetType.Live;
            this.Webcam = true;
        }

        /// <summary>
        /// Clear the extra license data
        /// </summary>
        protected override void clearExtraData()
        {
            base.clearExtraData();

            this.ApplicationType = AvidanetType.Live;
            this.Interpreter = false;
        }

        /// <summary>
        /// Write the license data to test format
        /// </summary>
        /// <returns></returns>
        public override string WriteAsText()
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                // Fixed licences here use the format string for 1244 instead of the base class's
                // 1677.
                if (this.FloatingLicense)
                    stringWriter.WriteLine(string.Format(LicenseManager.XmlFileHelper.UncheckStore(1179), this.NrOfStudents));
                else
                    stringWriter.WriteLine(string.Format(LicenseManager.XmlFileHelper.UncheckStore(1244), this.NrOfStudents));
                stringWriter.WriteLine(string.Format(LicenseManager.XmlFileHelper.UncheckStore(1826), this.ApplicationType));
                // The feature line starts with a fixed prefix and appends one string per enabled
                // option with no separator. With only Webcam and Voting set, it is the prefix
                // followed by the strings for 1350 and 1365, and the WriteLine below ends the
                // line.
                stringWriter.Write(LicenseManager.XmlFileHelper.UncheckStore(1309));
                if (this.Webcam) stringWriter.Write(LicenseManager.XmlFileHelper.UncheckStore(1350));
                if (this.Voting) stringWriter.Write(LicenseManager.XmlFileHelper.UncheckStore(1365));
                if (this.Interpreter) stringWriter.Write(LicenseManager.XmlFileHelper.UncheckStore(1891));
                if (this.Virtualization) stringWriter.Write(LicenseManager.XmlFileHelper.UncheckStore(1380));
                if (this.Edumatic) stringWriter.Write(LicenseManager.XmlFileHelper.UncheckStore(1411));
                if (this.Portus) stringWriter.Write(LicenseManager.XmlFileHelper.UncheckStore(1430));
                stringWriter.WriteLine();
                stringWriter.WriteLine(string.Format(LicenseManager.XmlFileHelper.UncheckStore(1445), LicenseDetails));
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Derived classes can read extra licenses by overriding this method
        /// </summary>
        /// <param name="reader"></param>
        protected override void readExtraElement(XmlReader reader)
        {
            // An element named by 1815 is read and its content dropped, so documents containing it
            // still load; any other unknown name goes up the base chain.
            string localName = reader.Name;
            // The application type is stored as the enum member name, which writeExtraElements
            // produces with ToString. Enum.Parse is case-sensitive here and throws
            // ArgumentException for a name that is not an AvidanetType member.
            if (localName == LicenseManager.XmlFileHelper.UncheckStore(1761))
                this.ApplicationType = (AvidanetType)Enum.Parse(typeof(AvidanetType), reader.ReadElementString());
            else if (localName == LicenseManager.XmlFileHelper.UncheckStore(1792))
                this.Interpreter = bool.Parse(reader.ReadElementString());
            else if (localName == LicenseManager.XmlFileHelper.UncheckStore(1815))
                reader.ReadElementString();
            else
                base.readExtraElement(reader);
        }

        /// <summary>
        /// Derived classes can write extra elements by overriding this method
        /// </summary>
        /// <param name="xmlWriter"></param>
        protected override void writeExtraElements(XmlTextWriter xmlWriter)
        {
            // Base elements are written first, so these two come last inside the root element.
            base.writeExtraElements(xmlWriter);

            xmlWriter.WriteElementString(LicenseManager.XmlFileHelper.UncheckStore(1761), this.ApplicationType.ToString());
            xmlWriter.WriteElementString(LicenseManager.XmlFileHelper.UncheckStore(1792), this.Interpreter.ToString());
        }


        /// <summary>
        /// A public field rather than a property; clearExtraData resets it to false and it is
        /// written as True or False.
        /// </summary>
        public bool Interpreter;
    }
}
