/*
 * Runs SetupProgram.PerformInstall as Main and SetupWindow call it, into a fresh temp folder, and
 * checks what it leaves on disk and under HKCU. The tests share registry keys, so they stay in
 * one class and do not run in parallel; each removes the keys, values and folders that it made.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace CubeshelfSetup.Tests
{
    /// <summary>
    /// Each test gets its own uniquely named temp install folder and records whether the Start Menu
    /// Cubeshelf folder already existed. Dispose then undoes what the test may have left behind:
    /// the Uninstall key, the Run entry (or the whole Run key if the test created it), the install
    /// folder, and the Start Menu folder only if it was absent beforehand. Assertions compare
    /// installed files byte for byte with the setup assembly's manifest resources and with the
    /// assembly itself, then read back registry values.
    /// </summary>
    public class SetupProgramTests : IDisposable
    {
        private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Cubeshelf";
        private const string RunKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// The "N" GUID format gives 32 hex digits without hyphens, so repeated runs never reuse a
        /// folder. The space in the name means the quoted command lines asserted below hold a path
        /// that really needs its quotes.
        /// </summary>
        private readonly string _installDir = Path.Combine(Path.GetTempPath(), "Cubeshelf Test " + Guid.NewGuid().ToString("N"));
        private readonly string _startMenuFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Cubeshelf");
        /// <summary>
        /// This is captured before the test runs, so Dispose never deletes a Start Menu folder the
        /// user already had.
        /// </summary>
        private readonly bool _startMenuFolderExisted;
        /// <summary>
        /// Only the Run-value theory sets this.
        /// </summary>
        private bool _createdRunKey;

        public SetupProgramTests()
        {
            _startMenuFolderExisted = Directory.Exists(_startMenuFolder);
        }

        public void Dispose()
        {
            // Passing false makes this a no-op when the key is absent, for example after
            // PerformInstall threw early.
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKeyPath, false);
            if (_createdRunKey)
            {
                Registry.CurrentUser.DeleteSubKeyTree(RunKeyPath, false);
            }
            else
            {
                // The Run key was pre-existing here, so only this app's value is removed and other
                // startup entries stay.
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKeyPath, true))
                {
                    if (run != null) run.DeleteValue("Cubeshelf", false);
                }
            }
            if (Directory.Exists(_installDir)) Directory.Delete(_installDir, true);
            if (!_startMenuFolderExisted && Directory.Exists(_startMenuFolder)) Directory.Delete(_startMenuFolder, true);
        }

        [Fact]
        public void SilentInstallWritesFilesAndUninstallKey()
        {
            SetupProgram.PerformInstall(_installDir, true, false, false, false);

            string uninstaller = Path.Combine(_installDir, "Uninstall.exe");
            Assert.Equal(EmbeddedBytes("Cubeshelf.exe"), File.ReadAllBytes(Path.Combine(_installDir, "Cubeshelf.exe")));
            Assert.Equal(EmbeddedBytes("Cubeshelf.ico"), File.ReadAllBytes(Path.Combine(_installDir, "Cubeshelf.ico")));
            // The uninstaller is expected to be an exact copy of the setup assembly's own file.
            Assert.Equal(File.ReadAllBytes(typeof(SetupProgram).Assembly.Location), File.ReadAllBytes(uninstaller));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UninstallKeyPath))
            {
                Assert.NotNull(key);
                Assert.Equal(_installDir, key.GetValue("InstallLocation"));
                Assert.Equal("1.0.0", key.GetValue("DisplayVersion"));
                Assert.Equal($"\"{uninstaller}\" /uninstall", key.GetValue("UninstallString"));
                Assert.Equal($"\"{uninstaller}\" /uninstall /S", key.GetValue("QuietUninstallString"));
                // Comparing with the int 1 requires the value to be stored as a DWORD.
                Assert.Equal(1, key.GetValue("NoModify"));
                Assert.Equal(1, key.GetValue("NoRepair"));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OpenOnStartupWritesRunValueOnlyWhenChosen(bool openOnStartup)
        {
            using (RegistryKey existing = Registry.CurrentUser.OpenSubKey(RunKeyPath))
            {
                _createdRunKey = existing == null;
            }
            // Ensuring the key exists lets the read below return a null value rather than a null
            // key when openOnStartup is false.
            Registry.CurrentUser.CreateSubKey(RunKeyPath).Dispose();

            SetupProgram.PerformInstall(_installDir, false, false, openOnStartup, false);

            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKeyPath))
            {
                object value = run.GetValue("Cubeshelf");
                if (openOnStartup)
                    Assert.Equal($"\"{Path.Combine(_installDir, "Cubeshelf.exe")}\" --startup", value);
                else
                    Assert.Null(value);
            }
        }

        private static byte[] EmbeddedBytes(string name)
        {
            // The resource names are looked up as given, with no namespace prefix.
            using (Stream stream = typeof(SetupProgram).Assembly.GetManifestResourceStream(name))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
