using System;
using System.ComponentModel;
using System.IO;
using Xunit;

namespace LeagueOfSinged
{
    public class UpdaterTests
    {
        [Fact]
        public void SameVersionGoesOnAndAnotherStartsTheUpdater()
        {
            string versionFile = Path.GetTempFileName();
            Updater.Updater.versionUrl = new Uri(versionFile).AbsoluteUri;

            File.WriteAllText(versionFile, "{\"version\":\"" + typeof(Updater.Updater).Assembly.GetName().Version + "\"}");
            Updater.Updater.Check();

            // No "LOS Updater.exe" in the tests' folder: Process.Start throws before Environment.Exit.
            File.WriteAllText(versionFile, "{\"version\":\"9.9.9.9\"}");
            Assert.Throws<Win32Exception>(() => Updater.Updater.Check());

            // The update server can't be reached: the login window goes on.
            File.Delete(versionFile);
            Updater.Updater.Check();
        }
    }
}
