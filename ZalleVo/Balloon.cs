/*
 * Shows balloon tips on a NotifyIcon and turns the icon's balloon events into one-shot callbacks.
 * A wrapper from HookBalloonEvents subscribes at once, so it should be made before DisplayBalloon
 * shows the tip. The first click or close that the wrapper sees unhooks it, so each balloon shown
 * needs a new wrapper.
 */
using System;
using System.Windows.Forms;

namespace ZalleVo
{
    /// <summary>
    /// Balloon tips on a NotifyIcon, with one wrapper a balloon for its clicked and timed-out events.
    /// </summary>
    public class Balloon
    {
        /// <summary>
        /// Display time in milliseconds handed to ShowBalloonTip, here 10 seconds.
        /// </summary>
        private const int CN_BALLOON_TIMEOUT = 10000;

        /// <summary>
        /// Values 0 to 3 line up with ToolTipIcon's None, Info, Warning and Error, and
        /// DisplayBalloon depends on that through a plain cast: reordering or inserting members
        /// changes the icon shown, so Warning (2) must stay ToolTipIcon.Warning (2).
        /// </summary>
        public enum BalloonMessageTypes
        {
            None,
            Info,
            Warning,
            Error
        }

        public class NotifyIconBalloon
        {
            public delegate void BallonClickedEventHandler();
            public delegate void BallonTimedOutEventHandler();

            public event BallonClickedEventHandler BallonClicked;
            public event BallonTimedOutEventHandler BallonTimedOut;

            private readonly NotifyIcon FNotifyIcon;

            internal NotifyIconBalloon(NotifyIcon pNotifyIcon)
            {
                FNotifyIcon = pNotifyIcon;
                FNotifyIcon.BalloonTipClicked += OnClicked;
                // BalloonTipClosed is raised when the tip closes without a click, whether it timed
                // out or the user closed it, and subscribers get both as BallonTimedOut.
                FNotifyIcon.BalloonTipClosed += OnClosed;
            }

            // A wrapper serves one balloon: the first of its events unhooks it.
            private void Unhook()
            {
                FNotifyIcon.BalloonTipClicked -= OnClicked;
                FNotifyIcon.BalloonTipClosed -= OnClosed;
            }

            private void OnClicked(object sender, EventArgs e)
            {
                Unhook();
                if (BallonClicked != null) BallonClicked();
            }

            private void OnClosed(object sender, EventArgs e)
            {
                Unhook();
                if (BallonTimedOut != null) BallonTimedOut();
            }
        }

        public static NotifyIconBalloon HookBalloonEvents(NotifyIcon pNotifyIcon)
        {
            return new NotifyIconBalloon(pNotifyIcon);
        }

        public static void DisplayBalloon(NotifyIcon pNotifyIcon, string pTitle, string pText, BalloonMessageTypes pType)
        {
            pNotifyIcon.ShowBalloonTip(CN_BALLOON_TIMEOUT, pTitle, pText, (ToolTipIcon)pType);
        }
    }
}
