/*
 * Holds the control center's shared static state and stores it as XML files in a data folder.
 * Initialize must run first. It keeps a data folder already set, or else uses the per-user local
 * application data path, then loads settings and creates a new license and an empty alarm
 * collection. LoadAlarms and UnloadAlarms move the alarm list through alarms.xml using Read and
 * Write, which Settings also uses for its own file. License reads Program.Settings each time it is
 * asked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace DrameLia.Multimedia.SoftAlarm.V1.ControlCenter
{
    public static class Program
    {
        public static bool Running;
        public static Settings Settings;
        public static License License;
        public static ScheduledAlarmCollection Alarms;
        public static string DataFolder;

        public static void Initialize(ProgramTypes type)
        {
            // The null-coalescing keeps a folder assigned before Initialize, such as the temporary
            // folder the tests set, instead of replacing it.
            DataFolder = DataFolder ?? Application.LocalUserAppDataPath;
            Settings = Settings.Load(type);
            License = new License();
            Alarms = new ScheduledAlarmCollection();
            Running = true;
        }

        public static void LoadAlarms() => Read<List<ScheduledAlarm>>("alarms.xml").ForEach(Alarms.Add);

        public static void UnloadAlarms()
        {
            // Works on a snapshot of the collection. Each alarm is stopped, then the list is
            // written as the List<ScheduledAlarm> type that LoadAlarms reads back.
            List<ScheduledAlarm> alarms = new List<ScheduledAlarm>(Alarms);
            alarms.ForEach(alarm => alarm.Stop());
            Write("alarms.xml", alarms);
        }

        internal static T Read<T>(string file) where T : new()
        {
            file = Path.Combine(DataFolder, file);
            // A missing file gives a default instance, so a first run gets Settings with
            // AutoSwitch true and FirstRun set to now.
            if (!File.Exists(file))
                return new T();
            using (FileStream fs = File.OpenRead(file))
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
        }

        internal static void Write(string file, object value)
        {
            using (FileStream fs = File.Create(Path.Combine(DataFolder, file)))
                new XmlSerializer(value.GetType()).Serialize(fs, value);
        }
    }

    public enum ProgramTypes
    {
        Control
    }

    public class Settings
    {
        public bool AutoSwitch = true;
        public DateTime FirstRun = DateTime.Now;
        public string Key;
        private static string file;

        public static Settings Load(ProgramTypes type) => Program.Read<Settings>(file = type + ".xml");

        public void Save() => Program.Write(file, this);
    }

    public class License
    {
        public DateTime TrialExpiration => Program.Settings.FirstRun.AddDays(30);

        public bool Valid => Convert.ToBase64String(SHA256.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(Program.Settings.Key ?? ""))) == "Zozv2mW5XFo7KeSqLJxAGvrD7vYvbtW9G7oiZLKMgYY=";
    }
}
