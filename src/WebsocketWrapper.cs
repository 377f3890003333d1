/*
 * Keeps a STOMP session over a websocket alive with automatic reconnection. OpenAsync starts a
 * monitor thread that runs OpenWithRetry, sends CONNECT and replays the persistent outgoing queue.
 * It then loops on an event queue fed by the socket callbacks, sending heartbeats after inactivity
 * and reopening on errors, closes or unanswered heartbeats. Each outgoing command gets a sequence
 * number and stays queued in the shared WebsocketPersistent until a RECEIPT with that number
 * arrives. Incoming MESSAGE frames are acknowledged, heartbeats update the server-time fields, and
 * other messages go to the dispatcher. Every write to the socket happens under _messageLock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ClientNetworking.Codecs;
using ClientNetworking.Models.WebSocket;
using ClientNetworking.Socket;
using ClientNetworking.Stomp;
using ClientNetworking.Util;
using Commands = ClientNetworking.Socket.Commands;

namespace ClientNetworking
{
	/// <summary>
	/// One wrapper outlives many sockets: CreateWebsocket and CleanupWebsocket swap the client in
	/// and out, while _persistent carries sequence numbers, the reconnect count and unacknowledged
	/// messages across them.
	/// </summary>
	internal class WebsocketWrapper
	{
		public bool IsConnected
		{
			get
			{
				return this._connected;
			}
		}

		/// <summary>
		/// Holds the timeSent of the latest decoded heartbeat. ServerTimeStopwatch is restarted on
		/// each heartbeat, so its elapsed time is how long ago this value arrived.
		/// </summary>
		public long ServerTimeEpochMillis
		{
			get
			{
				return this._timestampInHeartbeat;
			}
		}

		/// <summary>
		/// Stays null until the first heartbeat payload is decoded.
		/// </summary>
		public Stopwatch ServerTimeStopwatch
		{
			get
			{
				return this._serverTimeStopwatch;
			}
		}

		/// <summary>
		/// Only settings and persistent get defaults when null. The callbacks invoked with ?. may
		/// be null, but _incrementMetric, _dispatcher, router, token and serializer are used
		/// directly and must be supplied.
		/// </summary>
		public WebsocketWrapper(IClientLogger logger, HttpRouter router, TokenHolder token, WebsocketWrapper.MessageDispatcher dispatcher, ICodec serializer, WebSocketSettings settings, WebsocketPersistent persistent, NetworkStatusChangeHandler onNetworkStatusChange, DisconnectRationaleHandler onDisconnect, ServerTimeAvailable onServerTimeAvailable, Action<string, string> incrementMetric, string userAgentString)
		{
			this._logger = logger;
			this._router = router;
			this._token = token;
			this._userAgentString = userAgentString;
			this._dispatcher = dispatcher;
			this._settings = (settings ?? new WebSocketSettings());
			this._persistent = (persistent ?? new WebsocketPersistent(true));
			this._onNetworkStatusChange = onNetworkStatusChange;
			this._onDisconnect = onDisconnect;
			this._serverTimeAvailable = onServerTimeAvailable;
			this._incrementMetric = incrementMetric;
			this._serializer = serializer;
			this._persistent.AddEvent("[Wrapper] constructed");
		}

		/// <summary>
		/// Builds the client but does not open it. It subscribes the three handlers that
		/// CleanupWebsocket later removes, and resets both flags so the new socket starts as
		/// neither connected nor closed by the caller.
		/// </summary>
		private WebsocketClient CreateWebsocket(int reconnectSequenceNumber)
		{
			Dictionary<string, string> headers = this.MakeWebsocketEndpointHeaders(reconnectSequenceNumber);
			WebsocketClient result = new WebsocketClient(this._router.WebsocketEndpoint(), this._persistent, headers, this._logger);
			result.OnClose += this.OnWebsocketClosed;
			result.OnData += this.OnWebsocketData;
			result.OnError += this.OnWebsocketError;
			this._connected = false;
			this._closed = false;
			this._persistent.AddEvent(string.Format("[Wrapper::CreateWebsocket] reconnect: {0}", reconnectSequenceNumber));
			return result;
		}

		/// <summary>
		/// The upgrade request carries the user agent, the session's reconnect number, the client
		/// clock in Unix milliseconds and the flag that turns on STOMP receipts, which
		/// HandleReceipt depends on. The token holder and router then add their own entries.
		/// </summary>
		private Dictionary<string, string> MakeWebsocketEndpointHeaders(int reconnectSequenceNumber)
		{
			Dictionary<string, string> result = new Dictionary<string, string>
			{
				{
					"User-Agent",
					this._userAgentString
				},
				{
					WebsocketWrapper.ReconnectNumberHeader,
					reconnectSequenceNumber.ToString()
				},
				{
					WebsocketWrapper.ClientTimestampHeader,
					DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString()
				},
				{
					WebsocketWrapper.StompReceiptsHeader,
					WebsocketWrapper.StompReceiptsEnabledValue
				}
			};
			this._token.AddWebsocketUpgradeHeaders(result);
			this._router.AddWebsocketUpgradeHeaders(result);
			return result;
		}

		/// <summary>
		/// The lock keeps concurrent callers from starting two monitors. A running monitor makes
		/// this a no-op that reports true, even while it is in the middle of a reconnect. Otherwise
		/// the returned task completes with the outcome of the new monitor's first OpenWithRetry,
		/// set from Run.
		/// </summary>
		public Task OpenAsync()
		{
			Task<bool> result;
			lock (this._openLock)
			{
				this._persistent.AddEvent("[Wrapper::OpenAsync]");
				if (this._monitor != null && this._monitor.IsRunning)
				{
					this._persistent.AddEvent("[Wrapper::OpenAsync] monitor already running; no-op");
					result = Task.FromResult(true);
				}
				else
				{
					// A monitor that is no longer running is stopped and replaced, because its
					// thread object can only be started once.
					if (this._monitor != null)
					{
						this._monitor.Stop();
						this._monitor = null;
					}
					this.SetNetworkChangeStatus(NetworkStatus.Reconnecting);
					this._monitor = new WebsocketWrapper.WebsocketMonitor(this, this._persistent, this._incrementMetric);
					result = this._monitor.Start();
				}
			}
			return result;
		}

		/// <summary>
		/// Runs on the monitor thread and blocks until a socket opens or ReconnectTimeout has
		/// passed since the first attempt. For example, with a 30 s timeout and a first attempt
		/// that fails after 4 s, the jitter wait is capped at 26000 ms and attempts continue until
		/// 30 s have elapsed. The method returns _connected, which only DoPostConnectTasks sets to
		/// true.
		/// </summary>
		private bool OpenWithRetry()
		{
			this._logger.Log("Connecting to websocket endpoint " + this._router.WebsocketEndpoint()?.ToString());
			this._persistent.AddEvent("[Wrapper::OpenWithRetry]");
			long startTime = Utils.CurrentTimeMS();
			int attempt = 0;
			this._connected = false;
			// _connected is only set once CONNECT and the resends are out, so SendCommand cannot
			// send ahead of them.
			bool opened = false;
			Exception ex;
			do
			{
				attempt++;
				// Without a current JWT no socket is made. The reason is kept in ex and is thrown
				// if the deadline passes before a token shows up.
				if (!this._token.JwtIsCurrent())
				{
					ex = ((this._token.Jwt == null) ? new Exception("Not calling STOMP endpoint because there is no JWT") : new Exception("Not calling STOMP endpoint because the JWT has expired"));
					this._logger.Log("No valid JWT; waiting 5 seconds to see if the JWT is refreshed");
					Thread.Sleep(5000);
				}
				else
				{
					// The reconnect number is read here but only incremented after a successful
					// open, so every failed attempt sends the same number.
					this._websocket = this.CreateWebsocket(this._persistent.SessionReconnectNumber);
					this._logger.Log(string.Format("Attempting websocket connect {0}", attempt));
					this._persistent.InjectedReconnectDelay();
					try
					{
						// Wait wraps a faulted open in an AggregateException, which the catch
						// stores. If the task completes normally with false, ex becomes null, so a
						// last attempt that simply returns false ends in ReconnectFailed without a
						// throw.
						Task<bool> task = this._websocket.OpenAsync(this._settings.ConnectAttemptTimeout);
						task.Wait();
						ex = task.Exception;
						opened = task.Result;
					}
					catch (Exception openException)
					{
						ex = openException;
					}
					if (opened)
					{
						break;
					}
					// A failed socket is detached, closed and disposed before the next try, so
					// stale callbacks cannot reach the handlers.
					this.CleanupWebsocket().Wait();
					int elapsed = (int)(Utils.CurrentTimeMS() - startTime);
					int maxMs = Math.Max(0, (int)this._settings.ReconnectTimeout.TotalMilliseconds - elapsed);
					WebsocketWrapper.WaitBeforeRetry(maxMs, this._persistent);
				}
			}
			while (Utils.CurrentTimeMS() - startTime <= this._settings.ReconnectTimeout.TotalMilliseconds);
			// On success the order is: CONNECT frame, then the reconnect-count increment, then
			// queue replay (which sets _connected), then the Connected status.
			if (opened)
			{
				this._logger.Log("...connected.");
				this._logger.Log("Sending CONNECT");
				this.SendConnect();
				this._logger.Log("Sent CONNECT");
				this._persistent.SessionReconnectNumber++;
				this._persistent.AddEvent(string.Format("[Wrapper::OpenWithRetry] [reconnected] {0}", this._persistent.SessionReconnectNumber));
				this.DoPostConnectTasks();
				this.SetNetworkChangeStatus(NetworkStatus.Connected);
			}
			else
			{
				this.SetNetworkChangeStatus(NetworkStatus.ReconnectFailed);
				if (ex != null)
				{
					throw ex;
				}
			}
			return this._connected;
		}

		/// <summary>
		/// DISCONNECT is sent only while connected and on a best-effort basis; a send failure is
		/// recorded and the close goes on. Setting _closed makes later socket callbacks return
		/// early, and a second call returns a completed task.
		/// </summary>
		public Task CloseAsync(bool sendDisconnectFrame = false)
		{
			if (sendDisconnectFrame && this._connected)
			{
				try
				{
					this.SendDisconnect();
				}
				catch (Exception ex)
				{
					this._persistent.AddEvent("[Wrapper::SendDisconnect] send failed, closing anyway: " + ex.Message);
				}
			}
			if (this._websocket == null || this._closed)
			{
				this._persistent.AddEvent("[Wrapper::CloseAsync] Task.CompletedTask");
				return Task.CompletedTask;
			}
			this._persistent.AddEvent("[Wrapper::CloseAsync]");
			// Stop joins the monitor thread from any other thread, so this call waits until the
			// monitor loop has reached the end event.
			if (this._monitor != null)
			{
				this._monitor.Stop();
				this._monitor = null;
			}
			this._closed = true;
			this._connected = false;
			this.SetNetworkChangeStatus(NetworkStatus.Closed);
			return this.CleanupWebsocket();
		}

		/// <summary>
		/// Synthetic events take the same paths as real ones. A heartbeat goes to
		/// OnReceiveHeartbeat with a fresh payload, an error goes to OnWebsocketError, and every
		/// other type becomes a Close result passed to the current socket's HandleClose; this is
		/// skipped when there is no socket.
		/// </summary>
		public void InjectNetworkEvent(InjectedNetworkEvent type)
		{
			this._persistent.AddEvent(string.Format("[Wrapper::InjectNetworkEvent] [injected event] {0}", type));
			switch (type)
			{
			case InjectedNetworkEvent.Heartbeat:
				this.OnReceiveHeartbeat(new HeartbeatPayload());
				return;
			case InjectedNetworkEvent.Error:
				this.OnWebsocketError(new Exception("(injected error event)"));
				return;
			default:
				this._websocket?.HandleClose(WebsocketWrapper.ToInjectableCloseEvent(type));
				return;
			}
		}

		/// <summary>
		/// Called on the monitor thread for close codes that carry a rationale. _monitor is only
		/// nulled, not stopped, because the caller is that monitor and it ends its loop right
		/// after. The flags are set first so late callbacks are ignored, then the disconnect
		/// callback and Closed status fire, then the socket is cleaned up.
		/// </summary>
		private Task OnClosedByRemote(DisconnectRationale reason)
		{
			this._persistent.AddEvent(string.Format("[Wrapper::OnClosedByRemote] {0}", reason));
			this._closed = true;
			this._connected = false;
			this._monitor = null;
			this._onDisconnect?.Invoke(reason);
			this.SetNetworkChangeStatus(NetworkStatus.Closed);
			return this.CleanupWebsocket();
		}

		/// <summary>
		/// Handlers are detached before closing so this close does not loop back into
		/// OnWebsocketClosed. The field is cleared at once, while disposal waits until the close
		/// task ends, whether it faulted or not. The returned task completes only after disposal.
		/// </summary>
		private Task CleanupWebsocket()
		{
			if (this._websocket == null)
			{
				this._persistent.AddEvent("[Wrapper::CleanupWebsocket] Task.CompletedTask");
				return Task.CompletedTask;
			}
			this._persistent.AddEvent("[Wrapper::CleanupWebsocket] issued");
			TaskCompletionSource<bool> cleanupTask = new TaskCompletionSource<bool>();
			this._websocket.OnClose -= this.OnWebsocketClosed;
			this._websocket.OnData -= this.OnWebsocketData;
			this._websocket.OnError -= this.OnWebsocketError;
			Task closeTask = this._websocket.CloseAsync();
			WebsocketClient ws = this._websocket;
			this._websocket = null;
			closeTask.ContinueWith(delegate(Task task)
			{
				ws.Dispose();
				cleanupTask.SetResult(true);
				this._persistent.AddEvent("[Wrapper::CleanupWebsocket] completed");
			});
			return cleanupTask.Task;
		}

		/// <summary>
		/// Goes through SendCommand, so a heartbeat is sequence-numbered and queued until its
		/// receipt arrives, like any other command.
		/// </summary>
		private void SendHeartbeat()
		{
			if (!this._connected)
			{
				this._persistent.AddEvent("[Wrapper::SendHeartbeat] disconnected so return;");
				return;
			}
			this._persistent.AddEvent("[Wrapper::SendHeartbeat]");
			this.SendCommand<HeartbeatPayload>(Commands.Heartbeat, new HeartbeatPayload());
		}

		/// <summary>
		/// Builds a STOMP RECEIPT frame by hand: a command line, one header, a blank line and a NUL
		/// terminator. Receipts are not queued or numbered, so they are not resent after a
		/// reconnect.
		/// </summary>
		private void SendReceipt(string receiptId)
		{
			if (this._persistent.EnableVerboseLogging)
			{
				this._logger.Log("Sent receipt " + receiptId);
			}
			string text = "RECEIPT\nreceipt-id:" + receiptId + "\n\n\0";
			ArraySegment<byte> src = new ArraySegment<byte>(Encoding.UTF8.GetBytes(text));
			lock (this._messageLock)
			{
				this._persistent.AddEvent("[Wrapper::SendReceipt] " + receiptId);
				this._websocket.Send(src).Wait();
			}
		}

		private void OnReceiveHeartbeat(HeartbeatPayload heartbeatPayload)
		{
			// A heartbeat that failed to decode arrives here as null and carries no server time.
			if (heartbeatPayload == null)
			{
				return;
			}
			// Every decoded heartbeat replaces the server time; only the first one creates the
			// stopwatch and fires the availability callback.
			this._timestampInHeartbeat = heartbeatPayload.timeSent;
			this._persistent.AddEvent(string.Format("[Wrapper::OnReceiveHeartbeat] {0}", this._timestampInHeartbeat));
			if (this._serverTimeStopwatch == null)
			{
				this._serverTimeStopwatch = Stopwatch.StartNew();
				this._logger.Log(string.Format("Initial server time received. Stopwatch using system time? {0}", !Stopwatch.IsHighResolution));
				this._serverTimeAvailable?.Invoke();
			}
			else
			{
				this._serverTimeStopwatch.Restart();
			}
			// Passing the heartbeat to the monitor queue lets it clear any outstanding-heartbeat
			// mark before CheckConnection times it out.
			if (this._monitor != null)
			{
				this._monitor.OnWebsocketHeartbeat();
			}
		}

		/// <summary>
		/// Replays every queued message in queue order without removing any. Entries leave the
		/// queue only when HandleReceipt matches their number, so messages that were sent but
		/// unacknowledged and those queued while disconnected both go out again on the new socket.
		/// </summary>
		private void DoPostConnectTasks()
		{
			lock (this._messageLock)
			{
				int resent = 0;
				this._persistent.AddEvent("[Wrapper::DoPostConnectTasks]");
				foreach (OutboundMessage outboundMessage in this._persistent.OutgoingMessageQueue)
				{
					this._persistent.AddEvent(string.Format("[PostConnect send] seq<{0}> size<{1}>", outboundMessage.SequenceNumber, outboundMessage.Message.ContentSegment.Count));
					this._websocket.Send(outboundMessage.Message.ContentSegment).Wait();
					resent++;
				}
				// The metric is skipped when the queue was empty.
				if (resent > 0)
				{
					this._incrementMetric("net.ws.on.connect.resends", string.Format("TOTAL:{0}", resent));
				}
				this._connected = true;
			}
		}

		private void SendConnect()
		{
			lock (this._messageLock)
			{
				this._persistent.AddEvent("[Wrapper::SendConnect]");
				this._websocket.Send(this._connectFrame).Wait();
			}
		}

		private void SendDisconnect()
		{
			lock (this._messageLock)
			{
				this._persistent.AddEvent("[Wrapper::SendDisconnect]");
				this._websocket.Send(this._disconnectFrame).Wait();
			}
		}

		/// <summary>
		/// The sequence number is taken and the message queued before the connection check, so
		/// commands issued while disconnected are kept and later replayed by DoPostConnectTasks.
		/// For example, with NextOutboundMessageSequenceNumber at 41 this message gets 41 and the
		/// counter becomes 42. HandleReceipt compares receipt ids against this same number.
		/// </summary>
		public void SendCommand<T>(Command<T> command, T body) where T : class
		{
			lock (this._messageLock)
			{
				int sequenceNumber = this._persistent.NextOutboundMessageSequenceNumber++;
				OutboundMessage outboundMessage = new OutboundMessage(sequenceNumber, command.Encode(this._serializer, body, sequenceNumber.ToString()));
				this._persistent.OutgoingMessageQueue.Enqueue(outboundMessage);
				ArraySegment<byte> contentSegment = outboundMessage.Message.ContentSegment;
				this._persistent.AddEvent(string.Format("[Wrapper::SendCommand] seq<{0}> size<{1}>", sequenceNumber, contentSegment.Count));
				if (!this._connected)
				{
					this._persistent.AddEvent("[Wrapper::SendCommand] disconnected so return;");
				}
				else
				{
					try
					{
						this._websocket.Send(contentSegment).Wait();
					}
					catch (Exception ex)
					{
						this._incrementMetric("net.ws.send.exception", ex.Message);
						this._logger.Error(string.Format("Unexpected exception in WebsocketWrapper.SendCommand: {0}", ex));
					}
				}
			}
		}

		/// <summary>
		/// Runs on the socket's callback thread. The monitor is told before parsing, so any frame
		/// counts as activity, whatever its type.
		/// </summary>
		private void OnWebsocketData(ReusableBuffer dataBuffer)
		{
			this._monitor?.OnWebsocketData(WebsocketWrapper.WebsocketMonitor.DataReceivedEventArgs.Instance);
			this.HandleData(dataBuffer);
		}

		/// <summary>
		/// CONNECTED records the instance id. ERROR and unknown frames are only logged, and the
		/// connection is left open here.
		/// </summary>
		private void HandleData(ReusableBuffer buffer)
		{
			StompFrame frame = StompParser.ParseFrame(buffer);
			if (this._persistent.EnableVerboseLogging)
			{
				string text = "Websocket HandleData: " + frame.Command + " " + frame.Payload;
				this._logger.Log("[" + DateTime.Now.ToString(DateTimeFormatInfo.CurrentInfo.SortableDateTimePattern) + "] " + text);
			}
			string command = frame.Command;
			if (command != Stomp.Commands.CONNECTED)
			{
				if (command == Stomp.Commands.MESSAGE)
				{
					this._persistent.AddEvent("[Wrapper::HandleData] MESSAGE");
					this.HandleMessage(ref frame, buffer);
					return;
				}
				if (command == Stomp.Commands.RECEIPT)
				{
					this._persistent.AddEvent("[Wrapper::HandleData] RECEIPT");
					this.HandleReceipt(ref frame);
					return;
				}
				if (command == Stomp.Commands.ERROR)
				{
					this._logger.Log("Got error message from server");
					this._persistent.AddEvent("[Wrapper::HandleData] ERROR");
					return;
				}
				this._logger.Log("Unknown STOMP message type from server: " + frame.Command);
				this._persistent.AddEvent("[Wrapper::HandleData] UNKNOWN: " + frame.Command);
			}
			else
			{
				this._logger.Log("Connected to websocket instance: " + frame.InstanceId);
				this.InstanceId = frame.InstanceId;
				this._persistent.AddEvent("[Wrapper::HandleData] CONNECTED " + this.InstanceId);
			}
		}

		/// <summary>
		/// The queue head is the oldest unacknowledged message. A receipt below the head number is
		/// ignored as stale, and one equal to it removes and disposes the head. A higher receipt
		/// resends the head through that number and removes nothing. For example, with 5, 6 and 7
		/// queued, receipt 6 resends 5 and 6 and leaves all three in place.
		/// </summary>
		private void HandleReceipt(ref StompFrame frame)
		{
			int? receiptId = frame.ReceiptId;
			int receiptSequence = receiptId.GetValueOrDefault();
			if (receiptId == null)
			{
				this._logger.Error("ERROR: STOMP receipt frame with no receipt-id");
				this._persistent.AddEvent("[Wrapper::HandleReceipt] ERROR: no receipt-id");
				return;
			}
			OutboundMessage outboundMessage;
			this._persistent.OutgoingMessageQueue.TryPeek(out outboundMessage);
			if (outboundMessage == null || receiptSequence < outboundMessage.SequenceNumber)
			{
				this._persistent.AddEvent("[Wrapper::HandleReceipt] No messages awaiting receipt, somehow we got a double receipt?");
				return;
			}
			if (receiptSequence == outboundMessage.SequenceNumber)
			{
				lock (this._messageLock)
				{
					this._persistent.OutgoingMessageQueue.Dequeue();
					this._persistent.AddEvent(string.Format("[Wrapper::HandleReceipt] [dispose] seq<{0}> size<{1}>", receiptSequence, outboundMessage.Message.ContentSegment.Count));
					outboundMessage.Message.Dispose();
				}
				return;
			}
			int resent = 0;
			lock (this._messageLock)
			{
				foreach (OutboundMessage pending in this._persistent.OutgoingMessageQueue)
				{
					if (pending.SequenceNumber > receiptSequence)
					{
						break;
					}
					this._persistent.AddEvent(string.Format("[Wrapper::HandleReceipt] [resend] seq<{0}> size<{1}>", pending.SequenceNumber, pending.Message.ContentSegment.Count));
					this._websocket.Send(pending.Message.ContentSegment).Wait();
					resent++;
				}
			}
			if (resent > 0)
			{
				this._incrementMetric("net.ws.on.receipt.resends", string.Format("RSEQ:{0} TOTAL:{1}", receiptSequence, resent));
			}
		}

		/// <summary>
		/// A receipt goes back before the payload is handled, for every MESSAGE carrying one,
		/// heartbeats included. Heartbeats are recognised by the exact payload name
		/// "HeartbeatPayload" and are consumed here; a failed decode passes null on. Everything
		/// else goes to the dispatcher along with the buffer it was parsed from.
		/// </summary>
		private void HandleMessage(ref StompFrame frame, ReusableBuffer buffer)
		{
			string receipt = frame.Receipt;
			if (!string.IsNullOrEmpty(receipt))
			{
				this.SendReceipt(receipt);
			}
			if (frame.Payload == "HeartbeatPayload")
			{
				HeartbeatPayload heartbeatPayload = null;
				try
				{
					heartbeatPayload = CodecUtil.Deserialize<HeartbeatPayload>(frame.ContentType, buffer);
				}
				catch (Exception ex)
				{
					this._logger.Error("Could not decode Heartbeat: " + ex.Message);
				}
				this.OnReceiveHeartbeat(heartbeatPayload);
				return;
			}
			this._dispatcher(ref frame, buffer);
		}

		/// <summary>
		/// Closes are ignored after the caller or a remote rationale has closed the session, and
		/// while not yet connected; a socket that fails during connect is handled by OpenWithRetry
		/// itself. Clearing _connected makes SendCommand queue instead of send until the monitor
		/// reopens.
		/// </summary>
		private void OnWebsocketClosed(WebSocketCloseStatus closeCode, string reason)
		{
			this._persistent.AddEvent(string.Format("[Wrapper::OnWebsocketClosed] {0} {1}", closeCode, reason));
			if (this._closed)
			{
				return;
			}
			WebsocketWrapper.WebsocketMonitor.ClosedEventArgs ev = new WebsocketWrapper.WebsocketMonitor.ClosedEventArgs(closeCode, reason);
			if (!this._connected)
			{
				return;
			}
			this._logger.Log(string.Format("Websocket closed with code: {0} {1}", ev.Code, ev.Reason));
			this._connected = false;
			if (this._monitor != null)
			{
				this._monitor.OnWebsocketClosed(ev);
			}
		}

		/// <summary>
		/// Follows the same rules as OnWebsocketClosed, but passes the exception to the monitor,
		/// which always reopens on errors.
		/// </summary>
		private void OnWebsocketError(Exception e)
		{
			this._persistent.AddEvent("[Wrapper::OnWebsocketError] " + e.Message);
			if (this._closed)
			{
				return;
			}
			if (!this._connected)
			{
				return;
			}
			this._connected = false;
			if (this._monitor != null)
			{
				this._monitor.OnWebsocketError(new ErrorEventArgs(e));
			}
		}

		/// <summary>
		/// Exceptions from the status handler are logged so they cannot break the connect or close
		/// sequence that reports the status.
		/// </summary>
		private void SetNetworkChangeStatus(NetworkStatus status)
		{
			this._persistent.AddEvent(string.Format("[Wrapper::SetNetworkChangeStatus] {0}", status));
			try
			{
				this._onNetworkStatusChange?.Invoke(status);
			}
			catch (Exception ex)
			{
				this._logger.Error("Exception in OnNetworkStatusChange handler: " + ex.Message);
			}
		}

		/// <summary>
		/// TryEnter is used as a probe, and a successful entry is released at once. Because Monitor
		/// is reentrant, a thread that already holds the lock sees it as unlocked. The values are a
		/// snapshot taken without synchronisation.
		/// </summary>
		public void DumpState()
		{
			bool locked = !Monitor.TryEnter(this._messageLock);
			if (!locked)
			{
				Monitor.Exit(this._messageLock);
			}
			string text = "WebsocketWrapper: [[" + string.Format("_dispatcher is null: {0}, ", this._dispatcher == null) + string.Format("_closed: {0}, _connected: {1}, _messageLock locked: {2}, ", this._closed, this._connected, locked) + string.Format("_nextOutboundMessageSequenceNumber: {0}, _sessionReconnectNumber: {1}]]", this._persistent.NextOutboundMessageSequenceNumber, this._persistent.SessionReconnectNumber);
			this._logger.Log("[" + DateTime.Now.ToString(DateTimeFormatInfo.CurrentInfo.SortableDateTimePattern) + "] " + text);
			this._websocket?.DumpState();
		}

		/// <summary>
		/// The jitter is a random entry of SmallPrimes times a random 50–88, capped by the time
		/// left. For example, 7 × 60 gives 420 ms, and the full range is 50 to 1496 ms. A cap of
		/// zero or less skips the wait.
		/// </summary>
		private static void WaitBeforeRetry(int maxMs, WebsocketPersistent persistent)
		{
			int delay = WebsocketWrapper.SmallPrimes[WebsocketWrapper.LocalRandom.Next(0, WebsocketWrapper.SmallPrimes.Length)] * WebsocketWrapper.LocalRandom.Next(50, 89);
			delay = Math.Min(delay, maxMs);
			if (delay <= 0)
			{
				return;
			}
			persistent.AddEvent(string.Format("[Wrapper::WaitBeforeRetry] {0}ms", delay));
			Thread.Sleep(delay);
		}

		/// <summary>
		/// Builds a zero-length, end-of-message Close result with the mapped status and a reason
		/// naming the injected type.
		/// </summary>
		private static WebSocketReceiveResult ToInjectableCloseEvent(InjectedNetworkEvent injectionType)
		{
			WebSocketCloseStatus closeStatus = WebsocketWrapper.ToCloseStatus(injectionType);
			return new WebSocketReceiveResult(0, WebSocketMessageType.Close, true, closeStatus, string.Format("(injected {0} event)", injectionType));
		}

		/// <summary>
		/// Heartbeat and Error are dispatched earlier in InjectNetworkEvent and throw if they reach
		/// this method. The three custom statuses are the ones HandleNetworkEvent turns into
		/// disconnect rationales.
		/// </summary>
		private static WebSocketCloseStatus ToCloseStatus(InjectedNetworkEvent injectionType)
		{
			WebSocketCloseStatus result;
			switch (injectionType)
			{
			case InjectedNetworkEvent.ServerClosed:
				result = WebSocketCloseStatus.NormalClosure;
				break;
			case InjectedNetworkEvent.PolicyViolation:
				result = WebSocketCloseStatus.PolicyViolation;
				break;
			case InjectedNetworkEvent.EndpointUnavailable:
				result = WebSocketCloseStatus.EndpointUnavailable;
				break;
			case InjectedNetworkEvent.ProtocolError:
				result = WebSocketCloseStatus.ProtocolError;
				break;
			case InjectedNetworkEvent.InternalServerError:
				result = WebSocketCloseStatus.InternalServerError;
				break;
			case InjectedNetworkEvent.InvalidMessageType:
				result = WebSocketCloseStatus.InvalidMessageType;
				break;
			case InjectedNetworkEvent.InvalidPayloadData:
				result = WebSocketCloseStatus.InvalidPayloadData;
				break;
			case InjectedNetworkEvent.MandatoryExtension:
				result = WebSocketCloseStatus.MandatoryExtension;
				break;
			case InjectedNetworkEvent.MessageTooBig:
				result = WebSocketCloseStatus.MessageTooBig;
				break;
			case InjectedNetworkEvent.UnspecifiedError:
				result = WebSocketCloseStatus.Empty;
				break;
			case InjectedNetworkEvent.DoubleLogin:
				result = WebsocketWrapper.WebSocketCloseStatus_DoubleLogin;
				break;
			case InjectedNetworkEvent.BadAuth:
				result = WebsocketWrapper.WebSocketCloseStatus_BadAuth;
				break;
			case InjectedNetworkEvent.PlayerBooted:
				result = WebsocketWrapper.WebSocketCloseStatus_PlayerBooted;
				break;
			case InjectedNetworkEvent.Heartbeat:
				throw new Exception("do not call WebsocketNative.HandleClose with Heartbeat event");
			case InjectedNetworkEvent.Error:
				throw new Exception("do not call WebsocketNative.HandleClose with Error event");
			default:
				throw new Exception("unhandled InjectedNetworkEvent");
			}
			return result;
		}

		/// <summary>
		/// Set from the CONNECTED frame on each new connection.
		/// </summary>
		internal string InstanceId;

		/// <summary>
		/// Application-defined close codes in the 4000–4999 range the WebSocket protocol leaves to
		/// applications. The monitor ends the session on these instead of reconnecting.
		/// </summary>
		private const WebSocketCloseStatus WebSocketCloseStatus_DoubleLogin = (WebSocketCloseStatus)4002;

		private const WebSocketCloseStatus WebSocketCloseStatus_BadAuth = (WebSocketCloseStatus)4003;

		private const WebSocketCloseStatus WebSocketCloseStatus_PlayerBooted = (WebSocketCloseStatus)4004;

		/// <summary>
		/// The fixed frames are encoded once and the same segment is sent each time.
		/// </summary>
		private readonly ArraySegment<byte> _connectFrame = new ArraySegment<byte>(Encoding.UTF8.GetBytes("CONNECT\naccept-version:1.2\n\n\0"));

		private readonly ArraySegment<byte> _disconnectFrame = new ArraySegment<byte>(Encoding.UTF8.GetBytes("DISCONNECT\n\n\0"));

		/// <summary>
		/// Serialises socket writes and changes to the outgoing queue across callers, the monitor
		/// thread and socket callbacks.
		/// </summary>
		private readonly object _messageLock = new object();

		/// <summary>
		/// Used only by OpenAsync, to guard creation of the monitor.
		/// </summary>
		private readonly object _openLock = new object();

		private readonly HttpRouter _router;

		private readonly TokenHolder _token;

		private readonly ICodec _serializer;

		private const string ReconnectNumberHeader = "ReconnectNumber";

		private const string StompReceiptsHeader = "STOMPReceipts";

		private const string ClientTimestampHeader = "ClientTimestamp";

		private const string StompReceiptsEnabledValue = "enabled";

		/// <summary>
		/// Volatile because it is written on the monitor and socket callback threads and read by
		/// callers of SendCommand and CloseAsync.
		/// </summary>
		private volatile bool _connected;

		private WebsocketClient _websocket;

		private readonly WebsocketWrapper.MessageDispatcher _dispatcher;

		private readonly IClientLogger _logger;

		private readonly WebSocketSettings _settings;

		private readonly WebsocketPersistent _persistent;

		/// <summary>
		/// Set by CloseAsync or OnClosedByRemote so late callbacks are ignored; CreateWebsocket
		/// resets it.
		/// </summary>
		private bool _closed;

		private long _timestampInHeartbeat;

		private Stopwatch _serverTimeStopwatch;

		private readonly NetworkStatusChangeHandler _onNetworkStatusChange;

		private readonly DisconnectRationaleHandler _onDisconnect;

		private readonly ServerTimeAvailable _serverTimeAvailable;

		private readonly Action<string, string> _incrementMetric;

		private readonly string _userAgentString;

		/// <summary>
		/// Replaced by OpenAsync, and null after CloseAsync or a remote close with a rationale.
		/// </summary>
		private WebsocketWrapper.WebsocketMonitor _monitor;

		private static readonly Random LocalRandom = new Random();

		private static readonly int[] SmallPrimes = new int[]
		{
			1,
			2,
			3,
			5,
			7,
			11,
			13,
			17
		};

		/// <summary>
		/// Receives every MESSAGE frame that is not a heartbeat.
		/// </summary>
		public delegate void MessageDispatcher(ref StompFrame frame, ReusableBuffer buffer);

		/// <summary>
		/// Owns a single thread that performs every connect and reconnect. Socket callbacks only
		/// add events to _inputQueue, so they never block on a reconnect. The thread is created in
		/// the constructor and can be started once, so each monitor is single-use.
		/// </summary>
		private class WebsocketMonitor
		{
			public bool IsRunning
			{
				get
				{
					return this._running;
				}
			}

			public WebsocketMonitor(WebsocketWrapper wrapper, WebsocketPersistent persistent, Action<string, string> incrementMetric)
			{
				this._wrapper = wrapper;
				this._persistent = persistent;
				this._monitorThread = new Thread(this.Run);
				this._inputQueue = new BlockingCollection<EventArgs>();
				this._running = false;
				this._lastActivityTime = 0L;
				this._lastHeartbeatSendTime = 0L;
				this._incrementMetric = incrementMetric;
				this._persistent.AddEvent("[Monitor] constructed");
			}

			public Task<bool> Start()
			{
				if (this._running)
				{
					return Task.FromResult(true);
				}
				// Idle time is measured from start until the first activity.
				this._lastActivityTime = Utils.CurrentTimeMS();
				// Kept in a local: the thread clears the field once it has connected, which can be
				// before Start returns.
				TaskCompletionSource<bool> connectTask = this._connectTask = new TaskCompletionSource<bool>();
				// Set before the thread starts, so an OpenAsync right after this one sees it running.
				this._running = true;
				this._persistent.AddEvent("[Monitor::Start] thread.Start");
				this._monitorThread.Start();
				return connectTask.Task;
			}

			/// <summary>
			/// Joining from the monitor thread itself would never return, so there it only clears
			/// _running and the loop exits after the current event. From other threads the end
			/// event is queued behind any pending events, and the call waits for the thread.
			/// </summary>
			public void Stop()
			{
				if (Thread.CurrentThread == this._monitorThread)
				{
					this._running = false;
					return;
				}
				this._inputQueue.Add(WebsocketWrapper.WebsocketMonitor.EndThreadEvent.Instance);
				this._persistent.AddEvent("[Monitor::Stop] thread.Join");
				this._monitorThread.Join();
			}

			private void OnActivity()
			{
				this._lastActivityTime = Utils.CurrentTimeMS();
			}

			/// <summary>
			/// After connecting, the loop waits up to 5 s for an event and runs CheckConnection
			/// whenever none arrives. It ends when a handler returns false or _running is cleared.
			/// </summary>
			private void Run()
			{
				this._persistent.AddEvent("[Monitor::Run] started");
				bool opened;
				try
				{
					opened = this._wrapper.OpenWithRetry();
				}
				catch (Exception ex)
				{
					// The connect task is set from this thread, so OpenAsync callers see the
					// result or failure of the first connect. The monitor stops running first, so
					// a caller's next OpenAsync starts a new one.
					this._running = false;
					this._connectTask.SetException(Exceptions.Cleanup(ex));
					this._connectTask = null;
					return;
				}
				// A failed first connect leaves the monitor not running, so the next OpenAsync
				// replaces it.
				this._running = opened;
				this._connectTask.SetResult(opened);
				this._connectTask = null;
				if (!opened)
				{
					return;
				}
				// A heartbeat goes out right after connecting. It does not set
				// _lastHeartbeatSendTime, so it is not timed as an unanswered heartbeat.
				this._wrapper.SendHeartbeat();
				while (this._running)
				{
					EventArgs ev;
					if (this._inputQueue.TryTake(out ev, 5000))
					{
						if (!this.HandleNetworkEvent(ev))
						{
							break;
						}
					}
					else if (!this.CheckConnection())
					{
						break;
					}
				}
				this._running = false;
			}

			/// <summary>
			/// Returning false ends the monitor loop. Data and heartbeats refresh activity and
			/// clear the outstanding-heartbeat mark. Errors always reopen, closes either end the
			/// session or reopen, the end event stops the loop, and any other event type is
			/// ignored.
			/// </summary>
			private bool HandleNetworkEvent(EventArgs eventArgs)
			{
				if (eventArgs is WebsocketWrapper.WebsocketMonitor.DataReceivedEventArgs)
				{
					this.OnActivity();
					if (this._lastHeartbeatSendTime > 0L)
					{
						this._lastHeartbeatSendTime = 0L;
					}
				}
				else if (eventArgs is WebsocketWrapper.WebsocketMonitor.HeartbeatEvent)
				{
					this.OnActivity();
					this._lastHeartbeatSendTime = 0L;
				}
				else
				{
					ErrorEventArgs e = eventArgs as ErrorEventArgs;
					if (e != null)
					{
						this._wrapper._logger.Log("Websocket monitor attempting to reopening connection due to network error");
						this._incrementMetric("net.ws.error.rx.reopen", e.GetException()?.Message ?? "");
						if (!this.ReopenConnection())
						{
							return false;
						}
					}
					else
					{
						WebsocketWrapper.WebsocketMonitor.ClosedEventArgs closed = eventArgs as WebsocketWrapper.WebsocketMonitor.ClosedEventArgs;
						if (closed != null)
						{
							WebSocketCloseStatus code = closed.Code;
							// The three custom codes and PolicyViolation map to rationales that
							// end the session. Any other code, for example NormalClosure, yields
							// None and leads to a reopen.
							DisconnectRationale rationale = ((code == WebsocketWrapper.WebSocketCloseStatus_DoubleLogin) ? DisconnectRationale.LoggedInOnMultipleClients : ((code == WebsocketWrapper.WebSocketCloseStatus_BadAuth) ? DisconnectRationale.BadAuth : ((code == WebsocketWrapper.WebSocketCloseStatus_PlayerBooted) ? DisconnectRationale.BootedByAdmin : ((code == WebSocketCloseStatus.PolicyViolation) ? DisconnectRationale.PolicyViolation : DisconnectRationale.None))));
							if (rationale != DisconnectRationale.None)
							{
								this._incrementMetric("net.ws.closed.disconnect", rationale.ToString());
								this._wrapper.OnClosedByRemote(rationale).Wait();
								return false;
							}
							this._wrapper._logger.Log(string.Format("Websocket monitor reopening connection due to closed socket: {0} : {1}", closed.Code, closed.Reason));
							this._incrementMetric("net.ws.closed.reopen", string.Format("{0} : {1}", closed.Code, closed.Reason));
							// Closes wait a second before reopening; errors do not.
							Thread.Sleep(1000);
							if (!this.ReopenConnection())
							{
								return false;
							}
						}
						else if (eventArgs is WebsocketWrapper.WebsocketMonitor.EndThreadEvent)
						{
							return false;
						}
					}
				}
				return true;
			}

			/// <summary>
			/// First, a heartbeat sent more than HeartbeatTimeout ago with no data since forces a
			/// reopen. Second, with no heartbeat outstanding and InactivityHeartbeat reached, a
			/// heartbeat is sent. For example, with 30 s and 10 s, a silent link gets a heartbeat
			/// after about 30 s and is reopened on a poll more than 10 s later, up to 5 s late
			/// because of the poll interval.
			/// </summary>
			private bool CheckConnection()
			{
				long now = Utils.CurrentTimeMS();
				if (this._lastHeartbeatSendTime > 0L && now - this._lastHeartbeatSendTime > this._wrapper._settings.HeartbeatTimeout.TotalMilliseconds)
				{
					this._wrapper._logger.Log("Websocket monitor reopening connection due to unanswered heartbeat");
					this._incrementMetric("net.ws.heartbeat.lost.reopen", string.Format("For {0}ms", now - this._lastHeartbeatSendTime));
					return this.ReopenConnection();
				}
				long idle = now - this._lastActivityTime;
				if (this._lastHeartbeatSendTime == 0L && idle >= this._wrapper._settings.InactivityHeartbeat.TotalMilliseconds)
				{
					// With StifleHeartbeat set, nothing is sent but the time is still marked, so
					// the timeout check still fires if the server stays silent.
					if (!this._wrapper._settings.StifleHeartbeat)
					{
						this._wrapper.SendHeartbeat();
					}
					this._lastHeartbeatSendTime = Utils.CurrentTimeMS();
				}
				return true;
			}

			/// <summary>
			/// These entry points run on socket callback threads and only enqueue;
			/// BlockingCollection.Add is thread-safe.
			/// </summary>
			public void OnWebsocketHeartbeat()
			{
				this._inputQueue.Add(WebsocketWrapper.WebsocketMonitor.HeartbeatEvent.Instance);
			}

			public void OnWebsocketData(WebsocketWrapper.WebsocketMonitor.DataReceivedEventArgs e)
			{
				this._inputQueue.Add(e);
			}

			public void OnWebsocketError(ErrorEventArgs e)
			{
				this._inputQueue.Add(e);
			}

			public void OnWebsocketClosed(WebsocketWrapper.WebsocketMonitor.ClosedEventArgs e)
			{
				this._inputQueue.Add(e);
			}

			/// <summary>
			/// The Reconnecting status goes out first and the timers are reset so no check fires
			/// against the old socket. The old socket is fully cleaned up before any new attempt. A
			/// failure, including a thrown exception, is logged and returns false, which ends the
			/// loop; OpenWithRetry has already reported ReconnectFailed by then.
			/// </summary>
			private bool ReopenConnection()
			{
				this._persistent.AddEvent("[Monitor::ReopenConnection]");
				try
				{
					this._wrapper._onNetworkStatusChange?.Invoke(NetworkStatus.Reconnecting);
				}
				catch (Exception ex)
				{
					this._wrapper._logger.Error(string.Format("Exception in OnNetworkStatusChange callback: {0}", ex));
				}
				this._lastHeartbeatSendTime = 0L;
				this._lastActivityTime = 0L;
				this._wrapper.CleanupWebsocket().Wait();
				EventArgs eventArgs;
				// Events queued by the old socket are discarded so they are not handled against
				// the new connection.
				while (this._inputQueue.TryTake(out eventArgs))
				{
				}
				bool reopened = false;
				try
				{
					reopened = this._wrapper.OpenWithRetry();
				}
				catch (Exception reopenException)
				{
					this._wrapper._logger.Error("Unable to reopen websocket connection: " + Exceptions.Summarize(reopenException));
				}
				if (reopened)
				{
					this._lastActivityTime = Utils.CurrentTimeMS();
					return true;
				}
				return false;
			}

			private readonly WebsocketWrapper _wrapper;

			private readonly WebsocketPersistent _persistent;

			private readonly Thread _monitorThread;

			/// <summary>
			/// Carries data, heartbeat, error, close and end events from other threads to the
			/// monitor thread.
			/// </summary>
			private readonly BlockingCollection<EventArgs> _inputQueue;

			private bool _running;

			private long _lastActivityTime;

			/// <summary>
			/// Zero means no heartbeat is awaiting an answer.
			/// </summary>
			private long _lastHeartbeatSendTime;

			/// <summary>
			/// Non-null only between Start and the first connect result in Run.
			/// </summary>
			private TaskCompletionSource<bool> _connectTask;

			private readonly Action<string, string> _incrementMetric;

			/// <summary>
			/// Carries no data, so one shared instance serves every notification.
			/// </summary>
			public class DataReceivedEventArgs : EventArgs
			{
				public static readonly WebsocketWrapper.WebsocketMonitor.DataReceivedEventArgs Instance = new WebsocketWrapper.WebsocketMonitor.DataReceivedEventArgs();
			}

			/// <summary>
			/// Holds the status and reason of a close so HandleNetworkEvent can choose between
			/// ending the session and reopening.
			/// </summary>
			public class ClosedEventArgs : EventArgs
			{
				public ClosedEventArgs(WebSocketCloseStatus code, string reason)
				{
					this.Code = code;
					this.Reason = reason;
				}

				public readonly WebSocketCloseStatus Code;

				public readonly string Reason;
			}

			private class EndThreadEvent : EventArgs
			{
				public static readonly WebsocketWrapper.WebsocketMonitor.EndThreadEvent Instance = new WebsocketWrapper.WebsocketMonitor.EndThreadEvent();
			}

			private class HeartbeatEvent : EventArgs
			{
				public static readonly WebsocketWrapper.WebsocketMonitor.HeartbeatEvent Instance = new WebsocketWrapper.WebsocketMonitor.HeartbeatEvent();
			}
		}
	}
}
