/*
 * Client for the tracker's message connection. ConnectAsync resolves the "host:port" address and
 * retries a TCP connect until a deadline. EnumerateAsync then sends one request frame and reads
 * frames until End or another non-Response kind, an Error frame, a closed connection or a false
 * result from the callback. ConnectAsync must succeed first, since a null _client makes
 * EnumerateAsync throw. Cancellation closes the socket, and the resulting failure surfaces as
 * OperationCanceledException.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Common.Messaging
{
	/// <summary>
	/// Client side of the connection to the running tracker, over TCP at a "host:port" address.
	/// </summary>
	public class MessageClient
	{
		private readonly string _address;
		private TcpClient _client;

		public MessageClient(string address)
		{
			_address = address;
		}

		public bool IsConnected
		{
			// False before a successful connect and after Close.
			get { return _client?.Connected == true; }
		}

		/// <summary>
		/// Retries until the tracker accepts; throws <see cref="TimeoutException"/> when nothing
		/// answers within <paramref name="timeout"/>.
		/// </summary>
		public async Task ConnectAsync(TimeSpan timeout, CancellationToken cancellationToken)
		{
			var endPoint = ResolveEndPoint(_address);
			var deadline = DateTime.UtcNow + timeout;
			while (true)
			{
				cancellationToken.ThrowIfCancellationRequested();
				var client = new TcpClient(endPoint.AddressFamily);
				var connect = client.ConnectAsync(endPoint.Address, endPoint.Port);
				var remaining = deadline - DateTime.UtcNow;
				// Waits for the connect or the rest of the time budget, whichever ends first. With
				// a 5 second timeout, the first try waits up to 5 seconds. Cancellation ends the
				// delay early.
				var waited = await Task.WhenAny(connect, Task.Delay(remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero, cancellationToken)).ConfigureAwait(false);
				// A refused connection completes the connect task as faulted, not RanToCompletion,
				// so it falls through to a retry.
				if (waited == connect && connect.Status == TaskStatus.RanToCompletion)
				{
					_client = client;
					return;
				}
				// The failed socket is closed so that each retry starts with a fresh TcpClient.
				client.Close();
				cancellationToken.ThrowIfCancellationRequested();
				if (DateTime.UtcNow >= deadline)
					throw new TimeoutException("No answer from " + _address + " within " + timeout);
				// Waits 100 ms between tries so a refused port is not hammered in a tight loop.
				await Task.Delay(100, cancellationToken).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Sends the request and hands each streamed response to <paramref name="onResponse"/>
		/// until the other side ends the stream or <paramref name="onResponse"/> returns false.
		/// </summary>
		public async Task EnumerateAsync<TResponse>(IEnumerableRequest<TResponse> request,
			Func<TResponse, CancellationToken, Task<bool>> onResponse, CancellationToken cancellationToken)
		{
			var stream = _client.GetStream();
			// Closing the socket on cancellation unblocks a pending read, which then throws.
			using (cancellationToken.Register(Close))
			{
				try
				{
					await MessageFrame.WriteAsync(stream, MessageKind.Request, request).ConfigureAwait(false);
					while (true)
					{
						// A null frame means the tracker closed the connection before sending End.
						var frame = await MessageFrame.ReadAsync(stream).ConfigureAwait(false)
							?? throw new IOException("Connection closed by " + _address);
						if (frame.Kind == MessageKind.Error)
							throw new MessageHandlerException(frame.Get<ExceptionInfo>());
						// End, or any kind other than Response, ends the enumeration normally.
						if (frame.Kind != MessageKind.Response)
							return;
						if (!await onResponse(frame.Get<TResponse>(), cancellationToken).ConfigureAwait(false))
						{
							// Closes the connection so that the tracker's remaining responses are
							// not left unread on it.
							Close();
							return;
						}
					}
				}
				catch (Exception) when (cancellationToken.IsCancellationRequested)
				{
					// Any exception raised after cancellation, such as one from the closed socket,
					// is reported as cancellation.
					throw new OperationCanceledException(cancellationToken);
				}
			}
		}

		public Task DisconnectAsync(CancellationToken cancellationToken)
		{
			Close();
			return Task.FromResult(true);
		}

		private void Close()
		{
			_client?.Close();
		}

		public static IPEndPoint ResolveEndPoint(string address)
		{
			// The port is taken from after the last colon, so "localhost:47931" gives host
			// "localhost" and port 47931. An address without a colon makes Substring throw.
			var separator = address.LastIndexOf(':');
			var addresses = Dns.GetHostAddresses(address.Substring(0, separator));
			// Prefers an IPv4 address and falls back to the first address returned.
			return new IPEndPoint(addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0],
				int.Parse(address.Substring(separator + 1)));
		}
	}
}
