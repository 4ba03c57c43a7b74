/*
 * Holds a license key record, its list of Authentication entries and display strings derived from
 * them. ReadXml reads the stored fields, fills in a missing product name from its argument, and
 * picks a LicenseData type by product name when AuthenticationData is present. It then parses that
 * data and copies the floating flag, user limit and text summary from it. Setting FloatingLicense
 * or NrOfUsers recomputes UserCount. After an authentication's CurrentUsers changes,
 * UpdateUserCount must be called, because nothing here listens to Authentication's events.
 * WriteXml stores only the key's own fields, not the authentications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Infralution.Licensing.CustomGenerator;
using Lantalix.Util.Logging;

namespace Infralution.Licensing
{
    /// <summary>
    /// Class containing the site details and keys required to generate a license
    /// </summary>
    public class LicenseKey : INotifyPropertyChanged
    {
        #region Constructor

        public LicenseKey()
        {
            // Starts with an empty list so ActivationCount and UpdateUserCount can loop over it;
            // assigning null later would make both throw NullReferenceException.
            Authentications = new List<Authentication>();
        }
        #endregion

        #region Public Properties

        public int ID { get; set; }
        public int SerialNo { get; set; }
        public string Key { get; set; }
        public string AuthenticationData { get; set; }
        public string ProductName { get; set; }
        public string Overview { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public int MaxAuthentications { get; set; }
        public List<Authentication> Authentications { get; set; }

        /// <summary>
        /// Recomputed on each read and never announced through PropertyChanged. With
        /// MaxAuthentications 5 and two Active entries among three, it returns "2 / 5"; with
        /// MaxAuthentications 0 it returns "".
        /// </summary>
        public string ActivationCount
        {
            get
            {
                if (MaxAuthentications == 0)
                    return "";
                int count = 0;
                foreach (var a in Authentications)
                {
                    if (a.Status == AuthenticationStatus.Active)
                        count++;
                }
                return string.Format("{0} / {1}", count, MaxAuthentications);
            }
        }
        public string UserCount { get; set; }
        private bool floatingLicense;
        public bool FloatingLicense
        {
            get
            {
                return floatingLicense;
            }
            set
            {
                floatingLicense = value;
                // ReadXml sets FloatingLicense and then NrOfUsers, so UserCount is recomputed
                // twice; the second pass holds the final value.
                UpdateUserCount();
            }
        }
        
        private int nrOfUsers;
        public int NrOfUsers
        {
            get 
            { 
                return nrOfUsers; 
            }
            set
            {
                nrOfUsers = value;
                UpdateUserCount();
            }
        }
        #endregion


        /// <summary>
        /// For a floating license, CurrentUsers values of 3 and 4 with NrOfUsers 20 give "7 / 20";
        /// otherwise the text is "N/A". Negative CurrentUsers are summed as they are, even though
        /// Authentication shows them as "".
        /// </summary>
        public void UpdateUserCount()
        {
            var oldCount = UserCount;
            if (FloatingLicense)
            {
                int total = 0;
                foreach (var a in Authentications)
                    total += a.CurrentUsers;
                UserCount = string.Format("{0} / {1}", total, NrOfUsers);
            } else
                UserCount = "N/A";
            // Raises the event only when the text actually changed.
            if (oldCount != UserCount)
                NotifyPropertyChanged("UserCount");
        }

        #region Public Methods
        /// <summary>
        /// Read data from the Xml reader
        /// </summary>
        /// <param name="xmlReader"></param>
        public void ReadXml(XmlReader xmlReader, string productName = null)
        {
            // Uses the same pattern as Authentication.ReadXml: it throws unless the reader is on a
            // LicenseKey element, takes children in any order and skips unknown ones.
            xmlReader.ReadStartElement("LicenseKey");
            while (xmlReader.IsStartElement())
            {
                switch (xmlReader.Name)
                {
                    case "ID":
                        ID = xmlReader.ReadElementContentAsInt();
                        break;
                    case "SerialNo":
                        SerialNo = xmlReader.ReadElementContentAsInt();
                        break;
                    case "ProductName":
                        ProductName = xmlReader.ReadElementString();
                        break;
                    case "Key":
                        Key = xmlReader.ReadElementString();
                        break;
                    case "AuthenticationData":
                        AuthenticationData = xmlReader.ReadElementString();
                        break;
                    case "MaxAuthentications":
                        MaxAuthentications = xmlReader.ReadElementContentAsInt();
                        break;
                    case "ExpiryDate":
                        // Stored as UTC; WriteXml's "u" output reads back to the same instant.
                        ExpiryDate = DateTime.Parse(xmlReader.ReadElementString()).ToUniversalTime();
                        break;
                    default:
                        xmlReader.Skip();
                        break;
                }
            }
            xmlReader.ReadEndElement();
            // This is needed for licenses created before the product name was saved
            if (string.IsNullOrEmpty(ProductName))
            {
                // The argument is used only when no product name was read; a stored name always
                // wins.
                if (!string.IsNullOrEmpty(productName))
                    ProductName = productName;
            }
            if (!string.IsNullOrEmpty(AuthenticationData))
            {
                // Parse the generated license data and display the overview
                LicenseData ld = null;
                // Matching is exact and case-sensitive. A null or unlisted name matches no case,
                // leaving ld null, so FloatingLicense, NrOfUsers and Overview are not changed.
                switch( ProductName )
                {
                    case "Sonus Classroom":
                        ld = new SonusLicenseData("");
                        break;
                    case "V-Control":
                        ld = new TCCLicenseData("");
                        break;
                    case "Classroom Control":
                        ld = new ClassroomCtrlLicenseData("");
                        break;
                    case "Sonus Library":
                    case "Control":
                    case "Live":
                    case "Live Tenjin":
                    case "Live Pro":
                        ld = new LicenseData("");
                        break;
                }
                if (ld != null)
                {
                    try
                    {
                        // Assignments run in order, so if Read throws, none of them happen. If
                        // WriteAsText throws, FloatingLicense and NrOfUsers are already updated
                        // but Overview is not.
                        ld.Read(AuthenticationData);
                        FloatingLicense = ld.FloatingLicense;
                        NrOfUsers = ld.NrOfStudents;
                        Overview = ld.WriteAsText();
                    }
                    catch (Exception e)
                    {
                        // The exception is logged and not rethrown, so the caller still gets the
                        // fields read from XML.
                        LoggerService.Logger.Log(Category.LICENSE, e, "Failed to import license");
                    }
                }
            }
        }
        /// <summary>
        /// Write to the Xml writer the data that must be saved 
        /// </summary>
        /// <param name="xmlWriter"></param>
        public void WriteXml(XmlWriter xmlWriter)
        {
            // Overview, FloatingLicense and NrOfUsers are not written; ReadXml derives them again
            // from AuthenticationData. Writing ProductName makes the fallback argument unnecessary
            // on the next read.
            xmlWriter.WriteStartElement("LicenseKey");
            xmlWriter.WriteElementString("ID", ID.ToString());
            xmlWriter.WriteElementString("SerialNo", SerialNo.ToString());
            xmlWriter.WriteElementString("Key", Key ?? "");
            xmlWriter.WriteElementString("AuthenticationData", AuthenticationData ?? "");
            xmlWriter.WriteElementString("MaxAuthentications", MaxAuthentications.ToString());
            xmlWriter.WriteElementString("ProductName", ProductName ?? "");
            // A null ExpiryDate is omitted, and ReadXml then leaves ExpiryDate as it was.
            if (ExpiryDate.HasValue)
                xmlWriter.WriteElementString("ExpiryDate", ExpiryDate.Value.ToString("u"));
            xmlWriter.WriteEndElement();
        }
        #endregion

        #region Private Methods

        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate first means an unsubscribe between the check and the call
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
