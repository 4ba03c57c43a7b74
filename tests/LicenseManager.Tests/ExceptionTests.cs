/*
 * Checks that each of the three licensing exceptions, made with no arguments, carries fixed
 * message text: two checked by their opening words, one exactly.
 */
using Infralution.Licensing.WPF;
using Xunit;

namespace LicenseManager.Tests
{
    public class ExceptionTests
    {
        [Fact]
        public void EachExceptionCarriesItsControlListText()
        {
            Assert.StartsWith("The maximum number of authentations", new AuthenticationsExceededException().Message);
            Assert.Equal(ControlList.DeauthenticationsExceededMsg, new DeauthenticationsExceededException().Message);
            Assert.StartsWith("Your license has expired!", new LicenseExpiredException().Message);
        }
    }
}
