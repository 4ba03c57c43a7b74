/*
 * Serializes a licence request as XML: a root element wrapping the base class's content, an
 * optional token block with its numeric and boolean settings, a resource string, and a key element
 * handled by ViewToken. The request owns an RSACryptoServiceProvider, created at construction and
 * replaced whenever SaveStub is set to a new value. DeployToolbar and QuoteBookmark transform data
 * with that provider, while DeleteConfig and PrintPage check detached signatures against it and
 * then against CopyBookmark. OpenIcon and the OrderAspect overloads write the request, and
 * DeployImage reads it back, so both sides must agree on element names and on which elements are
 * optional.
 */
#region Using Directives

using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Security;
using System.Security.Cryptography;
using BitFactory.Logging;

#endregion
namespace LicenseManager
{
        /// <summary>
        /// Serialization of the license request
        /// </summary>
        internal sealed class LineLoader : DialogSerializer
        {
                #region Constructors
                /// <summary>
                /// Fields start from their initializers: a fresh provider, OrderSymbol 1 and
                /// DeleteToolbar true.
                /// </summary>
                public LineLoader() : base()
                {
                }
                #endregion

                #region Public Properties

                public string SaveStub
                {
                        get { return saveStub; }
                        set
                        {
                                // Assigning the same token again keeps the current provider. A
                                // different token discards it for a new one from
                                // ViewToken.FreeReference, so data transformed earlier was
                                // produced under a different key than later calls use.
                                if (value != saveStub)
                                {
                                        saveStub = value;
                                        rsaProvider = ViewToken.FreeReference();
                                }
                        }
                }

                public string DisableResource
                {
                        get { return disableResource; }
                        set { disableResource = value; }
                }

                public int OrderSymbol
                {
                        get { return orderSymbol; }
                        set { orderSymbol = value; }
                }

                public int DisableCommand
                {
                        get { return disableCommand; }
                        set { disableCommand = value; }
                }

                public bool FreeActivity
                {
                        get { return freeActivity; }
                        set { freeActivity = value; }
                }

                public bool DisconnectVector
                {
                        get { return disconnectVector; }
                        set { disconnectVector = value; }
                }

                public bool DeleteToolbar
                {
                        get { return deleteToolbar; }
                        set { deleteToolbar = value; }
                }

                /// <summary>
                /// Read-only view of the current provider, whose identity changes whenever SaveStub
                /// takes a new value.
                /// </summary>
                public RSACryptoServiceProvider TestProcess
                {
                        get { return rsaProvider; }
                }

                #endregion
                
                #region Public Methods
                
                /// <summary>
                /// Transform a string with the request key and return the result Base64 encoded
                /// </summary>
                /// <param name="text">The string to transform</param>
                /// <returns>The Base64 encoded result</returns>
                public string DeployToolbar(string text)
                {
                        // The text is taken as UTF-8 and the transformed bytes are returned as
                        // Base64, so callers pass and receive strings; a null text throws before
                        // the provider is used.
                        byte[] textBytes = System.Text.Encoding.UTF8.GetBytes(text);
                        return Convert.ToBase64String(ViewToken.SaveStub(this.TestProcess, textBytes));
                }

                /// <summary>
                /// Verify a string against a Base64 encoded signature
                /// </summary>
                /// <param name="decryptedString">The string to verify</param>
                /// <param name="b64Signature">The Base64 encoded signature to verify the string with</param>
                /// <returns>True if the signature is valid</returns>
                public bool DeleteConfig(string decryptedString, string b64Signature)
                {
                        // verify
                        byte[] decryptedBytes = System.Text.Encoding.UTF8.GetBytes(decryptedString);
                        // FromBase64String throws FormatException for a signature that is not
                        // valid Base64, rather than returning false.
                        byte[] signatureBytes = Convert.FromBase64String(b64Signature);
                        return PrintPage(decryptedBytes, signatureBytes);
                }

                /// <summary>
                /// Transform bytes with the request key
                /// </summary>
                /// <param name="encryptedBytes">The bytes to transform</param>
                /// <returns>The transformed bytes</returns>
                public byte[] QuoteBookmark(byte[] encryptedBytes)
                {
                        // The same transform as DeployToolbar, without the UTF-8 and Base64 steps.
                        return ViewToken.SaveStub(this.TestProcess, encryptedBytes);
                }

                /// <summary>
                /// Verify bytes against a detached signature
                /// </summary>
                /// <param name="decryptedBytes">The bytes to verify</param>
                /// <param name="signatureBytes">The detached signature to verify the bytes with</param>
                /// <returns></returns>
                public bool PrintPage(byte[] decryptedBytes, byte[] signatureBytes)
                {
                        // Tries the request's own provider first and falls back to CopyBookmark
                        // only when that fails, so a signature matching either one is accepted.
                        bool verified = ViewToken.DisableResource(TestProcess, decryptedBytes, signatureBytes);
                        if (!verified)
                                verified = ViewToken.DisableResource(CopyBookmark, decryptedBytes, signatureBytes);
                        return verified;
                }

                /// <summary>
                /// Write the license request serialized into a string
                /// </summary>
                /// <param name="writeToken">Whether to write the request token and its settings</param>
                /// <param name="writeSiteInfo">Whether to write the site information</param>
                /// <returns></returns>
                public string OpenIcon(bool writeToken, bool writeSiteInfo)
                {
                        using (StringWriter stringWriter = new StringWriter())
                        {
                                using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
                                {
                                        // write the request
                                        this.OrderAspect(xmlWriter, writeToken, writeSiteInfo);
                                }
                                // The XmlTextWriter is disposed before ToString, so its buffered
                                // output has reached stringWriter.
                                return stringWriter.ToString();
                        }
                }
                #endregion

