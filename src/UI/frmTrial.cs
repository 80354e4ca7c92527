/*
 * Shows the trial days left and accepts a key. Register closes the dialog only for a valid key,
 * and Continue just closes it. Exit, visible only at startup, also clears Program.Running.
 */
using System;
using System.Windows.Forms;

namespace DrameLia.Multimedia.SoftAlarm.V1.ControlCenter.UI
{
    public class frmTrial : Form
    {
        public frmTrial(bool startup)
        {
            Text = "Trial Edition";
            // Counts whole days, truncated, so 29.9 days shows 29 and zero or less reports expiry.
            int remaining = (Program.License.TrialExpiration - DateTime.Now).Days;
            Label lbStatus = new Label { Text = remaining > 0 ? remaining + " day(s) left in your trial" : "Your trial period has expired", Width = 250 };
            TextBox txtKey = new TextBox { Width = 250 };
            Button btnRegister = new Button { Text = "Register" }, btnContinue = new Button { Text = "Continue" }, btnExit = new Button { Text = "Exit", Visible = startup };
            btnRegister.Click += (s, e) =>
            {
                // The key goes into settings first because License.Valid reads it from there, and
                // a refused key stays there too.
                Program.Settings.Key = txtKey.Text;
                if (Program.License.Valid)
                    Close();
                else
                    lbStatus.Text = "The key is not valid";
            };
            btnExit.Click += (s, e) => Program.Running = false;
            btnExit.Click += (s, e) => Close();
            btnContinue.Click += (s, e) => Close();
            Controls.Add(new FlowLayoutPanel { Dock = DockStyle.Fill, Controls = { lbStatus, txtKey, btnRegister, btnContinue, btnExit } });
        }
    }
}
