/*
 * From another version of the program and left out of the build: nothing calls it, and it needs
 * OptionsInvoker and AssistantCollection, which this version does not hold.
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
using Telerik.Windows.Controls.GridView;

namespace LicenseManager
{
    /// <summary>
    /// Keeps a set of options with an RSA key, reads and writes them as one XML element, and hands
    /// text or bytes with that key to AssistantCollection.
    /// </summary>
    sealed class MenuHelper : OptionsInvoker
    {
        private string printFunction;
        private string findNetwork;
        private int copyAction;
        private bool disconnectSymbol;
        private bool attachTextFile;
        public string PrintFunction
        {
            get
            {
                return printFunction;
            }
            set
            {
                // Only a changed value reloads rsaKey from AssistantCollection.LoadDevice, so
                // setting the same text again keeps the current key object.
                if (value != printFunction)
                {
                    printFunction = value;
                    rsaKey = AssistantCollection.LoadDevice();
                }
            }
        }

        public string FindNetwork
        {
            get
            {
                return findNetwork;
            }
            set
            {
                findNetwork = value;
            }
        }

        public int FindResource
        {
            get
            {
                return findResource;
            }
            set
            {
                findResource = value;
            }
        }

        public int CopyAction
        {
            get
            {
                return copyAction;
            }
            set
            {
                copyAction = value;
            }
        }

        public bool DisconnectSymbol
        {
            get
            {
                return disconnectSymbol;
            }
            set
            {
                disconnectSymbol = value;
            }
        }

        public bool AttachTextFile
        {
            get
            {
                return attachTextFile;
            }
            set
            {
                attachTextFile = value;
            }
        }
        private int findResource = 1;
        private bool closeClient = true;
        /// <summary>
        /// Each instance loads a key as it is built, before any setter or reader touches it.
        /// </summary>
        private RSACryptoServiceProvider rsaKey = AssistantCollection.LoadDevice();
        public bool CloseClient
        {
            get
            {
                return closeClient;
            }
            set
            {
                closeClient = value;
            }
        }
        /// <summary>
        /// Passes b as both flags of the three-argument overload, so it both gates the option
        /// elements and goes to the base writer.
        /// </summary>
        public override void AttachBitmap(XmlWriter a, bool b)
        {
            AttachBitmap(a, b, b);
        }
        /// <summary>
        /// Reads what AttachBitmap writes: the start tag, then children in any order, each matched
        /// by name, until the end tag.
        /// </summary>
        public override void AddMemory(XmlReader a)
        {
            a.ReadStartElement(ToolboxLayout.ToggleBookmark(2220));
            while (a.IsStartElement())
            {
                string elemName = a.Name;
                if (elemName == ToolboxLayout.ToggleBookmark(2281))
                {
                    printFunction = a.ReadElementString();
                }
                else if (elemName == ToolboxLayout.ToggleBookmark(2326))
                {
                    findNetwork = a.ReadElementString();
                    findNetwork = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(ToolboxLayout.ToggleBookmark(2653)));
                }
                else if (elemName == ToolboxLayout.ToggleBookmark(664))
                {
                    findResource = a.ReadElementContentAsInt();
                }
                else if (elemName == ToolboxLayout.ToggleBookmark(2373))
                {
                    copyAction = a.ReadElementContentAsInt();
                }
                else if (elemName == ToolboxLayout.ToggleBookmark(2414))
                {
                    disconnectSymbol = bool.Parse(a.ReadElementString());
                }
                else if (elemName == ToolboxLayout.ToggleBookmark(2475))
                {
                    attachTextFile = bool.Parse(a.ReadElementString());
                }
                else if (elemName == ToolboxLayout.ToggleBookmark(2520))
                {
                    closeClient = bool.Parse(a.ReadElementString());
                }
                else if (elemName == ToolboxLayout.ToggleBookmark(2565))
                {
                    // AssistantCollection.HideDisk gets the reader positioned on this element; it
                    // has to move past it, or the loop would meet the same element again.
                    AssistantCollection.HideDisk(rsaKey, a, ToolboxLayout.ToggleBookmark(2565));
                }
                else if (elemName == ToolboxLayout.ToggleBookmark(2600))
                {
                    // The base class reads this child, under the same rule of leaving the reader
                    // after it.
                    base.AddMemory(a);
                }
                else
                {
                    // Any unmatched name stops the load with XmlSyntaxException, its message
                    // formatted with the element name, rather than skipping the element.
                    throw new XmlSyntaxException(string.Format(ToolboxLayout.ToggleBookmark(1521), a.Name));
                }
            }
            // Consumes the end tag so the caller's reader stands after this element.
            a.ReadEndElement();
        }

        /// <summary>
        /// Encodes the text as UTF-8, hands the bytes with UnregisterDomain to
        /// AssistantCollection.PrintFunction and returns what comes back as Base64; UncheckWindow
        /// does the same on raw bytes.
        /// </summary>
        public string ViewTemplate(string data)
        {
            byte[] bd = System.Text.Encoding.UTF8.GetBytes(data);
            return Convert.ToBase64String(AssistantCollection.PrintFunction(this.UnregisterDomain, bd));
        }

        /// <summary>
        /// The signature must be Base64 text: anything else throws FormatException from Convert
        /// before ReduceProject runs.
        /// </summary>
        public bool DeployImage(string data, string signature)
        {
            byte[] bd = System.Text.Encoding.UTF8.GetBytes(data);
            byte[] bs = Convert.FromBase64String(signature);
            return ReduceProject(bd, bs);
        }

        public byte[] UncheckWindow(byte[] data)
        {
            return AssistantCollection.PrintFunction(this.UnregisterDomain, data);
        }

        /// <summary>
        /// Tries UnregisterDomain first and SelectToolbox only when that answers false, so data
        /// passing the check with either is accepted.
        /// </summary>
        public bool ReduceProject(byte[] data, byte[] signature)
        {
            bool valid = AssistantCollection.FindNetwork(this.UnregisterDomain, data, signature);
            if (!valid)
            {
                valid = AssistantCollection.FindNetwork(this.SelectToolbox, data, signature);
            }
            return valid;
        }
        /// <summary>
        /// Exposes the live rsaKey, so callers see the new object once PrintFunction changes.
        /// </summary>
        public RSACryptoServiceProvider UnregisterDomain
        {
            get
            {
                return rsaKey;
            }
        }
        /// <summary>
        /// Writes the element in a fixed order: base content with c, the five option values only
        /// when b is true, CloseClient when false, FindNetwork always, then the key part through
        /// ReduceStub, which is also given b.
        /// </summary>
        public void AttachBitmap(XmlWriter a, bool b, bool c)
        {
            a.WriteStartElement(ToolboxLayout.ToggleBookmark(2220));
            base.AttachBitmap(a, c);
            if (b)
            {
                a.WriteElementString(ToolboxLayout.ToggleBookmark(2281), PrintFunction);
                a.WriteElementString(ToolboxLayout.ToggleBookmark(664), FindResource.ToString());
                a.WriteElementString(ToolboxLayout.ToggleBookmark(2373), CopyAction.ToString());
                a.WriteElementString(ToolboxLayout.ToggleBookmark(2414), DisconnectSymbol.ToString());
                a.WriteElementString(ToolboxLayout.ToggleBookmark(2475), AttachTextFile.ToString());
            }
            // Left out at its default: when absent, AddMemory keeps closeClient at its initial
            // true, so false and true both come back as written.
            if (!CloseClient)
            {
                a.WriteElementString(ToolboxLayout.ToggleBookmark(2520), CloseClient.ToString());
            }
            a.WriteElementString(ToolboxLayout.ToggleBookmark(2326), FindNetwork);
            AssistantCollection.ReduceStub(this.UnregisterDomain, a, ToolboxLayout.ToggleBookmark(2565), b);
            a.WriteEndElement();
        }
        /// <summary>
        /// Returns the element as text; a decides the option values and b the base flag, as in the
        /// three-argument AttachBitmap.
        /// </summary>
        public string PrintWindow(bool a, bool b)
        {
            using (StringWriter c = new StringWriter())
            using (XmlTextWriter d = new XmlTextWriter(c))
            {
                AttachBitmap(d, a, b);
                return c.ToString();
            }
        }
    }
}
