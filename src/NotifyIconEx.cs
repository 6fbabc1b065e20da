using System;
using System.Drawing;
using System.Windows.Forms;

namespace TUT
{
    /// <summary>
    /// The program's icon in the system tray, with its tooltip, context menu, click and balloon.
    /// </summary>
    public class NotifyIconEx
    {
        public enum NotifyInfoFlags { Info = ToolTipIcon.Info }

        private NotifyIcon notifyIcon = new NotifyIcon();

        public Icon Icon
        {
            get { return notifyIcon.Icon; }
            set { notifyIcon.Icon = value; }
        }

        public string Text
        {
            get { return notifyIcon.Text; }
            set { notifyIcon.Text = value; }
        }

        public bool Visible
        {
            get { return notifyIcon.Visible; }
            set { notifyIcon.Visible = value; }
        }

        public ContextMenu ContextMenu
        {
            get { return notifyIcon.ContextMenu; }
            set { notifyIcon.ContextMenu = value; }
        }

        public event EventHandler Click;

        public NotifyIconEx()
        {
            notifyIcon.Click += new EventHandler(notifyIcon_Click);
        }

        private void notifyIcon_Click(object sender, EventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        public void ShowBalloon(string title, string text, NotifyInfoFlags type, int timeoutInSeconds)
        {
            notifyIcon.ShowBalloonTip(timeoutInSeconds * 1000, title, text, (ToolTipIcon)type);
        }

        public void Remove()
        {
            // Mono raises a right click's Click once its menu has closed, so after "Exit ..." too: a
            // removed icon raises no more clicks.
            Click = null;
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }
}
