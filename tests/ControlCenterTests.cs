/*
 * Tests persistence, alarm firing, the main window and the trial dialog against shared static
 * state. Each test instance therefore points Program at a fresh temporary folder and reinitializes
 * it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DrameLia.Multimedia.SoftAlarm.V1.ControlCenter;
using DrameLia.Multimedia.SoftAlarm.V1.ControlCenter.UI;
using Xunit;

public class ControlCenterTests
{
    public ControlCenterTests()
    {
        Program.DataFolder = Directory.CreateDirectory(Path.GetTempPath() + Guid.NewGuid()).FullName;
        Program.Initialize(ProgramTypes.Control);
    }

    [Fact]
    public void SettingsAndAlarmsComeBackAfterARestart()
    {
        Settings settings = Program.Settings;
        settings.AutoSwitch = false;
        settings.Save();
        ScheduledAlarm alarm = new ScheduledAlarm { Title = "A", Time = DateTime.Now, Details = { Style = AlarmStyles.Messagebox, MessageTitle = "B", MessageContent = "C", SoundFile = "D" } };
        Program.Alarms.Add(alarm);
        Program.UnloadAlarms();
        // Reinitializing rereads Control.xml and starts with an empty collection, acting as a
        // restart before alarms.xml is loaded.
        Program.Initialize(ProgramTypes.Control);
        Program.LoadAlarms();
        Assert.Equivalent(settings, Program.Settings);
        Assert.Equivalent(alarm, Program.Alarms.Single());
    }

    [Fact]
    public void OnlyTheDueAlarmFiresAndRemoveStopsIt()
    {
        // past lies at or before the start of the check window, so it must not fire, while due
        // falls a second later.
        ScheduledAlarm past = new ScheduledAlarm { Time = DateTime.Now }, due = new ScheduledAlarm { Time = DateTime.Now.AddSeconds(1) };
        string keys = "";
        Program.Alarms.AlarmAdded += (s, e) => keys += e.Key;
        Program.Alarms.TriggerAlarm += (s, e) => keys += e.Key;
        Program.Alarms.AlarmRemoved += (s, e) => keys += e.Key;
        Program.Alarms.Add(past);
        Program.Alarms.Add(due);
        Program.Alarms.Start();
        // Each key is a 36-character GUID string, so more than 72 characters means both adds and
        // one trigger have arrived.
        Assert.True(SpinWait.SpinUntil(() => keys.Length > 72, 5000) && due.Playing);
        Program.Alarms.Remove(due.Key);
        Assert.False(due.Playing);
        Assert.Null(Program.Alarms.GetByKey(due.Key));
        // The expected order is past added, due added, due triggered and due removed.
        Assert.Equal(past.Key + due.Key + due.Key + due.Key, keys);
    }

    [Fact]
    public void MainWindowSavesAnAlarmAndStopsItInTheControlView()
    {
        frmMain form = new frmMain();
        form.Show();
        form.btnSave_Click(null, null);
        ScheduledAlarm alarm = Program.Alarms.Single();
        alarm.Play();
        form.showControl = true;
        form.tmrSync_Tick(null, null);
        Assert.True(form.mnuViewControl.Checked && !form.showControl);
        form.lvControl.Items[alarm.Key].Selected = true;
        form.btnStop_Click(null, null);
        Assert.False(alarm.Playing);
    }

    [Fact]
    public void TrialLasts30DaysRefusesAWrongKeyAndOnlyExitEndsTheProgram()
    {
        // A fresh settings file sets FirstRun to now, so just under 30 days remain and Days
        // truncates that to 29.
        Assert.Equal(29, (Program.License.TrialExpiration - DateTime.Now).Days);
        foreach (string text in new[] { "Register", "Continue", "Exit" })
        {
            Assert.True(Program.Running && !Program.License.Valid);
            Form form = new frmTrial(true);
            form.Show();
            form.Controls[0].Controls.OfType<Button>().Single(button => button.Text == text).PerformClick();
            // The test expects Register to leave the form open and the other two buttons to close
            // it.
            Assert.Equal(text == "Register", form.Visible);
        }
        // Only the Exit pass clears Running, and the loop's earlier checks confirm it stayed true
        // until then.
        Assert.False(Program.Running);
    }
}
