using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Common.Messaging
{
	public enum MessageKind : byte
	{
		Request = 1,
		Response,
		End,
		Error
	}

	/// <summary>
	/// One message on the tracker connection: a kind byte, a 4-byte length, then UTF-8 text made
	/// of the body's type name, a line break and the body as JSON.
	/// </summary>
	public class MessageFrame
	{
		public MessageKind Kind { get; private set; }
		public string TypeName { get; private set; }
		private string _body;

		public T Get<T>()
		{
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(_body)))
				return (T) new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
		}

		public static async Task WriteAsync(Stream stream, MessageKind kind, object body)
		{
			var json = new MemoryStream();
			if (body != null)
				new DataContractJsonSerializer(body.GetType()).WriteObject(json, body);
			var text = Encoding.UTF8.GetBytes(body?.GetType().FullName + "\n" + Encoding.UTF8.GetString(json.ToArray()));
			var frame = new byte[5 + text.Length];
			frame[0] = (byte) kind;
			BitConverter.GetBytes(text.Length).CopyTo(frame, 1);
			text.CopyTo(frame, 5);
			await stream.WriteAsync(frame, 0, frame.Length).ConfigureAwait(false);
			await stream.FlushAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Reads the next frame, or returns null when the other side closed the connection.
		/// </summary>
		public static async Task<MessageFrame> ReadAsync(Stream stream)
		{
			var header = await ReadBytesAsync(stream, 5).ConfigureAwait(false);
			if (header == null)
				return null;
			var text = Encoding.UTF8.GetString(await ReadBytesAsync(stream, BitConverter.ToInt32(header, 1)).ConfigureAwait(false)
				?? throw new EndOfStreamException());
			var separator = text.IndexOf('\n');
			return new MessageFrame
			{
				Kind = (MessageKind) header[0], TypeName = text.Substring(0, separator), _body = text.Substring(separator + 1)
			};
		}

		private static async Task<byte[]> ReadBytesAsync(Stream stream, int count)
		{
			var buffer = new byte[count];
			for (var read = 0; read < count;)
			{
				var n = await stream.ReadAsync(buffer, read, count - read).ConfigureAwait(false);
				if (n == 0)
					return null;
				read += n;
			}
			return buffer;
		}
	}
}
