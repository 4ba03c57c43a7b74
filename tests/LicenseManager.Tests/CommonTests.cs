/*
 * Checks Common.CheckFolderPermissions on a fresh temporary folder and on a path under an ordinary
 * file, and checks that the categorised daily loggers write each category to its own file and drop
 * entries below the threshold.
 */
using System;
using System.IO;
using Lantalix.Util.Logging;
using Lantalix.Util.Logging.BitFactoryFacade;
using Xunit;

namespace LicenseManager.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Each call gives a folder under a new random name, so tests share no files; the folder
        /// itself is not created here.
        /// </summary>
        private static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "ChiLicenseMgr");
        }

        [Fact]
        public void CheckFolderPermissionsCreatesAWritableFolder()
        {
            string folder = NewFolder();
            Assert.True(Common.CheckFolderPermissions(folder));
            Assert.True(Directory.Exists(folder));
        }

        [Fact]
        public void CheckFolderPermissionsRefusesAFolderThatCannotBeMade()
        {
            string file = Path.GetTempFileName();
            // A folder can't be made under a file, so CreateDirectory throws and the method
            // answers false.
            Assert.False(Common.CheckFolderPermissions(Path.Combine(file, "ChiLicenseMgr")));
        }

        /// <summary>
        /// The logging that MainWindow.ConnectToLogger sets up: one daily file a category
        /// </summary>
        [Fact]
        public void CategorisedLoggersWriteEachCategoryToItsFile()
        {
            string folder = NewFolder();
            Common.CheckFolderPermissions(folder);
            BitFactoryLogger.CreateCategorisedLoggers(folder, Enum.GetNames(typeof(Category)), out var loggers);
            var logger = new CompositeLogger(loggers);

            // Sent before the threshold is lowered, so it must be dropped.
            logger.Log(Category.COMM, "below the threshold", Severity.debug);
            logger.SetSeverityThreshold(Severity.debug);
            logger.Log(Category.COMM, "server refused", Severity.debug);

            string text = File.ReadAllText($@"{folder}\COMM_Log_{Environment.UserName}_{DateTime.Now:dd.MM.yyyy}.txt");
            Assert.Contains("server refused", text);
            Assert.DoesNotContain("below the threshold", text);
            // No CONFIG entry was logged, and the test expects no file for that category.
            Assert.False(File.Exists($@"{folder}\CONFIG_Log_{Environment.UserName}_{DateTime.Now:dd.MM.yyyy}.txt"));
        }
    }
}
