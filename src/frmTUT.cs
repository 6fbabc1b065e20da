/*
 * Reports how long the system has been up, in a balloon on a tray icon and optionally by voice,
 * and keeps the user's menu choices between runs. Main opens the current user's registry settings
 * key and the Run key, sets the check marks from them, then runs the hidden, minimized form. Load
 * creates the tray icon once and reports straight away; each icon click reports again. Menu clicks
 * flip a check mark and write it back as "1" or "0", so the next start reads the same state.
 * Closing the form removes the tray icon.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using TUTSpeech;
using Microsoft.Win32;
using System.Diagnostics;

namespace TUT
{
    public class frmTUT : System.Windows.Forms.Form
    {
        /// <summary>
        /// One voice object serves every spoken report for the life of the form.
        /// </summary>
        private TUTSpeech.SpVoice speech = new TUTSpeech.SpVoiceClass();

        private System.Windows.Forms.ContextMenu contextMenu;
        private System.Windows.Forms.MenuItem menuClose;
        private System.Windows.Forms.MenuItem menuAbout;
        private System.Windows.Forms.MenuItem menuSpeak;
        private System.Windows.Forms.MenuItem menuSep1;
        private System.Windows.Forms.MenuItem menuStartup;
        private System.Windows.Forms.MenuItem menuToday;
        private System.Windows.Forms.MenuItem menuSep2;
        /// <summary>
        /// Created on Load and set to null on Closing; the Load guard means at most one icon exists
        /// while it stays non-null.
        /// </summary>
        private NotifyIconEx notifyIcon;
        private System.Windows.Forms.MenuItem menuTodaySpeak;
        /// <summary>
        /// Non-null only while the About dialog is showing; see menuAbout_Click.
        /// </summary>
        private About aboutScreen;

        private System.ComponentModel.IContainer components = null;

        public frmTUT()
        {
            InitializeComponent();
        }



        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmTUT));
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.menuSpeak = new System.Windows.Forms.MenuItem();
            this.menuSep1 = new System.Windows.Forms.MenuItem();
            this.menuToday = new System.Windows.Forms.MenuItem();
            this.menuTodaySpeak = new System.Windows.Forms.MenuItem();
            this.menuStartup = new System.Windows.Forms.MenuItem();
            this.menuAbout = new System.Windows.Forms.MenuItem();
            this.menuSep2 = new System.Windows.Forms.MenuItem();
            this.menuClose = new System.Windows.Forms.MenuItem();
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                         this.menuSpeak,
                                                                                         this.menuSep1,
                                                                                         this.menuToday,
                                                                                         this.menuTodaySpeak,
                                                                                         this.menuStartup,
                                                                                         this.menuAbout,
                                                                                         this.menuSep2,
                                                                                         this.menuClose});
            // 
            // menuSpeak
            // 
            this.menuSpeak.Checked = true;
            this.menuSpeak.DefaultItem = true;
            this.menuSpeak.Index = 0;
            this.menuSpeak.Text = "Speak";
            this.menuSpeak.Click += new System.EventHandler(this.menuSpeak_Click);
            // 
            // menuSep1
            // 
            this.menuSep1.Index = 1;
            this.menuSep1.Text = "-";
            // 
            // menuToday
            // 
            this.menuToday.Checked = true;
            this.menuToday.Index = 2;
            this.menuToday.Text = "Show today\'s date";
            this.menuToday.Click += new System.EventHandler(this.menuToday_Click);
            // 
            // menuTodaySpeak
            // 
            this.menuTodaySpeak.Checked = true;
            this.menuTodaySpeak.Index = 3;
            this.menuTodaySpeak.Text = "Say today\'s date";
            this.menuTodaySpeak.Click += new System.EventHandler(this.menuTodaySpeak_Click);
            // 
            // menuStartup
            // 
            this.menuStartup.Checked = true;
            this.menuStartup.Index = 4;
            this.menuStartup.Text = "Load on startup";
            this.menuStartup.Click += new System.EventHandler(this.menuStartup_Click);
            // 
            // menuAbout
            // 
            this.menuAbout.Index = 5;
            this.menuAbout.Text = "About Tray Uptime Teller...";
            this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
            // 
            // menuSep2
            // 
            this.menuSep2.Index = 6;
            this.menuSep2.Text = "-";
            // 
            // menuClose
            // 
            this.menuClose.Index = 7;
            this.menuClose.Text = "Exit Tray Uptime Teller";
            this.menuClose.Click += new System.EventHandler(this.menuClose_Click);
            //
            // frmTUT
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmTUT";
            this.ShowInTaskbar = false;
            this.Text = "TUT";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmTUT_Closing);
            this.Load += new System.EventHandler(this.frmTUT_Load);

        }
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            frmTUT TUT = new frmTUT();

            // Read menu option information
            RegistryKey TUTRegistry = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\trayvendor.example\TUT");

            // A missing settings key means no choice was ever saved, so the defaults in the else
            // branch apply: speak on, show date on, say date off.
            if (TUTRegistry != null)
            {
                // Speak and Today count as on unless stored exactly as "0", while TodaySpeak
                // counts as on only when stored exactly as "1". A missing or unexpected value
                // therefore falls back to the same defaults as a missing key. These override the
                // check marks set in InitializeComponent.
                if ((TUTRegistry.GetValue("Speak") != null) && (TUTRegistry.GetValue("Speak").ToString() == "0"))
                    TUT.menuSpeak.Checked = false;
                else
                    TUT.menuSpeak.Checked = true;

                if ((TUTRegistry.GetValue("Today") != null) && (TUTRegistry.GetValue("Today").ToString() == "0"))
                    TUT.menuToday.Checked = false;
                else
                    TUT.menuToday.Checked = true;

                if ((TUTRegistry.GetValue("TodaySpeak") != null) && (TUTRegistry.GetValue("TodaySpeak").ToString() == "1"))
                    TUT.menuTodaySpeak.Checked = true;
                else
                    TUT.menuTodaySpeak.Checked = false;

                TUTRegistry.Close();
            }
            else
            {
                TUT.menuSpeak.Checked = true;
                TUT.menuToday.Checked = true;
                TUT.menuTodaySpeak.Checked = false;
            }

            // Check whether we are set to load on startup
            RegistryKey TUTStartup = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");

            // The check mark shows only whether a "TUT" value exists in the Run key; its contents
            // are not compared with this executable's path.
            if (TUTStartup.GetValue("TUT") != null)
                TUT.menuStartup.Checked = true;
            else
                TUT.menuStartup.Checked = false;

            TUTStartup.Close();

            Application.Run(TUT);
        }

        private void frmTUT_Load(object sender, EventArgs e)
        {
            // Guarding on null keeps a repeated Load from adding a second tray icon.
            if (notifyIcon == null)
            {
                notifyIcon = new NotifyIconEx();
                notifyIcon.Icon = this.Icon;
                notifyIcon.Text = " Tray Uptime Teller 1.8.2 ";
                notifyIcon.Visible = true;
                notifyIcon.ContextMenu = contextMenu;
                notifyIcon.Click +=new EventHandler(notifyIcon_Click);
            }

            // Reports once at start-up without waiting for a click.
            notifyIcon_Click(sender,e);
        }

        private void notifyIcon_Click(object sender, EventArgs e)
        {
            TimeSpan uptime = getSystemUptime();
            string upTimeDays, upTimeHours, upTimeMinutes, upTimeSeconds, upTime, upTimeSpeak;

            // Singular units are used only for exactly 1, so 0 gives "0 days". The minutes text
            // ends in "and" so the seconds follow it, e.g. 1 day 2 h 1 min 5 s shows "Uptime: 1
            // day, 2 hours, 1 minute and 5 seconds".
            upTimeDays = uptime.Days.ToString() + (uptime.Days == 1 ? " day" : " days");
            upTimeHours = uptime.Hours.ToString() + (uptime.Hours == 1 ? " hour" : " hours");
            upTimeMinutes = uptime.Minutes.ToString() + (uptime.Minutes == 1 ? " minute and " : " minutes and ");
            upTimeSeconds = uptime.Seconds.ToString() + (uptime.Seconds == 1 ? " second" :  " seconds");

            // When the date is shown it forms a first line, ended by "\r", above the uptime line.
            upTime = (menuToday.Checked)?DateTime.Today.ToLongDateString() + ", " + DateTime.Now.ToShortTimeString() + "\r":"";
            upTime += String.Format("Uptime: {0}, {1}, {2}{3}", upTimeDays, upTimeHours, upTimeMinutes, upTimeSeconds);

            notifyIcon.ShowBalloon("Tray Uptime Teller 1.8.2", 
                upTime, NotifyIconEx.NotifyInfoFlags.Info, 5);

            if (menuSpeak.Checked)
            {
                upTimeSpeak = (menuTodaySpeak.Checked)?"It is " + 
                    DateTime.Today.ToLongDateString() + ", at " +
                    DateTime.Now.ToShortTimeString() + ".  ":"";

                upTimeSpeak += "I have been up, for " + 
                    (uptime.Days > 0 ? upTimeDays : "") + 
                    (uptime.Hours > 0 ? upTimeHours : "") + 
                    (uptime.Minutes > 0 ? upTimeMinutes : "") + 
                    upTimeSeconds;

                speech.Speak(upTimeSpeak, SpeechVoiceSpeakFlags.SVSFlagsAsync);
                speech.WaitUntilDone(100);
            }
        }

        private void frmTUT_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removing the icon on close keeps it from staying in the tray after exit; the null
            // lets Load's guard create a fresh icon.
            notifyIcon.Remove();
            notifyIcon = null;
        }

        private void menuSpeak_Click(object sender, System.EventArgs e)
        {
            // The check mark is flipped first and the new state is saved; CreateSubKey opens the
            // key or makes it, so saving works on a first run too.
            menuSpeak.Checked = !menuSpeak.Checked;

            RegistryKey TUTRegistry = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\trayvendor.example\TUT");

            if (menuSpeak.Checked)
                TUTRegistry.SetValue("Speak", "1");
            else
                TUTRegistry.SetValue("Speak", "0");

            TUTRegistry.Close();
        }

        private void menuToday_Click(object sender, System.EventArgs e)
        {
            menuToday.Checked = !menuToday.Checked;
            
            RegistryKey TUTRegistry = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\trayvendor.example\TUT");

            if (menuToday.Checked)
                TUTRegistry.SetValue("Today", "1");
            else
                TUTRegistry.SetValue("Today", "0");

            TUTRegistry.Close();
        }

        private void menuTodaySpeak_Click(object sender, System.EventArgs e)
        {
            menuTodaySpeak.Checked = !menuTodaySpeak.Checked;

            RegistryKey TUTRegistry = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\trayvendor.example\TUT");

            if (menuTodaySpeak.Checked)
                TUTRegistry.SetValue("TodaySpeak", "1");
            else
                TUTRegistry.SetValue("TodaySpeak", "0");

            TUTRegistry.Close();
        }


        private void menuStartup_Click(object sender, System.EventArgs e)
        {
            menuStartup.Checked = !menuStartup.Checked;

            // The Run key stores the executable's full path, which Windows starts at user logon.
            RegistryKey TUTStartup = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
            
            // The "TUT" value may have been removed outside the program: then there is nothing to delete.
            if (!menuStartup.Checked)
                TUTStartup.DeleteValue("TUT", false);
            else
                TUTStartup.SetValue("TUT", Application.ExecutablePath);

            TUTStartup.Close();
        }

        private void menuAbout_Click(object sender, System.EventArgs e)
        {
            // ShowDialog blocks until the dialog closes, and the screen is disposed and cleared
            // right after, so this check skips a second request while the dialog is still open.
            if (aboutScreen == null)
            {
                aboutScreen = new About();
                aboutScreen.ShowDialog(this);
                aboutScreen.Dispose();
                aboutScreen = null;
            }
        }

        private void menuClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private static TimeSpan getSystemUptime()
        {
            PerformanceCounter uptime = 
                new PerformanceCounter("System", "System Up Time");
            // The first reading is discarded; only the second one, in seconds, becomes the
            // returned uptime.
            uptime.NextValue();
            float seconds = uptime.NextValue();
            uptime.Dispose();
            return TimeSpan.FromSeconds(seconds);
        }
    }
}
