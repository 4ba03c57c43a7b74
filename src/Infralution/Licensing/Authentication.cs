/*
 * Holds one authentication record of a license key and converts it to and from an "Authentication"
 * XML element. ReadXml fills the fields from child elements and derives ComputerShortname from
 * Computer. WriteXml writes the same fields back. Setting CurrentUsers rebuilds the UserCount text
 * and raises PropertyChanged only when that text changes; LicenseKey.UpdateUserCount sums
 * CurrentUsers across a key's authentications.
 */
using System;
using System.ComponentModel;
using System.Xml;
using Infralution.Licensing.CustomGenerator;
using Lantalix.Util.Logging;

namespace Infralution.Licensing
{
    public class Authentication : INotifyPropertyChanged
    {
        #region Public Properties

        public int ID { get; set; }
        /// <summary>
        /// This ID is stored in XML, but the LicenseKey reference below is not, so a reader has to
        /// link the two itself.
        /// </summary>
        public int LicenseKey_ID { get; set; }
        public LicenseKey LicenseKey { get; set; }
        
        public string Computer { get; set; }
        /// <summary>
        /// Set only in ReadXml, by cutting Computer at its last dot, so assigning Computer directly
        /// leaves this unchanged.
        /// </summary>
        public string ComputerShortname { get; set; }
        public AuthenticationStatus Status { get; set; }
        public string ApplicationData { get; set; }
        
        // Date when this authentication was first used to authorize the application
        public DateTime? FirstDate { get; set; }

        /// <summary>
        /// Display text kept in step with CurrentUsers; assigning it directly raises no
        /// PropertyChanged.
        /// </summary>
        public string UserCount { get; set; }
        private int currentUsers;
        public int CurrentUsers
        {
            get
            {
                return currentUsers;
            }
            set
            {
                currentUsers = value;
                var oldCount = UserCount;
                // A positive count gives its digits ("3"); zero or a negative count gives "". The
                // text changes only then, so setting 0 and then -2 raises only one notification.
                UserCount = currentUsers <= 0 ? "" : currentUsers.ToString();
                if (oldCount != UserCount)
                    NotifyPropertyChanged("UserCount");
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Read data from the Xml reader
        /// </summary>
        /// <param name="xmlReader"></param>
        public void ReadXml(XmlReader xmlReader)
        {
            // Throws XmlException unless the reader is on an Authentication element. Children may
            // come in any order, and IsStartElement turns false at the closing tag, which ends the
            // loop.
            xmlReader.ReadStartElement("Authentication");
            while (xmlReader.IsStartElement())
            {
                switch (xmlReader.Name)
                {
                    case "LicenseKey_ID":
                        LicenseKey_ID = xmlReader.ReadElementContentAsInt();
                        break;
                    case "Computer":
                        Computer = xmlReader.ReadElementString();
                        ComputerShortname = Computer;
                        // For "pc01.school.local" the dot at index 11 gives "pc01.school"; only
                        // the last segment is dropped. A name with no dot, or only a leading dot
                        // (index 0), is kept whole.
                        int i = ComputerShortname.LastIndexOf(".");
                        if (i > 0)
                            ComputerShortname = ComputerShortname.Substring(0, i);
                        break;
                    case "Status":
                        // Enum.Parse is case-sensitive and throws ArgumentException for an unknown
                        // name; it accepts the names Status.ToString() writes in WriteXml.
                        Status = (AuthenticationStatus)Enum.Parse(typeof(AuthenticationStatus), xmlReader.ReadElementString());
                        break;
                    case "ApplicationData":
                        ApplicationData = xmlReader.ReadElementString();
                        break;
                    case "FirstDate":
                        // Stored as UTC; WriteXml's "u" format writes that UTC value with a Z
                        // suffix, so it reads back to the same instant.
                        FirstDate = DateTime.Parse(xmlReader.ReadElementString()).ToUniversalTime();
                        break;
                    default:
                        // Unknown elements are skipped whole so the loop can go on to the next
                        // sibling.
                        xmlReader.Skip();
                        break;
                }
            }
            // Consumes the closing tag and leaves the reader after this element.
            xmlReader.ReadEndElement();
        }
        /// <summary>
        /// Write to the Xml writer the data that must be saved 
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Authentication");
            writer.WriteElementString("LicenseKey_ID", LicenseKey_ID.ToString());
            // Null strings are written as empty elements, so they read back as "" rather than
            // null.
            writer.WriteElementString("Computer", Computer ?? "");
            writer.WriteElementString("Status", Status.ToString());
            writer.WriteElementString("ApplicationData", ApplicationData ?? "");
            // With no FirstDate the element is omitted, and ReadXml then leaves FirstDate as it
            // was.
            if ( FirstDate.HasValue )
                writer.WriteElementString("FirstDate", FirstDate.Value.ToString("u"));
            writer.WriteEndElement();
        }
        #endregion

        #region Private Methods

        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