                #region XML Serialization Methods

                /// <summary>
                /// Read the license request from an XML Stream
                /// </summary>
                /// <param name="reader">The XML Stream to read from</param>
                public override void DeployImage(XmlReader reader)
                {
                        // read the request
                        reader.ReadStartElement(XmlFileHelper.UncheckStore(2321));
                        // Child elements are dispatched by name in any order, and each branch
                        // consumes its element so the loop advances. The key element is passed
                        // with the existing provider to ViewToken.DeleteBitmap, the element named
                        // by 2701 is handed to the base class's DeployImage, and any name not
                        // listed throws XmlSyntaxException.
                        while (reader.IsStartElement())
                        {
                                string localName = reader.Name;
                                // The token is stored in the field directly, bypassing the
                                // SaveStub setter, so reading it does not replace the provider.
                                if (localName == XmlFileHelper.UncheckStore(2382))
                                        saveStub = reader.ReadElementString();
                                else if (localName == XmlFileHelper.UncheckStore(2427))
                                {
                                        disableResource = reader.ReadElementString();
                                        disableResource = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(XmlFileHelper.UncheckStore(2754)));
                                }
                                else if (localName == XmlFileHelper.UncheckStore(695))
                                        orderSymbol = reader.ReadElementContentAsInt();
                                else if (localName == XmlFileHelper.UncheckStore(2474))
                                        disableCommand = reader.ReadElementContentAsInt();
                                else if (localName == XmlFileHelper.UncheckStore(2515))
                                        freeActivity = bool.Parse(reader.ReadElementString());
                                else if (localName == XmlFileHelper.UncheckStore(2576))
                                        disconnectVector = bool.Parse(reader.ReadElementString());
                                else if (localName == XmlFileHelper.UncheckStore(2621))
                                        deleteToolbar = bool.Parse(reader.ReadElementString());
                                else if (localName == XmlFileHelper.UncheckStore(2666))
                                        ViewToken.DeleteBitmap(rsaProvider, reader, XmlFileHelper.UncheckStore(2666));
                                else if (localName == XmlFileHelper.UncheckStore(2701))
                                        base.DeployImage(reader);
                                else
                                        throw new XmlSyntaxException(string.Format(XmlFileHelper.UncheckStore(1622), reader.Name));
                        }
                        // Consumes the root end tag, leaving the reader past the whole request.
                        reader.ReadEndElement();
                 }

                /// <summary>
                /// Serialize the request to a XML stream
                /// </summary>
                /// <param name="writer">The stream to write to</param>
                /// <param name="writeSiteInfo">Whether to write the token and the site information</param>
                public override void OrderAspect(XmlWriter writer, bool writeSiteInfo)
                {
                        // One flag controls both the token block and the site information, so this
                        // overload writes both or neither.
                        OrderAspect(writer, writeSiteInfo, writeSiteInfo);
                }

                /// <summary>
                /// Serialize the request to a XML stream
                /// </summary>
                /// <param name="writer">The stream to write to</param>
                /// <param name="writeToken">Whether to write the request token and its settings</param>
                /// <param name="writeSiteInfo">Whether to write the site information</param>
                public void OrderAspect(XmlWriter writer, bool writeToken, bool writeSiteInfo)
                {
                        // write the request
                        writer.WriteStartElement(XmlFileHelper.UncheckStore(2321));
                        // The base content goes first, directly inside the root.
                        base.OrderAspect(writer,writeSiteInfo);
                        // The token and its four settings are written only when writeToken is
                        // true. DeployImage treats each of them as optional, so a request written
                        // without them reads back with whatever the fields already held.
                        if (writeToken)
                        {
                                writer.WriteElementString(XmlFileHelper.UncheckStore(2382), this.SaveStub);
                                writer.WriteElementString(XmlFileHelper.UncheckStore(695), OrderSymbol.ToString());
                                writer.WriteElementString(XmlFileHelper.UncheckStore(2474), this.DisableCommand.ToString());
                                writer.WriteElementString(XmlFileHelper.UncheckStore(2515), FreeActivity.ToString());
                                writer.WriteElementString(XmlFileHelper.UncheckStore(2576), DisconnectVector.ToString());
                        }
                        // DeleteToolbar is written only when false; a reader starting from the
                        // field's default of true ends up with the same value when the element is
                        // absent.
                        if (!DeleteToolbar)
                        {
                                writer.WriteElementString(XmlFileHelper.UncheckStore(2621), DeleteToolbar.ToString());
                        }
                        // DisableResource is always written, whatever the flags.
                        writer.WriteElementString(XmlFileHelper.UncheckStore(2427), this.DisableResource);
                        // The key element is written last, and ViewToken.ReduceComponent receives
                        // the same writeToken flag that controlled the token block.
                        ViewToken.ReduceComponent(this.TestProcess, writer, XmlFileHelper.UncheckStore(2666), writeToken);
                        writer.WriteEndElement();
                }

                #endregion
                
                #region Private Members
                private string saveStub;
                private string disableResource;
                private int disableCommand;
                private bool freeActivity;
                private bool disconnectVector;
                /// <summary>
                /// Each instance starts with its own provider from ViewToken.FreeReference, which
                /// the SaveStub setter replaces.
                /// </summary>
                private RSACryptoServiceProvider rsaProvider = ViewToken.FreeReference();
                /// <summary>
                /// These defaults stay in place when DeployImage finds no matching element.
                /// </summary>
                private int orderSymbol = 1;
                private bool deleteToolbar = true;
                #endregion
        }

}
