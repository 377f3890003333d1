using System;
using System.Collections.Generic;

namespace ClientNetworking
{
    using Models.GameServer;
    using Util;

    /// <summary>
    /// Allows you to get timer info based on a given timer tag.
    /// </summary>
    public static class Timers
    {
        /// <summary>
        /// The whole list is replaced on each SetTimers call, never edited in place. A list already
        /// returned by GetTimers keeps the old timers.
        /// </summary>
        private static List<Timer> _timers = new List<Timer>();
        internal delegate DateTime TimeProvider();
        /// <summary>
        /// Uses DateTimeProvider so tests can pin the clock with a DateTimeProviderContext.
        /// </summary>
        internal static TimeProvider GetTime = () => Utils.DateTimeProvider.Now;

        /// <summary>
        /// Returns the Timer collection associated with this gameserver.
        /// </summary>
        public static List<Timer> GetTimers()
        {
            return _timers;
        }

        /// <summary>
        /// Returns the Timer associated with the tag, if none exist returns null.
        /// </summary>
        public static Timer GetTimer(string tag)
        {
            // Returns the first timer with the tag, so later duplicates are hidden. A timer with a
            // null Tag throws NullReferenceException here.
            return _timers.Find(_ => _.Tag.Equals(tag));
        }

        /// <summary>
        /// All timers share this one start time. Every timer's elapsed time counts from the last
        /// SetTimers call, not from any per-timer start.
        /// </summary>
        internal static DateTime TimerStart = GetTime();
        internal static void SetTimers(List<GameTimer> distributedTimers)
        {
            // The start time is reset before the list is swapped, so elapsed time restarts at zero
            // for the whole new set.
            TimerStart = GetTime();
            var timers = new List<Timer>(distributedTimers.Count);
            foreach(var serializedTimer in distributedTimers)
            {
                Timer t = new Timer()
                {
                    Tag = serializedTimer.tag,
                    DurationMilliseconds = serializedTimer.durationMilliseconds,
                };
                timers.Add(t);
            }
            _timers = timers;
        }
    }

    /// <summary>
    /// Represents game time state in a game server. This Timer is dictated by the game server.
    /// ElapsedTime is rounded down to the nearest second.
    /// </summary>
    public class Timer
    {
        /// <summary>
        /// The tag that was given to the timer by the server.
        /// </summary>
        public string Tag { get; internal set; }
        /// <summary>
        /// The duration of the timer in milliseconds.
        /// </summary>
        public int DurationMilliseconds { get; internal set; }
        /// <summary>
        /// The duration of the timer in seconds.
        /// </summary>
        public int DurationSeconds { get => DurationMilliseconds / 1000; }

        /// <summary>
        /// Returns whether the timer has expired or not.
        /// </summary>
        public bool IsExpired()
        {
            return GetElapsedTimeMillis() >= DurationMilliseconds;
        }

        /// <summary>
        /// Returns the remaining time on the timer.
        /// </summary>
        public int GetTimeRemainingMillis()
        {
            // Clamped to 0, so an expired timer reports 0 and never a negative value.
            return Math.Max(DurationMilliseconds - GetElapsedTimeMillis(), 0);
        }

        /// <summary>
        /// Returns the remaining time on the timer.
        /// </summary>
        public int GetTimeRemaining()
        {
            // Both values are truncated to whole seconds, so this can differ from the milliseconds
            // result. For example 2500 ms elapsed of 5999 ms gives 5 - 2 = 3.
            return Math.Max(DurationSeconds - GetElapsedTime(), 0);
        }

        /// <summary>
        /// Returns the amount of time that has elapsed since the timer started in seconds.
        /// </summary>
        public int GetElapsedTime()
        {
            return (int)(Timers.GetTime() - Timers.TimerStart).TotalSeconds;
        }

        /// <summary>
        /// Returns the amount of time that has elapsed since the timer started in milliseconds.
        /// </summary>
        public int GetElapsedTimeMillis()
        {
            // The cast to int overflows after about 24.8 days since TimerStart.
            return (int)(Timers.GetTime() - Timers.TimerStart).TotalMilliseconds;
        }

        /// <summary>
        /// Returns the total duration of the timer in a string format.
        /// </summary>
        public string GetTotalDurationFormatted(int minutesMinDigits = 2)
        {
            return FormattedTime(DurationSeconds, minutesMinDigits);
        }

        /// <summary>
        /// Returns the amount of time remaining in the timer in a string format.
        /// </summary>
        public string GetCountdownTimeFormatted(int minutesMinDigits = 2)
        {
            return FormattedTime(GetTimeRemaining(), minutesMinDigits);
        }

        /// <summary>
        /// Returns the amount of time that has elapsed in the timer in a string format.
        /// </summary>
        public string GetStopwatchTimeFormatted(int minutesMinDigits = 2)
        {
            // Capped at the duration, so the stopwatch stops at the full time once the timer
            // expires.
            return FormattedTime(Math.Min(GetElapsedTime(), DurationSeconds), minutesMinDigits);
        }

        private static string FormattedTime(int time, int minutesMinDigits)
        {
            var minutes = time / 60;
            var seconds = time % 60;
            // Minutes are shown only when they are nonzero or when minutesMinDigits is above 0.
            // For example 75 s with 2 digits gives "01:15", and 42 s with 0 digits gives "42".
            if (minutes == 0 && minutesMinDigits == 0)
                return $"{seconds:00}";
            return $"{minutes.ToString("D" + minutesMinDigits)}:{seconds:00}";
        }
    }
}
