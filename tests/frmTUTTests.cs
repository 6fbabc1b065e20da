/*
 * Drives frmTUT through reflection: the tests read its private menu items and tray icon, run its
 * private Main, and check the results in the per-user registry, in open balloon windows and in a
 * log kept by a fake espeak-ng. The constructor resets that state, and xUnit builds a new instance
 * for each test. RunMain hooks Application.Idle once, so the test body runs after startup and then
 * closes the form. An exception from the body is held until Main returns, and only then rethrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// Windows Forms under Mono is not safe across threads: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TUT.Tests
{
    public class frmTUTTests
    {
        /// <summary>
        /// Options are expected here as strings "1" or "0", under the names Speak, Today and
        /// TodaySpeak.
        /// </summary>
        const string OptionsKey = @"SOFTWARE\trayvendor.example\TUT";
        /// <summary>
        /// "Load on startup" follows whether this key holds a TUT value; when the option is
        /// checked, the value is the executable path.
        /// </summary>
        const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Static is included so that GetMethod also finds the private static Main.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// The fake espeak-ng appends the arguments of each call here, one line per call.
        /// </summary>
        static readonly string speechLog = Path.Combine(Path.GetTempPath(), "tut-tests", "said");

        public frmTUTTests()
        {
            // The tests run with a fresh HOME, which holds Mono's registry for the current user (see
            // README); each starts with no options stored and an empty Run key, and with an espeak-ng
            // first on PATH that records what it is told.
            Assert.StartsWith(Path.GetTempPath(), Environment.GetEnvironmentVariable("HOME"));
            // Passing false means a missing key throws nothing, so this works on the first run.
            Registry.CurrentUser.DeleteSubKeyTree(OptionsKey, false);
            // CreateSubKey opens or creates the Run key; DeleteValue with false ignores an absent
            // value.
            Registry.CurrentUser.CreateSubKey(RunKey).DeleteValue("TUT", false);
            string bin = Path.GetDirectoryName(speechLog);
            Directory.CreateDirectory(bin);
            // The script writes "$*", so a whole utterance lands on one line.
            File.WriteAllText(Path.Combine(bin, "espeak-ng"), "#!/bin/sh\necho \"$*\" >> \"" + speechLog + "\"\n");
            // Without the execute bit, a process that starts espeak-ng from PATH would fail.
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "espeak-ng")).WaitForExit();
            // PATH persists across tests in this process, so the folder is prepended only once.
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(bin))
                Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        static object Hid(object owner, string name)
        {
            // An unknown name makes GetField return null, and the call then throws
            // NullReferenceException.
            return owner.GetType().GetField(name, Hidden).GetValue(owner);
        }

        static MenuItem Menu(frmTUT form, string name)
        {
            return (MenuItem)Hid(form, name);
        }

        // A click on the tray icon, raised where the NotifyIcon raises it.
        static void ClickIcon(NotifyIconEx icon)
        {
            object notifyIcon = Hid(icon, "notifyIcon");
            // OnClick raises the NotifyIcon's Click, which reaches NotifyIconEx's handler and then
            // its own subscribers, as a real click does.
            notifyIcon.GetType().GetMethod("OnClick", Hidden).Invoke(notifyIcon, new object[] { EventArgs.Empty });
        }

        static void ClickIcon(frmTUT form)
        {
            ClickIcon((NotifyIconEx)Hid(form, "notifyIcon"));
        }

        // Runs Main as the program does; once it is idle, whileUp works on the form, which then closes.
        static void RunMain(Action<frmTUT> whileUp)
        {
            Exception failure = null;
            EventHandler idle = null;
            idle = delegate
            {
                // Unsubscribing first makes the body run on the first idle only.
                Application.Idle -= idle;
                // Single also checks that exactly one frmTUT is open.
                frmTUT form = Application.OpenForms.OfType<frmTUT>().Single();
                try { whileUp(form); }
                catch (Exception e) { failure = e; }
                // A body that already disposed the form, as Exit does, is not closed again.
                if (!form.IsDisposed) form.Close();
            };
            Application.Idle += idle;
            // A null target and no arguments suit a static, parameterless Main; the call returns
            // only after the message loop ends.
            typeof(frmTUT).GetMethod("Main", Hidden).Invoke(null, null);
            // ToList copies the list first, because closing a form changes OpenForms; this also
            // keeps Balloon() in later tests from finding an old balloon.
            foreach (Form balloon in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "BalloonWindow").ToList())
                balloon.Close();
            if (failure != null) throw failure;
        }

        // What a click on the tray icon has espeak-ng say.
        static string[] Said(frmTUT form)
        {
            // Deleting the log first leaves only this click's output, and a missing file means
            // nothing was said.
            File.Delete(speechLog);
            ClickIcon(form);
            // The wait gives the separate espeak-ng process time to write its line.
            Thread.Sleep(500);
            return File.Exists(speechLog) ? File.ReadAllLines(speechLog) : new string[0];
        }

        static string Balloon()
        {
            // Last takes the newest balloon window.
            return Application.OpenForms.Cast<Form>().Last(f => f.GetType().Name == "BalloonWindow").Text;
        }

        static double ProcUptime()
        {
            // The first field is the seconds since boot, written with a '.' decimal point, hence
            // InvariantCulture.
            return double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
        }

        static bool[] StartChecks()
        {
            bool[] checks = null;
            // The order of the menu names fixes the order of the flags that
            // StartReadsStoredOptions compares.
            RunMain(form => checks = new[] { "menuSpeak", "menuToday", "menuTodaySpeak", "menuStartup" }.Select(m => Menu(form, m).Checked).ToArray());
            return checks;
        }

        [Fact]
        public void StartReadsStoredOptions()
        {
            // With nothing stored, the defaults are Speak and Today on, and TodaySpeak and startup
            // off.
            Assert.Equal(new[] { true, true, false, false }, StartChecks());
            RegistryKey options = Registry.CurrentUser.CreateSubKey(OptionsKey);
            options.SetValue("Speak", "0");
            options.SetValue("TodaySpeak", "1");
            Registry.CurrentUser.CreateSubKey(RunKey).SetValue("TUT", "TUT.exe");
            // Today was never stored and keeps its default (true); the Run value's content is not
            // checked, only that it exists.
            Assert.Equal(new[] { false, true, true, true }, StartChecks());
        }

        [Fact]
        public void OptionClicksFlipAndStore()
        {
            // The form is never shown, so the menu clicks work on it without a message loop.
            frmTUT form = new frmTUT();
            foreach (string option in new[] { "Speak", "Today", "TodaySpeak" })
            {
                MenuItem menu = Menu(form, "menu" + option);
                // The first click flips the option and the second restores it; Speak starts
                // checked, so the test expects false and "0", then true and "1".
                foreach (bool check in new[] { !menu.Checked, menu.Checked })
                {
                    menu.PerformClick();
                    Assert.Equal(check, menu.Checked);
                    Assert.Equal(check ? "1" : "0", Registry.CurrentUser.OpenSubKey(OptionsKey).GetValue(option));
                }
            }
        }

        [Fact]
        public void LoadOnStartupStoresAndDeletesRunValue()
        {
            RunMain(form =>
            {
                Menu(form, "menuStartup").PerformClick();
                Assert.Equal(Application.ExecutablePath, Registry.CurrentUser.OpenSubKey(RunKey).GetValue("TUT"));
                Menu(form, "menuStartup").PerformClick();
                Assert.Null(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("TUT"));
                // Checked again, then the value is removed outside the program before it is unchecked.
                Menu(form, "menuStartup").PerformClick();
                // The value is removed outside the program, so unchecking must cope with a Run
                // value that is already gone and still clear the check.
                Registry.CurrentUser.CreateSubKey(RunKey).DeleteValue("TUT");
                Menu(form, "menuStartup").PerformClick();
                Assert.False(Menu(form, "menuStartup").Checked);
            });
        }

        [Fact]
        public void BalloonShowsUptimeAndDateWhenChecked()
        {
            // Short time has minute resolution, so this matches unless the minute turns during the
            // test.
            string today = DateTime.Today.ToLongDateString() + ", " + DateTime.Now.ToShortTimeString();
            // The uptime shown lies between floor(before) and after, the uptime read once the form
            // is idle.
            double before = ProcUptime();
            RunMain(form =>
            {
                double after = ProcUptime();
                string[] lines = Balloon().Split('\r');
                Assert.Equal(today, lines[0]);
                // Odd-numbered groups are counts and even-numbered groups hold the plural "s".
                Match uptime = Regex.Match(lines[1], @"^Uptime: (\d+) day(s?), (\d+) hour(s?), (\d+) minute(s?) and (\d+) second(s?)$");
                Assert.True(uptime.Success, lines[1]);
                int[] units = { 86400, 3600, 60, 1 };
                int seconds = 0;
                for (int i = 0; i < 4; i++)
                {
                    // For example, "2 days, 3 hours, 4 minutes and 5 seconds" sums to 172800 +
                    // 10800 + 240 + 5 = 183845 seconds, and only a count of 1 drops the "s".
                    int n = int.Parse(uptime.Groups[2 * i + 1].Value);
                    Assert.Equal(n != 1, uptime.Groups[2 * i + 2].Value == "s");
                    seconds += n * units[i];
                }
                Assert.InRange(seconds, Math.Floor(before), after);

                // With Today unchecked, a click gives a balloon that holds the uptime line alone.
                Menu(form, "menuToday").PerformClick();
                ClickIcon(form);
                Assert.StartsWith("Uptime: ", Balloon());
            });
        }

        [Fact]
        public void ClickSaysUptime()
        {
            RunMain(form =>
            {
                // Units with a count of zero are left out, the seconds are always said, and one
                // click makes exactly one espeak-ng call.
                Assert.Matches(@"^I have been up, for ([1-9]\d* days?)?([1-9]\d* hours?)?([1-9]\d* minutes? and )?\d+ seconds?$", Said(form).Single());
                Menu(form, "menuTodaySpeak").PerformClick();
                // Checking TodaySpeak puts a sentence with the date and time before the uptime.
                string today = "It is " + DateTime.Today.ToLongDateString() + ", at " + DateTime.Now.ToShortTimeString() + ".  I have been up, for ";
                Assert.StartsWith(today, Said(form).Single());
                Menu(form, "menuSpeak").PerformClick();
                // With Speak unchecked, a click calls espeak-ng no more.
                Assert.Empty(Said(form));
            });
        }

        [Fact]
        public void AboutOpensModalBoxThatOkCloses()
        {
            var shown = new System.Collections.Generic.List<About>();
            // The Windows Forms timer ticks on the UI thread, so it still runs inside ShowDialog's
            // modal loop, which blocks the test body.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (About about in Application.OpenForms.OfType<About>().ToList())
                {
                    Assert.True(about.Modal);
                    Assert.Contains(about.Controls.Cast<Control>(), c => c.Text == "Tray Uptime Teller 1.8.2");
                    shown.Add(about);
                    ((Button)about.AcceptButton).PerformClick();
                }
            };
            timer.Start();
            RunMain(form =>
            {
                Menu(form, "menuAbout").PerformClick();
                Menu(form, "menuAbout").PerformClick();
            });
            // The timer is disposed so that it cannot tick during later tests.
            timer.Dispose();
            Assert.Equal(2, shown.Count);
            // Each About click must build a new dialog.
            Assert.NotSame(shown[0], shown[1]);
        }

        [Fact]
        public void ExitClosesAndRemovesTrayIcon()
        {
            NotifyIconEx icon = null;
            RunMain(form =>
            {
                icon = (NotifyIconEx)Hid(form, "notifyIcon");
                Assert.True(icon.Visible);
                Menu(form, "menuClose").PerformClick();
                // Exit disposes the form during the click, so RunMain skips Close.
                Assert.True(form.IsDisposed);
            });
            // The icon must be hidden by the time Main has returned.
            Assert.False(icon.Visible);
            // Under Mono the right click that opened the menu raises its Click after "Exit ...".
            ClickIcon(icon);
        }
    }
}
