/*
 * Extends LicenseData with five feature flags and an application type. The overrides reset these
 * flags, read them from XML child elements and write them back. Element names they do not handle
 * go to the base implementation. WriteAsText builds a readable summary from the user limit, the
 * set flags and LicenseDetails; LicenseKey.ReadXml stores it as its Overview.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Xml;

namespace Infralution.Licensing.CustomGenerator
{
    /// <summary>
    /// Class containing the content of a classroom control License
    /// </summary>
    public class ClassroomCtrlLicenseData : LicenseData
    {
        /// <summary>
        /// The overrides below neither read nor write ApplicationType, so it keeps the
        /// constructor's ClassroomControl unless code sets it.
        /// </summary>
        public enum AvidanetType
        {
            ClassroomControl,
            Live,
            LivePro,
            LiveTenjin,
        }

        /// <summary>
        /// LicenseKey.ReadXml passes "" here before calling Read.
        /// </summary>
        public ClassroomCtrlLicenseData(string siteDetails)
            : base(siteDetails) 
        {
            ApplicationType = AvidanetType.ClassroomControl;
        }

        public AvidanetType ApplicationType { get; set; }
        public bool Webcam { get; set; }
        public bool Virtualization { get; set; }
        public bool Edumatic { get; set; }
        public bool Portus { get; set; }
		public bool Voting { get; set; }

        #region Overrides
        /// <summary>
        /// Puts all five flags back to false, the value a new instance starts with.
        /// </summary>
        protected override void clearExtraData()
        {
            Webcam = false;
            Virtualization = false;
            Edumatic = false;
            Portus = false;
            Voting = false;
        }
        /// <summary>
        /// Names match those in writeExtraElements. Boolean.Parse accepts "True"/"False" in any
        /// case and throws FormatException for anything else, such as "1".
        /// </summary>
        protected override void readExtraElement(XmlReader reader)
        {
            switch (reader.Name)
            {
                case "Webcam":
                    Webcam = Boolean.Parse(reader.ReadElementString());
                    break;
                case "Virtualization":
                    Virtualization = Boolean.Parse(reader.ReadElementString());
                    break;
                case "Edumatic":
                    Edumatic = Boolean.Parse(reader.ReadElementString());
                    break;
                case "Portus":
                    Portus = Boolean.Parse(reader.ReadElementString());
                    break;
                case "Voting":
                    Voting = Boolean.Parse(reader.ReadElementString());
                    break;
                default:
                    base.readExtraElement(reader);
                    break;
            }
        }
         
        /// <summary>
        /// All five flags are written every time, in a fixed order, as the "True"/"False" text that
        /// readExtraElement parses back.
        /// </summary>
        protected override void writeExtraElements(XmlTextWriter xmlWriter)
        {
            xmlWriter.WriteElementString("Webcam", Webcam.ToString());
            xmlWriter.WriteElementString("Virtualization", Virtualization.ToString());
            xmlWriter.WriteElementString("Edumatic", Edumatic.ToString());
            xmlWriter.WriteElementString("Portus", Portus.ToString());
            xmlWriter.WriteElementString("Voting", Voting.ToString());
        }

        /// <summary>
        /// Write a human readable xml form of the license to the output writer
        /// </summary>
        public override string WriteAsText()
        {
            // With FloatingLicense true, NrOfStudents 25 and only Webcam and Portus set, the first
            // two lines are "Floating licence sold for a max of 25 users." and "supporting:
            // Webcam, Portus, ". Features always appear in this order: Webcam, Voting,
            // Virtualization, Edumatic, Portus.
            using (var result = new StringWriter())
            {
                result.WriteLine(
                    FloatingLicense
                    ? string.Format("Floating licence sold for a max of {0} users.", NrOfStudents)
                    : string.Format("Node locked licence, sold for {0} user.", NrOfStudents));
                result.Write("supporting: ");
                if( Webcam )
                    result.Write("Webcam, ");
                if (Voting)
                    result.Write("Voting, ");
                if (Virtualization)
                    result.Write("Virtualization, ");
                if (Edumatic)
                    result.Write("Edumatic, ");
                if (Portus)
                    result.Write("Portus, ");
                // Ends the features line even when no flag is set, leaving "supporting: " alone on
                // it.
                result.WriteLine();
                result.WriteLine(string.Format("License generated for: {0}", LicenseDetails));
                return result.ToString();
            }
        }
        #endregion
    }
}
