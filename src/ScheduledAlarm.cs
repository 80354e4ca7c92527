/*
 * Defines a scheduled alarm with its display details, and a collection that fires alarms as their
 * time passes. The collection guards its list with a lock and raises events after an alarm is
 * added, removed or triggered. Enumerating it walks a snapshot copy. After Start, a thread-pool
 * timer checks once a second for alarms whose time fell in the window since the previous check. It
 * plays them and raises TriggerAlarm outside the lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Media;
using System.Threading;
using System.Xml.Serialization;

namespace DrameLia.Multimedia.SoftAlarm.V1.ControlCenter
{
    public class ScheduledAlarm
    {
        /// <summary>
        /// Each instance gets a new GUID string, which identifies it in events, lookups and
        /// list-view item names. Deserialization overwrites it with the saved key.
        /// </summary>
        public string Key = Guid.NewGuid().ToString();
        public string Title;
        public DateTime Time;
        public AlarmDetails Details = new AlarmDetails();
        private SoundPlayer player;

        [XmlIgnore]
        public bool Playing { get; private set; }

        public void Play()
        {
            // The alarm is marked playing even without a sound file, so it can still be listed and
            // stopped.
            if (!string.IsNullOrEmpty(Details.SoundFile))
                (player = new SoundPlayer(Details.SoundFile)).PlayLooping();
            Playing = true;
        }

        public void Stop()
        {
            player?.Stop();
            Playing = false;
        }
    }

    public class AlarmDetails
    {
        public AlarmStyles Style;
        public string MessageTitle, MessageContent, SoundFile;
    }

    public enum AlarmStyles
    {
        Taskbar,
        Popup,
        Messagebox
    }

    public class ScheduledAlarmEventArgs : EventArgs
    {
        public string Key;
    }

    public class ScheduledAlarmCollection : IEnumerable<ScheduledAlarm>
    {
        private List<ScheduledAlarm> alarms = new List<ScheduledAlarm>();
        private Timer timer;
        /// <summary>
        /// Alarms dated at or before this moment are never picked again, so an alarm dated before
        /// Start never fires.
        /// </summary>
        private DateTime checkedUntil;

        public event EventHandler<ScheduledAlarmEventArgs> AlarmAdded, AlarmRemoved, TriggerAlarm;

        public void Add(ScheduledAlarm alarm)
        {
            lock (alarms)
                alarms.Add(alarm);
            AlarmAdded?.Invoke(this, new ScheduledAlarmEventArgs { Key = alarm.Key });
        }

        public void Remove(string key)
        {
            ScheduledAlarm alarm = GetByKey(key);
            alarm?.Stop();
            lock (alarms)
                alarms.Remove(alarm);
            AlarmRemoved?.Invoke(this, new ScheduledAlarmEventArgs { Key = key });
        }

        public ScheduledAlarm GetByKey(string key)
        {
            lock (alarms)
                return alarms.Find(alarm => alarm.Key == key);
        }

        public void Start()
        {
            checkedUntil = DateTime.Now;
            timer = new Timer(Check, null, 1000, 1000);
        }

        private void Check(object state)
        {
            List<ScheduledAlarm> due;
            lock (alarms)
            {
                DateTime now = DateTime.Now;
                // The window is half-open. For example, with checkedUntil at 10:00:00 and now at
                // 10:00:01, an alarm at 10:00:01 fires, and the next window starts after it, so it
                // fires once.
                due = alarms.FindAll(alarm => alarm.Time > checkedUntil && alarm.Time <= now);
                checkedUntil = now;
            }
            foreach (ScheduledAlarm alarm in due)
            {
                alarm.Play();
                TriggerAlarm?.Invoke(this, new ScheduledAlarmEventArgs { Key = alarm.Key });
            }
        }

        public IEnumerator<ScheduledAlarm> GetEnumerator()
        {
            lock (alarms)
                return new List<ScheduledAlarm>(alarms).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
