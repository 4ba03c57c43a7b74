/*
 * Reads and writes the licence file, and asks the licence server about its keys. A licence file is
 * one root element holding LicenseKey and Authentication elements; each authentication belongs to
 * the key whose ID is its LicenseKey_ID. The server is asked by plain HTTP posts with the values as
 * form fields, at the address of the LicenseServerUrl setting. The DoWorkEventHandler members run
 * on the ProgressDialog's BackgroundWorker and hand any failure back as the Exception in e.Result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Infralution.Licensing;
using Lantalix.Util.Logging;
using Newtonsoft.Json;

namespace LicenseManager
{
    /// <summary>
    /// The licence file and the licence server calls
    /// </summary>
    public class LicenseMgr
    {
        private static readonly LicenseMgr _instance = new LicenseMgr();

        #region Constructor

        private LicenseMgr()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The one shared instance
        /// </summary>
        /// <returns></returns>
        public static LicenseMgr Instance()
        {
            return _instance;
        }

        /// <summary>
        /// Read the license keys of a license file, with their authentications
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="productName">the product of keys saved without one</param>
        /// <returns></returns>
        public List<LicenseKey> ReadLicenseData(XmlReader reader, string productName)
        {
            var keys = new List<LicenseKey>();
            var auths = new List<Authentication>();
            reader.MoveToContent();
            reader.ReadStartElement();
            while (reader.IsStartElement())
            {
                switch (reader.Name)
                {
                    case "LicenseKey":
                        var key = new LicenseKey();
                        key.ReadXml(reader, productName);
                        keys.Add(key);
                        break;
                    case "Authentication":
                        var auth = new Authentication();
                        auth.ReadXml(reader);
                        auths.Add(auth);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
            foreach (var auth in auths)
            {
                auth.LicenseKey = keys.Find(k => k.ID == auth.LicenseKey_ID);
                if (auth.LicenseKey != null)
                    auth.LicenseKey.Authentications.Add(auth);
            }
            return keys;
        }

        /// <summary>
        /// Write the license keys and their authentications as a license file
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="keys"></param>
        public void WriteLicenseData(XmlWriter writer, List<LicenseKey> keys)
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("Licenses");
            foreach (var key in keys)
            {
                key.WriteXml(writer);
                foreach (var auth in key.Authentications)
                    auth.WriteXml(writer);
            }
            writer.WriteFullEndElement();
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Fill each key from the server's answer; a key the server does not confirm is left as it is
        /// </summary>
        /// <param name="keys"></param>
        public void CheckLicenseKeys(List<LicenseKey> keys)
        {
            foreach (var key in keys)
            {
                try
                {
                    string answer = Post("CheckLicenseKey", new NameValueCollection { { "ProductName", key.ProductName }, { "Key", key.Key } });
                    using (var reader = XmlReader.Create(new StringReader(answer)))
                    {
                        reader.MoveToContent();
                        key.ReadXml(reader, key.ProductName);
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.Logger.Log(Category.COMM, ex, "License key not confirmed: " + key.Key);
                }
            }
        }

        /// <summary>
        /// e.Argument: the license keys; e.Result: the keys with their authentications as the server has them
        /// </summary>
        public void GetAuthenticationsForLicenseKeys(object sender, DoWorkEventArgs e)
        {
            RunWork(e, () =>
            {
                string answer = Post("GetAuthentications", LicenseDataFields((List<LicenseKey>)e.Argument));
                using (var reader = XmlReader.Create(new StringReader(answer)))
                {
                    return ReadLicenseData(reader, null);
                }
            });
        }

        /// <summary>
        /// e.Argument: the license keys; e.Result: the current users by product name, serial number and computer
        /// </summary>
        public void GetUsageForLicenseKeys(object sender, DoWorkEventArgs e)
        {
            RunWork(e, () => JsonConvert.DeserializeObject<Dictionary<string, Dictionary<int, Dictionary<string, int>>>>(
                Post("GetUsage", LicenseDataFields((List<LicenseKey>)e.Argument))));
        }

        /// <summary>
        /// e.Argument: a Hashtable with the ProductName, Key and Computer to deauthenticate
        /// </summary>
        public void DeauthenticateLicense(object sender, DoWorkEventArgs e)
        {
            var para = (Hashtable)e.Argument;
            RunWork(e, () => Post("Deauthenticate", new NameValueCollection
                {
                    { "ProductName", (string)para["ProductName"] },
                    { "Key", (string)para["Key"] },
                    { "Computer", (string)para["Computer"] }
                }));
        }

        /// <summary>
        /// e.Argument: the license key; e.Result: its audit events as JSON
        /// </summary>
        public void GetHistory(object sender, DoWorkEventArgs e)
        {
            var key = (LicenseKey)e.Argument;
            RunWork(e, () => Post("GetHistory", new NameValueCollection { { "ProductName", key.ProductName }, { "Key", key.Key } }));
        }

        #endregion

        #region Private Methods

        private static void RunWork(DoWorkEventArgs e, Func<object> work)
        {
            try
            {
                e.Result = work();
            }
            catch (Exception ex)
            {
                LoggerService.Logger.Log(Category.COMM, ex);
                e.Result = ex;
            }
        }

        private NameValueCollection LicenseDataFields(List<LicenseKey> keys)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
            {
                WriteLicenseData(writer, keys);
            }
            return new NameValueCollection { { "LicenseData", text.ToString() } };
        }

        /// <summary>
        /// Post the fields to the server's page for the command and return its answer; a refusal
        /// throws a WebException with the server's reason as its message
        /// </summary>
        private static string Post(string command, NameValueCollection fields)
        {
            var address = new Uri(new Uri(Properties.Settings.Default.LicenseServerUrl), command);
            using (var client = new WebClient())
            {
                try
                {
                    return Encoding.UTF8.GetString(client.UploadValues(address, fields));
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        throw new WebException(reader.ReadToEnd(), ex);
                    }
                }
            }
        }

        #endregion
    }
}
