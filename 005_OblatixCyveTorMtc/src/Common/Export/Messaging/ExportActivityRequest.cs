/*
 * Message types for an activity export. The request is a data contract that MessageFrame
 * serializes to JSON and MessageClient.EnumerateAsync sends. Each ExportActivityProgress streamed
 * back is passed to the caller's callback in arrival order.
 */
using System.Runtime.Serialization;
using Oblatix.CyveTor.Common.Messaging;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

namespace Oblatix.CyveTor.Common.Export.Messaging
{
	/// <summary>
	/// Asks the tracker to write the activities of a local timeline to a file; dates are
	/// <see cref="Shared.Date"/> ints. The tracker answers with progress.
	/// </summary>
	[DataContract]
	public class ExportActivityRequest : IEnumerableRequest<ExportActivityProgress>
	{
		/// <summary>
		/// The setters are private, but [DataMember] lets DataContractJsonSerializer fill these
		/// properties on the receiving side.
		/// </summary>
		[DataMember] public string TimelineSchema { get; private set; }
		[DataMember] public string FileName { get; private set; }
		/// <summary>
		/// Nullable ints, so either date can be left out of the request.
		/// </summary>
		[DataMember] public int? FromDate { get; private set; }
		[DataMember] public int? ToDate { get; private set; }
		[DataMember] public ExportFileDelimiter FileDelimiter { get; private set; }
		[DataMember] public bool OrderAscending { get; private set; }
		[DataMember] public string QueryText { get; private set; }
		[DataMember] public bool ShowOvernightInactivity { get; private set; }
		[DataMember] public bool OpenFileAfterExport { get; private set; }

		public ExportActivityRequest(string timelineSchema, string fileName, int? fromDate, int? toDate,
			ExportFileDelimiter fileDelimiter, bool orderAscending, string queryText, bool showOvernightInactivity,
			bool openFileAfterExport)
		{
			TimelineSchema = timelineSchema;
			FileName = fileName;
			FromDate = fromDate;
			ToDate = toDate;
			FileDelimiter = fileDelimiter;
			OrderAscending = orderAscending;
			QueryText = queryText;
			ShowOvernightInactivity = showOvernightInactivity;
			OpenFileAfterExport = openFileAfterExport;
		}
	}

	/// <summary>
	/// One instance arrives per Response frame, and its public setters let the sender fill it.
	/// </summary>
	[DataContract]
	public class ExportActivityProgress
	{
		[DataMember] public int CurrentProgress { get; set; }
		[DataMember] public int MaximumProgress { get; set; }
	}
}
