/*
 * Installs or removes the app for the current user only, keeping every entry under HKCU and
 * per-user folders. Main reads the command-line flags and then takes one of three paths: it runs
 * RunUninstall, calls PerformInstall at once with fixed choices, or opens SetupWindow.
 * PerformInstall stops running copies and writes the embedded program and icon. It then copies
 * this executable in as Uninstall.exe, adds the chosen shortcuts and sign-in entry, and records
 * the uninstall key. RunUninstall later reads InstallLocation back from that key, so both halves
 * must agree on the key path and the shortcut file names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Win32;

namespace CubeshelfSetup
{
    public static class SetupProgram
    {
        public const string AppName = "Cubeshelf";
        /// <summary>
        /// Written to the uninstall entry as DisplayVersion.
        /// </summary>
        public const string AppVersion = "1.0.0";
        private const string Publisher = "Dralaria";

        /// <summary>
        /// Apps &amp; features reads this per-user key, and RunUninstall depends on it to find the
        /// install folder, so both methods must use this same path.
        /// </summary>
        private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + AppName;
        /// <summary>
        /// A value named AppName under this key makes Windows start the program at sign-in.
        /// </summary>
        private const string RunKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Path form: the item is passed as a Unicode string, matching SHCNF_PATHW.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, string dwItem1, IntPtr dwItem2);

        /// <summary>
        /// ID-list form, used with null items for the global association-change notice.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        private const int SHCNE_UPDATEITEM = 0x00002000;
        private const uint SHCNF_PATHW = 0x0005u;
        private const uint SHCNF_IDLIST = 0x0000u;

        [STAThread]
        public static void Main(string[] args)
        {
            // Flags are matched case-insensitively and in any order, and unknown arguments are
            // ignored.
            bool silent = false;
            bool uninstall = false;

            if (args != null)
            {
                foreach (var arg in args)
                {
                    if (string.Equals(arg, "/S", StringComparison.OrdinalIgnoreCase) || string.Equals(arg, "--silent", StringComparison.OrdinalIgnoreCase))
                    {
                        silent = true;
                    }
                    if (string.Equals(arg, "/uninstall", StringComparison.OrdinalIgnoreCase) || string.Equals(arg, "--uninstall", StringComparison.OrdinalIgnoreCase))
                    {
                        uninstall = true;
                    }
                }
            }

            // Uninstall takes priority, so "/uninstall /S" from QuietUninstallString gives a
            // silent removal rather than a silent install.
            if (uninstall)
            {
                RunUninstall(silent);
                return;
            }

            if (silent)
            {
                string silentInstallDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", AppName);
                // A silent install gets only the Start Menu entries, with no desktop shortcut, no
                // sign-in entry and no launch.
                PerformInstall(silentInstallDir, true, false, false, false);
                return;
            }

            // Interactive window
            var app = new Application();
            SetupWindow.ApplySetupTheme(app);
            app.Run(new SetupWindow());
        }

        public static void PerformInstall(string installDir, bool startMenuShortcut, bool desktopShortcut, bool openOnStartup, bool launchAfter)
        {
            // Ensure Cubeshelf is not currently running so we can safely overwrite locked files
            Process[] activeInstances = Process.GetProcessesByName(AppName);
            // Any process with this name is ended, and failures such as a process that already
            // exited are ignored, so a copy that survives can make the later file writes fail.
            foreach (var p in activeInstances)
            {
                try
                {
                    p.Kill();
                    // Waits at most two seconds per process so its file locks are released before
                    // the executable is overwritten.
                    p.WaitForExit(2000);
                    p.Dispose();
                }
                catch { }
            }

            if (!Directory.Exists(installDir))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(installDir);
            }

            // 1. Extract embedded resources (Cubeshelf.exe and Cubeshelf.ico)
            string destExe = Path.Combine(installDir, "Cubeshelf.exe");
            string destIcon = Path.Combine(installDir, "Cubeshelf.ico");
            string destUninstaller = Path.Combine(installDir, "Uninstall.exe");

            // A missing resource throws here, which stops the install before any shortcut or
            // registry entry is written.
            ExtractResource("Cubeshelf.exe", destExe);
            ExtractResource("Cubeshelf.ico", destIcon);

            // 2. Copy this setup executable to the installation directory as the uninstaller
            string thisExe = Assembly.GetExecutingAssembly().Location;
            // When setup runs from the installed Uninstall.exe itself, the copy would target its
            // own file, so it is skipped.
            if (!string.Equals(thisExe, destUninstaller, StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(thisExe, destUninstaller, true);
            }

            // 3. Create Start Menu Shortcut
            if (startMenuShortcut)
            {
                // This is the per-user Start Menu Programs folder, and RunUninstall deletes the
                // whole subfolder.
                string startMenuFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), AppName);
                if (!Directory.Exists(startMenuFolder))
                    Directory.CreateDirectory(startMenuFolder);

                string shortcutPath = Path.Combine(startMenuFolder, "Cubeshelf.lnk");
                CreateShortcut(shortcutPath, destExe, destIcon, "Smart spatial quickbar & bookmarks");

                string uninstShortcut = Path.Combine(startMenuFolder, "Uninstall Cubeshelf.lnk");
                // The /uninstall argument sends the copied setup into RunUninstall when this
                // shortcut is opened.
                CreateShortcut(uninstShortcut, destUninstaller, destIcon, "Uninstall Cubeshelf", "/uninstall");
            }

            // 4. Create Desktop Shortcut
            if (desktopShortcut)
            {
                string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string shortcutPath = Path.Combine(desktopFolder, "Cubeshelf.lnk");
                // Uses the same file name that RunUninstall looks for on the desktop.
                CreateShortcut(shortcutPath, destExe, destIcon, "Smart spatial quickbar & bookmarks");
            }

            // 5. Configure Startup key in Registry
            if (openOnStartup)
            {
                // If the Run key does not exist, OpenSubKey returns null and the sign-in entry is
                // skipped without error.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true))
                {
                    if (key != null)
                    {
                        // The path is quoted so spaces in installDir survive, and --startup is
                        // passed to the program.
                        key.SetValue(AppName, $"\"{destExe}\" --startup");
                    }
                }
            }

            // 6. Register in Apps & features (Add/Remove Programs)
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UninstallKeyPath))
            {
                // CreateSubKey opens the key if it is already there, so a reinstall overwrites
                // each value in place.
                if (key != null)
                {
                    key.SetValue("DisplayName", AppName);
                    key.SetValue("DisplayVersion", AppVersion);
                    key.SetValue("Publisher", Publisher);
                    key.SetValue("DisplayIcon", destIcon);
                    key.SetValue("InstallLocation", installDir);
                    key.SetValue("UninstallString", $"\"{destUninstaller}\" /uninstall");
                    key.SetValue("QuietUninstallString", $"\"{destUninstaller}\" /uninstall /S");
                    // Set to 1, these hide the Modify and Repair actions, because the uninstaller
                    // only handles removal.
                    key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                    key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                    key.SetValue("URLInfoAbout", "https://dralaria.com/");
                }
            }

            // Runs after the files and registry values exist, because RefreshShellIcons notifies
            // only paths that exist.
            RefreshShellIcons(destExe, destUninstaller, destIcon);

            // 7. Launch after installation
            if (launchAfter && File.Exists(destExe))
            {
                // The process handle is only disposed, so setup does not wait for the launched
                // program.
                Process launched = Process.Start(new ProcessStartInfo
                {
                    FileName = destExe,
                    UseShellExecute = true
                });
                if (launched != null)
                {
                    launched.Dispose();
                }
            }
        }

        /// <summary>
        /// Tells Explorer to reread each existing file and then all associations, so new icons show
        /// without signing out. Errors are swallowed so a stale icon never fails the install.
        /// </summary>
        private static void RefreshShellIcons(params string[] updatedPaths)
        {
            try
            {
                if (updatedPaths != null)
                {
                    foreach (var path in updatedPaths)
                    {
                        if (!string.IsNullOrEmpty(path) && File.Exists(path))
                        {
                            SHChangeNotify(SHCNE_UPDATEITEM, SHCNF_PATHW, path, IntPtr.Zero);
                        }
                    }
                }
                SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
            }
            catch { }
        }

        /// <summary>
        /// Each removal step has its own catch so one failure does not stop the rest. Order
        /// matters: InstallLocation must be read before the uninstall key is deleted.
        /// </summary>
        private static void RunUninstall(bool silent)
        {
            if (!silent)
            {
                var result = MessageBox.Show("Are you sure you want to uninstall Cubeshelf?", "Uninstall Cubeshelf", MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Declining returns before anything is touched.
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // Kill running process
            Process[] activeInstances = Process.GetProcessesByName(AppName);
            // Stops running copies so their files in the install folder can be deleted.
            foreach (var p in activeInstances)
            {
                try
                {
                    p.Kill();
                    p.WaitForExit(2000);
                    p.Dispose();
                }
                catch { }
            }

            // Determine install folder to clean
            string installDir = null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UninstallKeyPath))
            {
                if (key != null)
                {
                    // This stays null when the key or value is missing, and the folder deletion
                    // below is then skipped.
                    installDir = key.GetValue("InstallLocation") as string;
                }
            }

            // Delete Registry Entries
            try
            {
                // Passing false makes a missing key a no-op instead of an exception.
                Registry.CurrentUser.DeleteSubKeyTree(UninstallKeyPath, false);
            }
            catch { }

            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKeyPath, true))
                {
                    if (key != null)
                    {
                        // Passing false means no error when the sign-in value was never set.
                        key.DeleteValue(AppName, false);
                    }
                }
            }
            catch { }

            // Delete Start Menu Shortcuts
            try
            {
                string startMenuFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), AppName);
                if (Directory.Exists(startMenuFolder))
                {
                    Directory.Delete(startMenuFolder, true);
                }
            }
            catch { }

            // Delete Desktop Shortcut
            try
            {
                string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string shortcutPath = Path.Combine(desktopFolder, "Cubeshelf.lnk");
                if (File.Exists(shortcutPath))
                {
                    File.Delete(shortcutPath);
                }
            }
            catch { }

            // The message is shown before the folder removal is started, so its one-second wait
            // begins only once the user has closed it and this process is about to exit.
            if (!silent)
            {
                MessageBox.Show("Cubeshelf has been uninstalled.", "Uninstall Cubeshelf", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Clean installation directory
            if (!string.IsNullOrEmpty(installDir) && Directory.Exists(installDir) && installDir.IndexOfAny(new[] { '"', '%' }) < 0)
            {
                // Pinging with -n 2 waits about one second, which gives this process time to exit
                // before rmdir /S /Q removes the folder and everything in it.
                try
                {
                    // We can't delete the uninstaller because it is currently running,
                    // so the folder is removed by a delayed command once we exit.
                    Process cleanup = Process.Start(new ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        Arguments = $"/C ping 127.0.0.1 -n 2 > nul & rmdir /S /Q \"{installDir}\"",
                        // The shell starts outside the install folder, which the uninstall
                        // shortcut makes the current one, so rmdir can remove it.
                        WorkingDirectory = Path.GetTempPath(),
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true
                    });
                    if (cleanup != null)
                    {
                        cleanup.Dispose();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// The resource name must match the manifest name exactly, for example "Cubeshelf.exe" with
        /// no namespace prefix.
        /// </summary>
        private static void ExtractResource(string resourceName, string outputPath)
        {
            var assembly = Assembly.GetExecutingAssembly();
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("Missing embedded resource: " + resourceName);
                }
                // File.Create truncates an existing file, so a reinstall replaces the old copy.
                using (FileStream fileStream = File.Create(outputPath))
                {
                    stream.CopyTo(fileStream);
                }
            }
        }

        /// <summary>
        /// All failures are swallowed and nothing is returned, so a missing .lnk file is the only
        /// sign that a step failed.
        /// </summary>
        private static void CreateShortcut(string shortcutPath, string targetPath, string iconPath, string description, string args = "")
        {
            // We use dynamic invocation of WScript.Shell to prevent breaking complex type libraries
            object ws = null;
            object shortcut = null;
            try
            {
                Type wshType = Type.GetTypeFromProgID("WScript.Shell");
                // If Windows Script Host is not registered, no shortcut is made and no error is
                // raised.
                if (wshType == null) return;

                ws = Activator.CreateInstance(wshType);
                // CreateShortcut only builds the shortcut in memory; the .lnk file is written when
                // Save is called.
                shortcut = ws.GetType().InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, ws, new object[] { shortcutPath });

                // Params
                shortcut.GetType().InvokeMember("TargetPath", BindingFlags.SetProperty, null, shortcut, new object[] { targetPath });
                // The working directory is the target's folder, which is the install folder.
                shortcut.GetType().InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, shortcut, new object[] { Path.GetDirectoryName(targetPath) });
                shortcut.GetType().InvokeMember("IconLocation", BindingFlags.SetProperty, null, shortcut, new object[] { iconPath });
                shortcut.GetType().InvokeMember("Description", BindingFlags.SetProperty, null, shortcut, new object[] { description });
                
                // An empty args value leaves Arguments unset.
                if (!string.IsNullOrEmpty(args))
                {
                    shortcut.GetType().InvokeMember("Arguments", BindingFlags.SetProperty, null, shortcut, new object[] { args });
                }
                
                shortcut.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, shortcut, null);
            }
            catch { }
            finally
            {
                // Both COM objects are released in finally so their references are freed even when
                // a step throws.
                if (shortcut != null && Marshal.IsComObject(shortcut))
                {
                    try { Marshal.ReleaseComObject(shortcut); } catch { }
                }
                if (ws != null && Marshal.IsComObject(ws))
                {
                    try { Marshal.ReleaseComObject(ws); } catch { }
                }
            }
        }
    }
}
