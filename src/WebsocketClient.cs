/*
 * Wraps a ClientWebSocket as a reconnectable client that reports everything through the OnOpen,
 * OnClose, OnData and OnError events. OpenAsync replaces the socket, connects with a timeout and,
 * once connected, raises OnOpen and starts a dedicated receive thread. That thread reassembles
 * fragmented frames into a pooled buffer per message and passes each non-empty message to OnData;
 * a close frame closes the socket and then raises OnClose. The _clientClosed flag, set by
 * CloseAsync, tells the receive thread and the close handler that a shutdown was requested
 * locally, so their errors and callbacks are suppressed. Lifecycle steps are recorded in the
 * shared WebsocketPersistent event log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using ClientNetworking.Util;

namespace ClientNetworking
{
	/// <summary>
	/// Platform-agnostic websocket client abstraction.
	/// </summary>
	internal sealed class WebsocketClient : IDisposable
	{
		// keep in mind in .net Framework we can never REopen the socket, we have to create a new one
		private ClientWebSocket _socket = new ClientWebSocket();
		private readonly Uri _uri;
		private readonly IEnumerable<KeyValuePair<string, string>> _customHeaders;
		private readonly WebsocketPersistent _persistent;
		private readonly IClientLogger _logger;
		/// <summary>
		/// Set by CloseAsync and cleared by OpenAsync; volatile because the receive thread reads
		/// it.
		/// </summary>
		private volatile bool _clientClosed;
		private Thread _receiveThread;

		public WebsocketClient(Uri websocketUrl, WebsocketPersistent persistent,
			IEnumerable<KeyValuePair<string, string>> customHeaders = null, IClientLogger logger = null)
		{
			_uri = websocketUrl;
			_customHeaders = customHeaders;
			_logger = logger;
			_persistent = persistent;
			_clientClosed = false;

			string scheme = _uri.Scheme;
			if (!scheme.Equals("ws") && !scheme.Equals("wss"))
				throw new ArgumentException("Unsupported protocol: " + scheme);
			_persistent.AddEvent("[Socket] constructed");
		}

		public delegate void WebSocketDataEventHandler(ReusableBuffer dataBuffer);
		public delegate void WebSocketCloseEventHandler(WebSocketCloseStatus closeCode, string reason);
		public delegate void WebSocketErrorEventHandler(Exception ex);
		public delegate void WebSocketOpenEventHandler();

		public event WebSocketOpenEventHandler OnOpen;
		public event WebSocketCloseEventHandler OnClose;
		public event WebSocketDataEventHandler OnData;
		public event WebSocketErrorEventHandler OnError;

		public Task<bool> OpenAsync(TimeSpan timeout)
		{
			var openTask = new TaskCompletionSource<bool>();
			_persistent.AddEvent("[Socket::OpenAsync]");

			try
			{
				// A closed ClientWebSocket cannot be reconnected, so every open builds a fresh
				// instance and disposes the previous one.
				_socket?.Dispose();
				_socket = new ClientWebSocket();
				_clientClosed = false;

				if (_customHeaders != null)
				{
					foreach (KeyValuePair<string, string> kv in _customHeaders)
					{
						_socket.Options.SetRequestHeader(kv.Key, kv.Value);
					}
				}

				var tokenSource = new CancellationTokenSource();
				// The timeout becomes whole milliseconds, e.g. 5 seconds gives 5000; when it
				// elapses the token cancels ConnectAsync.
				tokenSource.CancelAfter((int) timeout.TotalMilliseconds);

				_socket.ConnectAsync(_uri, tokenSource.Token).ContinueWith(result =>
				{
					tokenSource.Dispose();
					if (result.Status == TaskStatus.Faulted)
					{
						_persistent.AddEvent("[Socket::OpenAsync] exception in connectTask " + result.Exception.Message);
						OnConnectionException(result.Exception);
						// Faults the returned task, so awaiting callers get the exception rather
						// than false; OnError and OnClose have already run.
						openTask.SetException(result.Exception);
					}
					else if (result.Status != TaskStatus.RanToCompletion)
					{
						// Any other non-completed status, such as a cancellation from the timeout,
						// resolves the open as false without raising OnError or OnClose.
						_persistent.AddEvent($"[Socket::OpenAsync] incomplete, status: {result.Status}");
						_logger.Log($"Websocket connect didn't complete. Status: {result.Status}");
						openTask.SetResult(false);
					}
					else
					{
						try
						{
							OnOpen?.Invoke();
							_persistent.AddEvent("[Socket::OpenAsync] OnOpen completed");
						}
						catch (Exception ex)
						{
							_persistent.AddEvent("[Socket::OpenAsync] exception on open: " + ex.Message);
							_logger.Log($"Exception in OnOpen: {ex}");
						}

						// The receive thread starts only after OnOpen has returned, even if it
						// threw, so handlers set up in OnOpen are ready before the first OnData.
						_receiveThread = new Thread(Receive);
						_receiveThread.Start();
						openTask.SetResult(true);
					}
				});
			}
			catch (Exception ex)
			{
				_persistent.AddEvent("[Socket::OpenAsync] exception " + ex.Message);
				// Synchronous failures, such as a bad header, raise the same callbacks but resolve
				// false instead of faulting.
				OnConnectionException(ex);
				openTask.SetResult(false);
			}

			return openTask.Task;
		}

		private void OnConnectionException(Exception ex)
		{
			ex = Exceptions.Cleanup(ex);
			_logger.Error("Exception connecting: " + ex.Message);
			_persistent.AddEvent("[Socket::OnConnectionException] " + ex.Message);

			// give client a chance to handle it
			try
			{
				OnError?.Invoke(ex);
			}
			catch (Exception hex)
			{
				_logger.Error($"Exception in OnError callback: {hex}");
			}

			try
			{
				// A failed connect is also reported as a close with EndpointUnavailable, so close
				// listeners see every failed attempt.
				OnClose?.Invoke(WebSocketCloseStatus.EndpointUnavailable, ex.Message);
			}
			catch (Exception hex)
			{
				_logger.Error($"Exception in OnClose callback: {hex}");
			}
		}

		/// <summary>
		/// A disposed client has a null socket and reports Closed.
		/// </summary>
		public WebSocketState State => _socket?.State ?? WebSocketState.Closed;

		public Task Send(ArraySegment<byte> bytes)
		{
			if (bytes.Count == 0)
			{
				_logger.Error("no bytes?");
				return Task.CompletedTask;
			}

			// Calls made while the socket is not open drop the message and return a completed task
			// instead of throwing.
			if (_socket.State != WebSocketState.Open)
			{
				_logger.Error("should not be sending because socket is closed");
				return Task.CompletedTask;
			}

			// Each call sends the whole segment as one binary message (endOfMessage true).
			return _socket.SendAsync(bytes, WebSocketMessageType.Binary, true, CancellationToken.None);
		}

		private void Receive()
		{
			// Use a hard-coded buffer size.
			var receiveSegment = new ArraySegment<byte>(new byte[8192]);

			try
			{
				// The loop ends once the socket leaves the Open state, including after CloseAsync.
				while (_socket.State == WebSocketState.Open)
				{
					// One pooled buffer per message, disposed when HandleData returns, so OnData
					// handlers must finish with it inside the callback.
					using (ReusableBuffer buffer = BufferPool.GetBuffer())
					{
						WebSocketReceiveResult result;
						// Reads repeat until EndOfMessage, appending each chunk; a 20000-byte
						// message arrives as 8192, 8192 and 3616 bytes.
						do
						{
							// for ClientWebsocket, ReceiveAsync throws an exception of websocket.Close is called
							Task<WebSocketReceiveResult> receiveTask = _socket.ReceiveAsync(receiveSegment, CancellationToken.None);
							receiveTask.Wait();

							if (receiveTask.Status != TaskStatus.RanToCompletion)
							{
								// A receive that stops because the client closed the socket ends
								// the thread quietly.
								if (_clientClosed)
								{
									return;
								}

								if (receiveTask.Exception != null)
								{
									throw receiveTask.Exception;
								}

								throw new WebSocketException("Receive operation didn't complete");
							}

							result = receiveTask.Result;

							if (result.Count > 0)
							{
								buffer.Stream.Write(receiveSegment.Array, receiveSegment.Offset, result.Count);
								if (_persistent.EnableVerboseLogging)
								{
									LogWithTime($"Websocket received {result.MessageType} with {result.Count} bytes; EOM: {result.EndOfMessage}");
								}
							}

						} while (!result.EndOfMessage);

						if (result.MessageType == WebSocketMessageType.Text || result.MessageType == WebSocketMessageType.Binary)
						{
							// An empty message, whatever its fragments, is not delivered.
							if (buffer.Length > 0)
							{
								// Rewinds so that OnData reads from the start of the message just
								// written.
								buffer.Rewind();
								HandleData(buffer);
							}
						}
						else if (result.MessageType == WebSocketMessageType.Close)
						{
							// After a close frame the loop stops; HandleClose finishes the
							// handshake and raises OnClose.
							HandleClose(result);
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Errors raised after CloseAsync are expected as the socket goes down and are not
				// reported.
				if (_clientClosed)
				{
					// don't log errors caused by closing, that is too noisy
					return;
				}

				// any error here could simply be caused by the thread running during close, so just warn
				_logger.Log("Exception in receive thread: " + Exceptions.Summarize(ex));
				try
				{
					OnError?.Invoke(ex);
				}
				catch (Exception ex2)
				{
					_logger.Error($"Exception in OnError callback: {ex2}");
				}
			}
		}

		private void HandleData(ReusableBuffer buffer)
		{
			try
			{
				// Handler exceptions are logged and swallowed so that one bad message does not end
				// the receive thread.
				OnData?.Invoke(buffer);
			}
			catch (Exception ex)
			{
				_logger.Error($"Exception handling socket data: {ex}");
			}
		}

		public void HandleClose(WebSocketReceiveResult result)
		{
			_logger.Error($"Websocket got closed result: {result.CloseStatus} {result.CloseStatusDescription}");
			// When the close was started locally, OnClose is not raised from here.
			if (_clientClosed)
			{
				_persistent.AddEvent("[Socket::HandleClose] _clientClosed so return;");
				return;
			}

			try
			{
				// OnClose runs only after the close handshake task finishes, whatever its outcome;
				// a missing status is reported as NormalClosure.
				CloseAsync().ContinueWith(task =>
				{
					_persistent.AddEvent("[Socket::HandleClose] CloseAsync invoking OnClose");
					OnClose?.Invoke(result.CloseStatus.GetValueOrDefault(WebSocketCloseStatus.NormalClosure),
						result.CloseStatusDescription);
				});
			}
			catch (Exception ex)
			{
				_logger.Error($"Exception handling socket close: {ex}");
			}
		}

		public Task CloseAsync()
		{
			// Set before closing so the receive thread, which fails once the socket shuts, exits
			// without raising OnError.
			_clientClosed = true;
			// Closing an already closed socket is skipped; State also treats a disposed socket as
			// Closed.
			if (State != WebSocketState.Closed)
			{
				_persistent.AddEvent("[Socket::CloseAsync] WebSocketCloseStatus.NormalClosure");
				return _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, String.Empty,
					CancellationToken.None);
			}
			_persistent.AddEvent("[Socket::CloseAsync] Task.CompletedTask");

			return Task.CompletedTask;
		}

		public void Dispose()
		{
			_persistent.AddEvent("[Socket::Dispose]");
			_socket?.Dispose();
			// Clearing the field makes State report Closed; OpenAsync builds a new socket when
			// called again.
			_socket = null;
		}

		public void DumpState()
		{
			// Headers appear as "key => value" pairs separated by commas; missing headers give an
			// empty list.
			var ch = String.Join(",", _customHeaders?.Select(kv => kv.Key + " => " + kv.Value) ?? Enumerable.Empty<string>());
			var dumpState =
				"WebsocketClient state: [[" +
				$"_uri: {_uri}, " +
				$"_clientClosed: {_clientClosed}, " +
				$"_receiveThread: [IsAlive({_receiveThread?.IsAlive}), ThreadState{_receiveThread?.ThreadState}], " +
				"_customHeaders: [" + ch + "] ]]";
			LogWithTime(dumpState);
		}

		private void LogWithTime(string msg)
		{
			// Uses local time, unlike the event log, whose timestamps come from
			// Utils.CurrentTimeMS.
			_logger.Log("[" + DateTime.Now.ToString(DateTimeFormatInfo.CurrentInfo.SortableDateTimePattern) + "] " + msg);
		}
	}
}
