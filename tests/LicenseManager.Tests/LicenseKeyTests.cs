/*
 * Checks the display strings that LicenseKey derives from its authentications. One string sums
 * current users of a floating key, and the other counts active authentications against the
 * maximum.
 */
using Infralution.Licensing;
using Xunit;

namespace LicenseManager.Tests
{
    public class LicenseKeyTests
    {
        /// <summary>
        /// Builds a key allowing three authentications, with one authentication per given status,
        /// each linked back to the key.
        /// </summary>
        private static LicenseKey KeyWith(params AuthenticationStatus[] statuses)
        {
            var key = new LicenseKey { MaxAuthentications = 3 };
            foreach (var status in statuses)
                key.Authentications.Add(new Authentication { Status = status, LicenseKey = key });
            return key;
        }

        [Fact]
        public void UsageOfAFloatingKeyAddsTheCurrentUsers()
        {
            var key = KeyWith(AuthenticationStatus.Active, AuthenticationStatus.Active);
            key.FloatingLicense = true;
            key.NrOfUsers = 10;
            key.Authentications[0].CurrentUsers = 2;
            key.Authentications[1].CurrentUsers = 3;

            // CurrentUsers 2 and 3 sum to 5, shown against NrOfUsers 10.
            key.UpdateUserCount();
            Assert.Equal("5 / 10", key.UserCount);

            key.FloatingLicense = false;
            Assert.Equal("N/A", key.UserCount);
        }

        [Fact]
        public void ActivationCountCountsOnlyActiveAuthentications()
        {
            var key = KeyWith(AuthenticationStatus.Active, AuthenticationStatus.Deactivated, AuthenticationStatus.Deauthenticated, AuthenticationStatus.Active);
            // Of Active, Deactivated, Deauthenticated and Active, only the two Active ones count,
            // against the maximum of 3.
            Assert.Equal("2 / 3", key.ActivationCount);

            key.MaxAuthentications = 0;
            // With a maximum of zero the count gives an empty string instead of a fraction.
            Assert.Equal("", key.ActivationCount);
        }
    }
}
