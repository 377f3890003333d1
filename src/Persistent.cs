using System;
using System.Collections.Generic;
using System.Globalization;
using ClientNetworking.Util;

namespace ClientNetworking
{
	/// <summary>
	/// Record of a WebSocket message for websocket resend logic
	/// </summary>
	internal class OutboundMessage
	{
		public readonly int SequenceNumber;
		public readonly ReusableBuffer Message;

		public OutboundMessage(int sequenceNumber, ReusableBuffer message)
		{
			SequenceNumber = sequenceNumber;
			Message = message;
		}
	}

	/// <summary>
	/// Fields associated with websocket message protocol that need to persist beyond the lifetime of an individual websocket connection.
	/// </summary>
	internal class WebsocketPersistent
	{
		public readonly bool EnableVerboseLogging;
		/// <summary>
		/// Kept outside any one socket so unsent messages survive a reconnect.
		/// </summary>
		public readonly Queue<OutboundMessage> OutgoingMessageQueue;

		public volatile int NextOutboundMessageSequenceNumber;
		public volatile int SessionReconnectNumber;
		public volatile System.Action InjectedReconnectDelay;  // for unit testing

		private readonly WsEventLog _events;


		/// <summary>
		/// Type containing the logging functionality used by the
		/// <see cref="WebsocketPersistent.AddEvent(string)"/> and <see cref="WebsocketPersistent.DumpEvents(System.Action{string})"/> methods.
		/// </summary>
		private class WsEventLog
		{
			/// <summary>
			/// Contains the data points of log messages and the time the messages were recorded at.
			/// </summary>
			private class WsEvent
			{
				public string Text;
				public long Timestamp;

				/// <summary>
				/// Slots start empty, which marks where an unfilled log ends.
				/// </summary>
				public bool IsEmpty() => Text == null && Timestamp == 0;
			}

			private readonly WsEvent[] _buffer;
			private int _bufferIdx;
			private readonly object _bufferLock = new object();

			public WsEventLog(int size)
			{
				_buffer = new WsEvent[size];
				_bufferIdx = 0;
				for (int ii = 0; ii < _buffer.Length; ++ii)
				{
					_buffer[ii] = new WsEvent();
				}
			}

			internal void Add(string str)
			{
				WsEvent ent;
				lock (_bufferLock)
				{
					ent = _buffer[_bufferIdx];
					// Wraps around, so with 256 slots the 257th event overwrites the first.
					_bufferIdx = (_bufferIdx + 1) % _buffer.Length;
					// Written under the lock, so a dump never sees a slot half-written.
					ent.Text = str;
					ent.Timestamp = Utils.CurrentTimeMS();
				}
			}

			/// <summary>
			/// Prints newest first: from just below the write index down to zero, then from the end
			/// of the array down to the write index.
			/// </summary>
			internal void Dump(System.Action<string> consumer)
			{
				lock (_bufferLock)
				{
					for (int ii = _bufferIdx - 1; ii >= 0; --ii)
					{
						WsEvent ent = _buffer[ii];
						if (ent.IsEmpty()) break;
						ConsumeWithTimestamp(consumer, ent.Timestamp, ent.Text);
					}

					for (int ii = _buffer.Length - 1; ii >= _bufferIdx; --ii)
					{
						WsEvent ent = _buffer[ii];
						if (ent.IsEmpty()) break;
						ConsumeWithTimestamp(consumer, ent.Timestamp, ent.Text);
					}
				}
			}

			internal static void ConsumeWithTimestamp(System.Action<string> consumer, long timestamp, string msg)
			{
				// Converts milliseconds from the epoch DateTime default, year 1, as whatever
				// CurrentTimeMS counts from.
				var time = default(DateTime) + TimeSpan.FromMilliseconds(timestamp);
				consumer(
					"[" + time.ToString(DateTimeFormatInfo.CurrentInfo.SortableDateTimePattern) + "] " + msg);
			}
		}
		public WebsocketPersistent(bool enableVerboseLogging)
		{
			EnableVerboseLogging = enableVerboseLogging;
			OutgoingMessageQueue = new Queue<OutboundMessage>();
			NextOutboundMessageSequenceNumber = 1;
			SessionReconnectNumber = 0;
			InjectedReconnectDelay = Utils.DO_NOTHING;
			// Keeps the last 256 events.
			_events = new WsEventLog(256);
		}

		public void AddEvent(string message) => _events.Add(message);
		public void DumpEvents(System.Action<string> consumer) => _events.Dump(consumer);
	}

}
