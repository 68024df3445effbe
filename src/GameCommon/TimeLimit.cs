using UnityEngine;

namespace GameCommon
{
    // A countdown of totalSeconds of game time (Time.time), from StartTimer or, for a resumed level, from startTime.
    public class TimeLimit
    {
        private readonly float totalSeconds;
        private float? startTime;
        private float? stopTime;

        public TimeLimit(float totalSeconds, float? startTime = null)
        {
            this.totalSeconds = totalSeconds;
            this.startTime = startTime;
        }

        public bool started
        {
            get { return startTime.HasValue; }
        }

        public bool stopped
        {
            get { return stopTime.HasValue; }
        }

        public float timeLeft
        {
            get { return started ? Mathf.Max(0f, totalSeconds - ((stopTime ?? Time.time) - startTime.Value)) : totalSeconds; }
        }

        public bool elapsed
        {
            get { return started && timeLeft <= 0f; }
        }

        // The fraction of the time used, 0 before the start.
        public float progress
        {
            get { return Mathf.Clamp01((totalSeconds - timeLeft) / totalSeconds); }
        }

        public void StartTimer()
        {
            startTime = Time.time;
        }

        public void StopTimer()
        {
            stopTime = Time.time;
        }
    }
}
