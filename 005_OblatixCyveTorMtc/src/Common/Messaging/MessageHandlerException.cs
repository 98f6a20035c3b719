using System;
using System.Runtime.Serialization;

namespace Oblatix.CyveTor.Common.Messaging
{
	/// <summary>
	/// An error that the other side of a message connection sent back while handling a request.
	/// </summary>
	public class MessageHandlerException : Exception
	{
		public ExceptionInfo ExceptionInfo { get; }

		public MessageHandlerException(ExceptionInfo exceptionInfo) : base(exceptionInfo.Message)
		{
			ExceptionInfo = exceptionInfo;
		}
	}

	[DataContract]
	public class ExceptionInfo
	{
		[DataMember]
		public string Message { get; set; }
	}

	/// <summary>
	/// A request answered by a stream of <typeparamref name="TResponse"/> messages.
	/// </summary>
	public interface IEnumerableRequest<TResponse>
	{
	}
}
