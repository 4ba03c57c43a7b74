/*
 * Holds one licence's version, licensee details, student count and floating flag, and moves them
 * between this object, an XML fragment and two lines of display text. Write emits a fixed root
 * element with four child elements and then lets a subclass append its own. Read resets the object
 * through Clear and then dispatches each child element by name, passing unknown ones to
 * readExtraElement. The three protected virtual hooks (clearExtraData, readExtraElement,
 * writeExtraElements) are how subclasses add fields, and they must stay in step so that whatever
 * Write emits, Read accepts.
 */
#region Using Directives
using System;
using System.IO;
using System.Xml;
using System.Security;
using System.Windows.Forms;
using BitFactory.Logging;
#endregion

namespace Infralution.Licensing.CustomGenerator
{
    public class LicenseData
    {

        #region Constructors

        /// <summary>
        /// Starts a new licence at 20 students, non-floating, with the version string UncheckStore
        /// returns for 1615; Clear uses the same version string but sets the student count to 0.
        /// </summary>
        public LicenseData(string siteDetails)
        {
            this.LicenseDetails = siteDetails;
            this.Version = LicenseManager.XmlFileHelper.UncheckStore(1615);
            this.NrOfStudents = 20;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Write the license data to test format
        /// </summary>
        /// <returns></returns>
        public virtual string WriteAsText()
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                // Floating and fixed licences use different format strings, each filled with
                // NrOfStudents as argument 0, and the licensee details always follow on a second
                // line.
                if (this.FloatingLicense)
                    stringWriter.WriteLine(string.Format(LicenseManager.XmlFileHelper.UncheckStore(1179), this.NrOfStudents));
                else
                    stringWriter.WriteLine(string.Format(LicenseManager.XmlFileHelper.UncheckStore(1677), this.NrOfStudents));
                stringWriter.WriteLine(string.Format(LicenseManager.XmlFileHelper.UncheckStore(1445), this.LicenseDetails));
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Write the license data the xml string
        /// </summary>
        /// <returns></returns>
        public string Write()
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
                {
                    // All elements sit under one root element, the same name Read requires as its
                    // start element.
                    xmlWriter.WriteStartElement(LicenseManager.XmlFileHelper.UncheckStore(1492));

                    xmlWriter.WriteElementString(LicenseManager.XmlFileHelper.UncheckStore(1515), this.Version);
                    xmlWriter.WriteElementString(LicenseManager.XmlFileHelper.UncheckStore(1530), this.LicenseDetails);
                    xmlWriter.WriteElementString(LicenseManager.XmlFileHelper.UncheckStore(1559), this.NrOfStudents.ToString());
                    // bool.ToString gives True or False, which bool.Parse in Read accepts back.
                    xmlWriter.WriteElementString(LicenseManager.XmlFileHelper.UncheckStore(1584), this.FloatingLicense.ToString());
                    // Subclass elements are written inside the root, after the four base elements
                    // and before the end tag.
                    this.writeExtraElements(xmlWriter);
                    xmlWriter.WriteEndElement();
                }
                // The XmlTextWriter has been disposed by this point, so everything it buffered has
                // reached stringWriter.
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Clear the license data
        /// </summary>
        private void Clear()
        {
            this.Version = LicenseManager.XmlFileHelper.UncheckStore(1615);
            this.LicenseDetails = LicenseManager.XmlFileHelper.UncheckStore(236);
            // A document without a student count element therefore reads back as 0 students, not
            // the constructor's 20.
            this.NrOfStudents = 0;
            this.FloatingLicense = false;
            this.clearExtraData();
        }

        /// <summary>
        /// Read the license data from the xml string
        /// </summary>
        /// <param name="xmlString"></param>
        public void Read(string xmlString)
        {
            // A null or empty string leaves the current values untouched.
            if (!string.IsNullOrEmpty(xmlString))
            {
                // Values are cleared before parsing, so if parsing throws part way through, the
                // object keeps the defaults plus whatever elements were read before the failure.
                this.Clear();
                // The string is parsed as an element fragment, and ReadStartElement throws an
                // XmlException if the root name differs.
                using (XmlReader xmlReader = new XmlTextReader(xmlString, XmlNodeType.Element, null))
                {
                    xmlReader.ReadStartElement(LicenseManager.XmlFileHelper.UncheckStore(1492));
                    // Child elements may come in any order, and if one name appears twice the
                    // later value wins; int.Parse and bool.Parse throw on malformed content.
                    while (xmlReader.IsStartElement())
                    {
                        string localName = xmlReader.Name;
                        if (localName == LicenseManager.XmlFileHelper.UncheckStore(1515))
                            this.Version = xmlReader.ReadElementString();
                        else if (localName == LicenseManager.XmlFileHelper.UncheckStore(1530))
                            this.LicenseDetails = xmlReader.ReadElementString();
                        else if (localName == LicenseManager.XmlFileHelper.UncheckStore(1559))
                            this.NrOfStudents = int.Parse(xmlReader.ReadElementString());
                        else if (localName == LicenseManager.XmlFileHelper.UncheckStore(1584))
                            this.FloatingLicense = bool.Parse(xmlReader.ReadElementString());
                        else
                            this.readExtraElement(xmlReader);
                    }
                    xmlReader.ReadEndElement();
                }
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The version of the license data
        /// </summary>
        public string Version
        {
            get { return version; }
            set { version = value; }
        }
        private string version;

        /// <summary>
        /// Details of the licensee - site name etc.
        /// </summary>
        public string LicenseDetails
        {
            get { return licenseDetails; }
            set { licenseDetails = value; }
        }
        private string licenseDetails;

        /// <summary>
        /// The number of students authorized
        /// </summary>
        public int NrOfStudents
        {
            get { return nrOfStudents; }
            set { nrOfStudents = value; }
        }
        /// <summary>
        /// The constructor overwrites this 0 with 20, and only Clear sets it back to 0.
        /// </summary>
        private int nrOfStudents = 0;

        /// <summary>
        /// Whether this is a floating license
        /// </summary>
        public bool FloatingLicense
        {
            get { return floatingLicense; }
            set { floatingLicense = value; }
        }
        private bool floatingLicense = false;

        #endregion

        #region Private Methods

        /// <summary>
        /// Derived classes can clear extra data by overriding this method
        /// </summary>
        protected virtual void clearExtraData()
        {

        }

        /// <summary>
        /// Derived classes can read extra licenses by overriding this method
        /// </summary>
        /// <param name="reader"></param>
        protected virtual void readExtraElement(XmlReader reader)
        {
            // Any element that no override recognises ends the read here. An override must either
            // consume the element it handles or fall through to this throw, because Read's loop
            // only advances when the element is read.
            throw new System.Security.XmlSyntaxException(string.Format(LicenseManager.XmlFileHelper.UncheckStore(1622), reader.Name));
        }

        /// <summary>
        /// Derived classes can write extra elements by overriding this method
        /// </summary>
        /// <param name="xmlWriter"></param>
        protected virtual void writeExtraElements(XmlTextWriter xmlWriter)
        {
        }

        #endregion
    }
}
