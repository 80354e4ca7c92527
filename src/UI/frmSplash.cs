/*
 * Shows a borderless, centered splash with the product name and version. It loads saved alarms
 * once shown, then closes.
 */
using System;
using System.Windows.Forms;

namespace DrameLia.Multimedia.SoftAlarm.V1.ControlCenter.UI
{
    public class frmSplash : Form
    {
        public frmSplash()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Text = Application.ProductName + " " + Application.ProductVersion, Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter });
        }

        protected override void OnShown(EventArgs e)
        {
            // Pumps pending messages so the label paints before the blocking load.
            Application.DoEvents();
            Program.LoadAlarms();
            Close();
        }
    }
}
