/*
 * Checks the main FMRadioDlg form without showing it: the line a click adds to the log, new
 * windows going to the default browser, which keys keep the embedded browser's shortcuts on, and
 * minimising. The browser test registers a stub default browser and removes it afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FMRadio.Main;
using Microsoft.Win32;
using Xunit;

namespace FMRadio.Tests
{
    public class WindowTests
    {
        [Fact]
        public void AddToLogLeavesOneLineAClick()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Instrumentation.log");
            // Deleting the log first leaves only the line this click adds, so the anchored pattern
            // must match exactly one line.
            File.Delete(log);
            new FMRadioDlg().AddToLog("rli_play_onclick");
            Assert.Matches(new Regex(@"^Event\.ClientInst\tT=CI\.Click\tClient=Desktop\.FMRadio\.\d+\.\d+\.\d+\.\d+\tName=rli_play_onclick\tClass=App\tTS=\d{4}-\d\d-\d\d \d\d:\d\d:\d\dZ\r?\n$"), File.ReadAllText(log));
        }

        [Fact]
        public void ANewWindowOpensInTheDefaultBrowser()
        {
            string dir = Path.Combine(Path.GetTempPath(), "FMRadioBrowser-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string browser = Path.Combine(dir, "browser");
            // The stub browser writes its argument count and first argument to a file beside
            // itself ending in .out.
            File.WriteAllText(browser, "#!/bin/sh\necho \"$#:$1\" > \"$0.out\"\n");
            Process.Start("chmod", "+x " + browser).WaitForExit();
            string userChoice = "Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice";
            try
            {
                // Under the names the form opens, trailing backslash and all: Mono's registry keeps a
                // key by the name it was opened with.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(userChoice + "\\"))
                {
                    key.SetValue("Progid", "FMRadioTestBrowser");
                }
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey("FMRadioTestBrowser\\shell\\open\\command\\"))
                {
                    key.SetValue("", "\"" + browser + "\" -- \"%1\"");
                }
                object ppDisp = null;
                bool cancel = false;
                // Cancel must come back true, so the embedded browser opens no window of its own.
                new FMRadioDlg().OnNewWindow3(ref ppDisp, ref cancel, 0, "", "http://share.example/?t=\"The Moon\"");
                Assert.True(cancel);
                Assert.True(TestEnv.WaitFor(() => File.Exists(browser + ".out")));
                // The quote marks in the URL arrive percent-encoded as %22, the space stays as it
                // is, and the stub saw exactly one argument.
                Assert.Equal("1:http://share.example/?t=%22The Moon%22\n", File.ReadAllText(browser + ".out"));
            }
            finally
            {
                // Cleanup runs even when an assert fails, and the false argument skips keys that
                // were never created.
                Registry.CurrentUser.DeleteSubKeyTree(userChoice, false);
                Registry.ClassesRoot.DeleteSubKeyTree("FMRadioTestBrowser", false);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void BrowserShortcutsAreOnlyForCopyAndPaste()
        {
            FMRadioDlg dlg = new FMRadioDlg();
            WebBrowser wbMain = dlg.Controls.OfType<WebBrowser>().Single();
            // Ctrl+V turns the shortcuts on, and Ctrl+A, checked next, turns them off.
            dlg.FMRadioDlg_PreviewKeyDown(wbMain, new PreviewKeyDownEventArgs(Keys.Control | Keys.V));
            Assert.True(wbMain.WebBrowserShortcutsEnabled);
            dlg.FMRadioDlg_PreviewKeyDown(wbMain, new PreviewKeyDownEventArgs(Keys.Control | Keys.A));
            Assert.False(wbMain.WebBrowserShortcutsEnabled);
        }

        [Fact]
        public void OnMinMinimizes()
        {
            FMRadioDlg dlg = new FMRadioDlg();
            // The form is never shown; only its WindowState is checked.
            dlg.OnMin();
            Assert.Equal(FormWindowState.Minimized, dlg.WindowState);
        }
    }
}
