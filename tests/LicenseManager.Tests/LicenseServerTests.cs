using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using Infralution.Licensing;
using Xunit;

namespace LicenseManager.Tests
{
    /// <summary>
    /// The licence server calls of the jobs, against the stand-in that refuses them and with no
    /// server; one class, so that the two never run at once on the setting's port
    /// </summary>
    public class LicenseServerTests
    {
        /// <summary>
        /// Runs each handler as ProgressDialog does: Synchronise, Usage, Deactivate and Retrieve History
        /// </summary>
        private static List<object> RunHandlers()
        {
            var key = new LicenseKey { ID = 1, Key = "AAAA-1111", ProductName = "Live" };
            var mgr = LicenseMgr.Instance();
            var work = new (DoWorkEventHandler Handler, object Argument)[]
            {
                (mgr.GetAuthenticationsForLicenseKeys, new List<LicenseKey> { key }),
                (mgr.GetUsageForLicenseKeys, new List<LicenseKey> { key }),
                (mgr.DeauthenticateLicense, new Hashtable { { "ProductName", "Live" }, { "Key", "AAAA-1111" }, { "Computer", "pc1" } }),
                (mgr.GetHistory, key)
            };
            return work.Select(w =>
            {
                var e = new DoWorkEventArgs(w.Argument);
                w.Handler(null, e);
                return e.Result;
            }).ToList();
        }

        [Fact]
        public void StandInRefusesEveryRequest()
        {
            var listener = LicenseServer.Program.Start(Properties.Settings.Default.LicenseServerUrl);
            try
            {
                var keys = new List<LicenseKey> { new LicenseKey { Key = "NEW-KEY", ProductName = "Live" } };
                LicenseMgr.Instance().CheckLicenseKeys(keys);
                Assert.Equal(0, keys[0].SerialNo);

                Assert.All(RunHandlers(), r => Assert.Equal(LicenseServer.Program.Refusal, Assert.IsType<WebException>(r).Message));
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void NoServerGivesTheConnectionFailure()
        {
            Assert.All(RunHandlers(), r => Assert.Null(Assert.IsType<WebException>(r).Response));
        }
    }
}
