/*
 * Keeps a fixed-size ring buffer of timestamped text events. Add overwrites the oldest slot once
 * the buffer is full. Dump passes the stored events to a callback from newest to oldest, each with
 * a formatted timestamp. Both methods hold the same lock.
 */
using System;
using System.Globalization;

namespace ClientNetworking
{
    internal class WsEventLog
    {
        /// <summary>
        /// The slots are created once in the constructor and reused; Add overwrites their fields
        /// rather than replacing the objects.
        /// </summary>
        private readonly WsEvent[] buffer;
        /// <summary>
        /// The next slot to write, which is also one past the newest entry; it always stays within
        /// 0 to Length-1.
        /// </summary>
        private volatile int bufferIdx;
        private readonly object _bufferLock = new object();

        /// <summary>
        /// Size must be at least one, or Add has no slot to write.
        /// </summary>
        public WsEventLog(int size)
        {
            buffer = new WsEvent[size];
            bufferIdx = 0;
            for (int i = 0; i < size; i++)
            {
                buffer[i] = new WsEvent();
            }
        }

        public void Add(String str)
        {
            WsEvent wsEvent = null;
            // The slot is claimed and written under the lock, so Dump never sees it half-written.
            lock (_bufferLock)
            {
                wsEvent = buffer[bufferIdx];
                int next = bufferIdx + 1;
                bufferIdx = next;
                // Wraps to the start: with size 3, an index of 2 becomes 3 here, which resets it
                // to 0.
                if (next >= buffer.Length)
                {
                    bufferIdx = 0;
                }
                wsEvent.text = str;
                wsEvent.timestamp = Util.Utils.CurrentTimeMS();
            }
        }

        public void Dump(Action<String> consumer)
        {
            lock (_bufferLock)
            {
                // Walks from the newest entry back to slot 0. The second loop then goes from the
                // end down to bufferIdx, where the older, wrapped entries sit. With size 4 and
                // adds A to E, the buffer is [E,B,C,D] with index 1, so the output is E, D, C, B.
                for (int i = bufferIdx - 1; i >= 0; i--)
                {
                    WsEvent wsEvent = buffer[i];
                    // A never-written slot ends the walk; before the buffer first wraps, this
                    // stops the second loop at its first slot.
                    if (wsEvent.isInvalid())
                    {
                        break;
                    }
                    ConsumeWithTimestamp(consumer, wsEvent.timestamp, wsEvent.text);
                }
                // The consumer runs while the lock is held, so Add calls from other threads wait
                // until the whole dump finishes.
                for (int i = buffer.Length - 1; i >= bufferIdx; i--)
                {
                    WsEvent wsEvent = buffer[i];
                    if (wsEvent.isInvalid())
                    {
                        break;
                    }
                    ConsumeWithTimestamp(consumer, wsEvent.timestamp, wsEvent.text);
                }
            }
        }

        private void ConsumeWithTimestamp(Action<String> consumer, long timestamp, String msg)
        {
            // Adds the milliseconds to DateTime's zero value, midnight of year 1, and prints it in
            // the sortable pattern; for example, 1000 gives "[0001-01-01T00:00:01] msg".
            DateTime time = new DateTime() + TimeSpan.FromMilliseconds(timestamp);
            consumer("[" + time.ToString(DateTimeFormatInfo.CurrentInfo.SortableDateTimePattern) + "] " + msg);
        }

        /// <summary>
        /// One reusable buffer slot; a fresh slot has null text and a zero timestamp.
        /// </summary>
        private class WsEvent
        {
            public String text;
            public long timestamp;

            public WsEvent()
            {
                text = null;
                timestamp = 0;
            }

            /// <summary>
            /// True only for a slot never written; a slot given null text but a nonzero timestamp
            /// still counts as written.
            /// </summary>
            public bool isInvalid()
            {
                return text == null && timestamp == 0;
            }
        }
    }
}
