/*
 * Runs the control-center process: a named mutex lets only one instance go on, and a second launch
 * posts a registered window message to all top-level windows and exits. The first instance
 * initializes the program core, shows a splash form, wires alarm events, runs a trial form when
 * the license is invalid, and then runs the main form. Each form gets its own Application.Run
 * loop, one after another, so their order is fixed here. After the main form closes, alarms and
 * settings are saved and the process is killed. The static mainui field is how the alarm handlers
 * reach the form's list, label and tray icon.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using DrameLia.Multimedia.SoftAlarm.V1.ControlCenter.UI;

namespace DrameLia.Multimedia.SoftAlarm.V1.ControlCenter
{
    // Main application program; responsible for instance control and window messaging

    public static class Subprogram
    {
        [DllImport("user32", EntryPoint = "PostMessage")]
        internal static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so a
        /// running instance can recognise the message a second launch posts.
        /// </summary>
        [DllImport("user32", EntryPoint = "RegisterWindowMessage")]
        internal static extern int RegisterWindowMessage(string message);

        // object instance message identifier
        internal static readonly int WM_MY_MSG = RegisterWindowMessage("WM_MY_MSG");

        /// <summary>
        /// 65535 is the Win32 HWND_BROADCAST handle; posting to it sends the message to every
        /// top-level window.
        /// </summary>
        internal const int HWND_BROADCAST = 65535;

        // mutex for single instance control
        internal static Mutex _single = new Mutex(true, "Local\\{4EABFF23-A35E-F0AB-3189-C81203BCAFF1}");
        /// <summary>
        /// Assigned just before the main form runs and read by the alarm handlers below.
        /// </summary>
        private static frmMain mainui;

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread()]
        public static void Main(string[] Arguments)
        {
            // ask for the single instance mutex
            if (!_single.WaitOne(TimeSpan.Zero, true))
            {
                // The mutex is created as initially owned, so in the first instance WaitOne
                // succeeds at once; when another process holds it, the zero timeout makes WaitOne
                // return false immediately, and this broadcast is posted instead of starting a
                // second UI.
                PostMessage((IntPtr)HWND_BROADCAST, WM_MY_MSG, new IntPtr(52685), new IntPtr(61423));
                // instance found, then get out fast...
                return;
            }

            // initial application settings and audio core
            Program.Initialize(ProgramTypes.Control);

            // start the UI loops
            Application.EnableVisualStyles();
            // Must be called before any window is created in the process, which is why it comes
            // before the splash form.
            Application.SetCompatibleTextRenderingDefault(false);

            // start the Splash Screen application
            Application.Run(new frmSplash());

            // link the alarm system
            Program.Alarms.TriggerAlarm += Alarms_TriggerAlarm;
            // These keep the lvSched list and lbAlarmCount label of mainui in step with additions
            // to and removals from Program.Alarms.
            Program.Alarms.AlarmAdded += Alarms_AlarmAdded;
            Program.Alarms.AlarmRemoved += Alarms_AlarmRemoved;

            // new application license system
            if (!Program.License.Valid)
            {
                // Blocks until the trial form closes; the license is read again afterwards because
                // that form may have changed it.
                Application.Run(new frmTrial(true));

                // just double check if the id is proper before blocking the application
                if (!Program.License.Valid)
                {
                    // Days truncates toward zero, so an expiry 30 hours away gives 1 and one 10
                    // hours away gives 0, which counts as expired below.
                    int remaining = (Program.License.TrialExpiration - DateTime.Now).Days;
                    if (Program.Running)
                    {
                        if (remaining <= 0)
                        {
                            MessageBox.Show("Your trial period has expired", "Trial Edition", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            // Kill ends the process at once, so the alarm and settings saves after
                            // the main form never run on this path.
                            Process.GetCurrentProcess().Kill();
                        }
                        else
                            MessageBox.Show(string.Format("You have {0:D0} day(s) remaining in your trial period", remaining), "Trial Edition", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }

            // main ui of the application
            if (Program.Running)
            {
                mainui = new frmMain();
                // Blocks until the main form closes; only then do the save steps below run.
                Application.Run(mainui);
            }

            // save all alarms
            Program.UnloadAlarms();

            // and save settings
            Program.Settings.Save();

            // just in case things do not close prematurely, force the closure
            // background objects around the application must close down because the GDI subsystem is hooked into the application
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Handles a firing alarm by its style: Taskbar does nothing here, and Messagebox shows the
        /// alarm's own text. Popup, or any other style, either switches the visible main form to
        /// the alarm or shows a tray balloon when the form is hidden.
        /// </summary>
        private static void Alarms_TriggerAlarm(object sender, ScheduledAlarmEventArgs e)
        {
            ScheduledAlarm alarm = Program.Alarms.GetByKey(e.Key);
            if (alarm != null)
            {
                switch (alarm.Details.Style)
                {
                    case AlarmStyles.Taskbar:
                        break;

                    case AlarmStyles.Popup:
                    // Any style not listed falls into the Popup handling.
                    default:
                        if (mainui.Visible)
                        {
                            // Switching happens only when AutoSwitch is on and the control view is
                            // not already checked; if the details group is open, the user is told
                            // to save or cancel first.
                            if (Program.Settings.AutoSwitch && !mainui.mnuViewControl.Checked)
                            {
                                if (!mainui.gbDetails.Visible)
                                {
                                    mainui.showControl = true;
                                    // Spins in 10 ms steps until showControl turns false, and only
                                    // then selects the alarm.
                                    while (mainui.showControl)
                                        Thread.Sleep(10);

                                    mainui.ControlSelected = alarm;
                                }
                                else
                                    MessageBox.Show("An alarm has begun. Please save or cancel your settings and change to the control view (F6)", "Alarm Started", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                        else if (!mainui.Visible)
                        {
                            mainui.balloonControl = true; // set to control
                            mainui.notify.BalloonTipIcon = ToolTipIcon.Info;
                            mainui.notify.BalloonTipTitle = "Alarm Started";
                            mainui.notify.BalloonTipText = "One of your alarms has begun playback. Click here control alarms." + Environment.NewLine + Environment.NewLine + "Alarm Details" + Environment.NewLine + alarm.Title;
                            // The timeout argument is in milliseconds.
                            mainui.notify.ShowBalloonTip(5000);
                        }

                        break;

                    case AlarmStyles.Messagebox:
                        // Blocks this handler until the box is dismissed.
                        MessageBox.Show(alarm.Details.MessageContent, alarm.Details.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        break;
                }
            }
        }

        private static void Alarms_AlarmRemoved(object sender, ScheduledAlarmEventArgs e)
        {
            // Items are looked up by Name, which Alarms_AlarmAdded sets to the alarm key.
            if (mainui.lvSched.Items.ContainsKey(e.Key))
            {
                mainui.lvSched.Items.RemoveByKey(e.Key);
            }

            // Keeps the label grammatical: 1 gives "1 Alarm", 0 gives "0 Alarms", and 1234 gives
            // "1,234 Alarms" under en-US grouping.
            if (mainui.lvSched.Items.Count == 1)
                mainui.lbAlarmCount.Text = "1 Alarm";
            else
                mainui.lbAlarmCount.Text = string.Format("{0:N0} Alarms", mainui.lvSched.Items.Count);
            // Runs the form's tmrSync_Tick handler at once, passing on this event's sender and
            // arguments.
            mainui.tmrSync_Tick(sender, e);
        }

        private static void Alarms_AlarmAdded(object sender, ScheduledAlarmEventArgs e)
        {
            ScheduledAlarm alarm = Program.Alarms.GetByKey(e.Key);
            // A key with no matching alarm adds no item, but the count label is still refreshed.
            if (alarm != null)
            {
                ListViewItem lvi = new ListViewItem();
                lvi.Text = alarm.Title;
                lvi.Name = alarm.Key;
                mainui.lvSched.Items.Add(lvi);
            }

            if (mainui.lvSched.Items.Count == 1)
                mainui.lbAlarmCount.Text = "1 Alarm";
            else
                mainui.lbAlarmCount.Text = string.Format("{0:N0} Alarms", mainui.lvSched.Items.Count);
        }
    }
}
