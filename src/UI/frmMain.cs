/*
 * Builds the main window in code. It has a schedule list with an editor for new alarms, and a
 * control view listing the alarms that are playing, with a button to stop them. The window works
 * on the shared Program.Alarms collection and starts its timer when the form loads. A UI-thread
 * timer pulls playing state into the control list. Other threads can set the volatile showControl
 * flag to have that tick switch views. A tray icon restores the window, which hides itself when
 * minimized.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DrameLia.Multimedia.SoftAlarm.V1.ControlCenter.UI
{
    public class frmMain : Form
    {
        internal ToolStripMenuItem mnuViewControl = new ToolStripMenuItem("Control") { ShortcutKeys = Keys.F6, CheckOnClick = true };
        internal GroupBox gbDetails = new GroupBox { Dock = DockStyle.Right, Width = 250, Visible = false };
        /// <summary>
        /// Can be set from any thread. tmrSync_Tick consumes it once, checking the Control menu
        /// item and clearing the flag.
        /// </summary>
        internal volatile bool showControl;
        /// <summary>
        /// When true, clicking a tray balloon restores the window and opens the control view, then
        /// the flag is cleared.
        /// </summary>
        internal bool balloonControl;
        internal NotifyIcon notify = new NotifyIcon { Icon = SystemIcons.Information, Text = "Control Center", Visible = true };
        internal ListView lvSched = new ListView { Dock = DockStyle.Fill };
        internal ListView lvControl = new ListView { Dock = DockStyle.Fill, HideSelection = false };
        internal Label lbAlarmCount = new Label { Dock = DockStyle.Bottom };
        private TextBox txtTitle = new TextBox(), txtMessageTitle = new TextBox(), txtMessageContent = new TextBox(), txtSoundFile = new TextBox();
        private DateTimePicker dtpTime = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm:ss" };
        private ComboBox cbStyle = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DataSource = Enum.GetValues(typeof(AlarmStyles)) };
        private Timer tmrSync = new Timer { Enabled = true };

        public frmMain()
        {
            Text = notify.Text;
            Size = new Size(640, 520);
            ToolStripMenuItem mnuViewAutoSwitch = new ToolStripMenuItem("Auto-switch on alarm") { CheckOnClick = true, Checked = Program.Settings.AutoSwitch }, mnuNew = new ToolStripMenuItem("New"), mnuRemove = new ToolStripMenuItem("Remove");
            Button btnSave = new Button { Text = "Save" }, btnCancel = new Button { Text = "Cancel" }, btnStop = new Button { Text = "Stop", Dock = DockStyle.Bottom };
            FlowLayoutPanel flpDetails = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            flpDetails.Controls.AddRange(new Control[] { new Label { Text = "Title" }, txtTitle, new Label { Text = "Time" }, dtpTime, new Label { Text = "Style" }, cbStyle, new Label { Text = "Message title" }, txtMessageTitle, new Label { Text = "Message" }, txtMessageContent, new Label { Text = "Sound file (.wav)" }, txtSoundFile, btnSave, btnCancel });
            foreach (Control control in flpDetails.Controls)
                control.Width = 230;
            gbDetails.Controls.Add(flpDetails);
            Panel pnlSchedule = new Panel { Dock = DockStyle.Fill, Controls = { lvSched, gbDetails, lbAlarmCount } };
            Panel pnlControl = new Panel { Dock = DockStyle.Fill, Visible = false, Controls = { lvControl, btnStop } };
            Controls.AddRange(new Control[] { pnlControl, pnlSchedule, new MenuStrip { Items = { new ToolStripMenuItem("View", null, mnuViewControl, mnuViewAutoSwitch), mnuNew, mnuRemove } } });

            // Item names hold alarm keys, so mnuRemove can pass the selected item's name straight
            // to Alarms.Remove.
            foreach (ScheduledAlarm alarm in Program.Alarms)
                lvSched.Items.Add(alarm.Key, alarm.Title, 0);
            // Only exactly one uses the singular. For example, 0 gives "0 Alarms", and 1200 gives
            // "1,200 Alarms" through N0 grouping.
            lbAlarmCount.Text = lvSched.Items.Count == 1 ? "1 Alarm" : string.Format("{0:N0} Alarms", lvSched.Items.Count);

            mnuViewAutoSwitch.CheckedChanged += (s, e) => Program.Settings.AutoSwitch = mnuViewAutoSwitch.Checked;
            mnuViewControl.CheckedChanged += (s, e) => pnlControl.Visible = mnuViewControl.Checked;
            mnuNew.Click += (s, e) =>
            {
                txtTitle.Text = txtMessageTitle.Text = txtMessageContent.Text = txtSoundFile.Text = "";
                dtpTime.Value = DateTime.Now;
                gbDetails.Show();
            };
            mnuRemove.Click += (s, e) =>
            {
                if (lvSched.SelectedItems.Count > 0)
                    Program.Alarms.Remove(lvSched.SelectedItems[0].Name);
            };
            btnSave.Click += btnSave_Click;
            btnCancel.Click += (s, e) => gbDetails.Hide();
            btnStop.Click += btnStop_Click;
            tmrSync.Tick += tmrSync_Tick;
            notify.DoubleClick += (s, e) => Restore();
            notify.BalloonTipClicked += (s, e) =>
            {
                if (balloonControl)
                {
                    Restore();
                    mnuViewControl.Checked = true;
                    balloonControl = false;
                }
            };
            Resize += (s, e) =>
            {
                if (WindowState == FormWindowState.Minimized)
                    Hide();
            };
            // The collection's timer starts only once the window has loaded.
            Load += (s, e) => Program.Alarms.Start();
        }

        internal ScheduledAlarm ControlSelected
        {
            // Setter only. BeginInvoke moves the work to the UI thread, so a caller on another
            // thread can select the row whose name equals the alarm's key and deselect the rest.
            set => BeginInvoke((MethodInvoker)delegate
            {
                foreach (ListViewItem lvi in lvControl.Items)
                    lvi.Selected = lvi.Name == value.Key;
            });
        }

        internal void btnSave_Click(object sender, EventArgs e)
        {
            // The picker's value becomes the alarm time. The nested initializer fills the Details
            // instance the alarm already creates.
            Program.Alarms.Add(new ScheduledAlarm { Title = txtTitle.Text, Time = dtpTime.Value, Details = { Style = (AlarmStyles)cbStyle.SelectedItem, MessageTitle = txtMessageTitle.Text, MessageContent = txtMessageContent.Text, SoundFile = txtSoundFile.Text } });
            gbDetails.Hide();
        }

        internal void btnStop_Click(object sender, EventArgs e)
        {
            // Stops each selected alarm, and a key no longer in the collection is skipped. The row
            // disappears on a later sync tick.
            foreach (ListViewItem lvi in lvControl.SelectedItems)
                Program.Alarms.GetByKey(lvi.Name)?.Stop();
        }

        internal void tmrSync_Tick(object sender, EventArgs e)
        {
            if (showControl)
            {
                mnuViewControl.Checked = true;
                showControl = false;
            }
            // Adds a row for each playing alarm not yet listed, keyed by alarm key so ContainsKey
            // prevents duplicates.
            foreach (ScheduledAlarm alarm in Program.Alarms)
                if (alarm.Playing && !lvControl.Items.ContainsKey(alarm.Key))
                    lvControl.Items.Add(alarm.Key, alarm.Title, 0);
            // Walks backwards so RemoveAt does not shift rows not yet visited. A row goes when its
            // alarm stopped or is gone, because null counts as not playing.
            for (int i = lvControl.Items.Count - 1; i >= 0; i--)
                if (!(Program.Alarms.GetByKey(lvControl.Items[i].Name)?.Playing ?? false))
                    lvControl.Items.RemoveAt(i);
        }

        private void Restore()
        {
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        /// <summary>
        /// When the message equals Subprogram.WM_MY_MSG, the window is restored, and normal
        /// handling then continues.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == Subprogram.WM_MY_MSG)
                Restore();
            base.WndProc(ref m);
        }
    }
}
