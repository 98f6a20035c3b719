/*
 * Reads the SQL Server Compact database that the migrator copies from, and turns its tables into
 * Source objects for the migration steps. Each public method opens its own connection through
 * GetConnection, using the connection string built once in the constructor. It checks the
 * cancellation token right after opening, and the connection is disposed when the method or its
 * enumeration ends. Row-returning methods are iterators, so a query runs only when the caller
 * enumerates, and the connection stays open until enumeration finishes or the enumerator is
 * disposed. Single-value methods read one scalar, often a JSON document, and deserialize it with
 * the shared JsonSettings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.IO;
using Oblatix.CyveTor.Shared.Extensions;
using Oblatix.CyveTor.Shared.Database;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.PinnedTags;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using Newtonsoft.Json;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
	public partial class SourceDatabaseReader
	{
		#region Fields

		/// <summary>
		/// Set once by the constructor and never changed, so every connection this reader opens
		/// uses the same file, password and options.
		/// </summary>
		readonly string connectionString;

		#endregion

		#region Constructors

		public SourceDatabaseReader(string databasePath, string databasePassword)
		{
			// The password is wrapped in single quotes with each inner quote doubled, so a quote
			// stays part of the value: for ab'c the string ends with ;Password='ab''c'. A null or
			// empty password adds no Password part at all. Pooling=false means disposed
			// connections are not kept in a pool.
			connectionString = string.Concat("Data Source=",
			                                 databasePath,
			                                 ";Pooling=false;Max Buffer Size=65536",
			                                 string.IsNullOrEmpty(
				                                 databasePassword)
				                                 ? string.Empty
				                                 : string.Concat(";Password='", databasePassword.Replace("'", "''"), "'"));
		}

		#endregion

		#region Methods

		/// <summary>
		/// Runs at once, unlike the iterator methods. Returns null when the table gives no row or a
		/// NULL Data. Otherwise the JSON of the single row taken by TOP (1) is deserialized with
		/// the shared settings.
		/// </summary>
		public SourceDatabaseSettings GetDatabaseSettings(CancellationToken cancellationToken)
		{
			using (Profiler.Create("Getting database settings."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					var query = "SELECT TOP (1) Data FROM DatabaseSettings";
					string jsonData = connection.ExecuteScalar<string>(query);
					return jsonData != null
						? JsonConvert.DeserializeObject<SourceDatabaseSettings>(jsonData, JsonSettings.GetSettings())
						: null;
				}
			}
		}

		/// <summary>
		/// Lazy: no connection is opened until enumeration starts. Cancellation is checked once
		/// before the query, and every row after that is yielded without a further check.
		/// </summary>
		public IEnumerable<SourceTimeline> GetTimelines(CancellationToken cancellationToken)
		{
			using (Profiler.Create("Getting timelines."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					var query = "SELECT Id, ShortKey, ActivityType, [Name] FROM Timelines";
					foreach (var r in connection.ExecuteReader(query))
					{
						yield return new SourceTimeline(r["Id"].To<int>(),
						                                r["ShortKey"].To<string>(),
						                                r["ActivityType"].To<int>(),
						                                r["Name"].To<string>());
					}
				}
			}
		}

		public IEnumerable<SourceFolder> GetFolders(int timelineId, CancellationToken cancellationToken)
		{
			string query = "SELECT Id, ShortKey, [Name] FROM Folders WHERE TimelineId = @TimelineId";

			using (Profiler.Create("Getting folders."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					foreach (var folder in connection.ExecuteReader(query, new KeyValuePair<string, object>("TimelineId", timelineId)))
					{
						// Checked before each row. A cancellation thrown here leaves the foreach
						// through the using blocks, so the connection is disposed even though
						// enumeration stopped early.
						cancellationToken.ThrowIfCancellationRequested();

						yield return new SourceFolder(folder["Id"].To<int>(),
						                              folder["Name"].To<string>(),
						                              0,
						                              folder["ShortKey"].To<string>());
					}
				}
			}
		}

		/// <summary>
		/// The query keeps the %CLAUSE% marker and is handed with folderIds to
		/// ExecuteInClauseReader. There is no ORDER BY, so folders come back in whatever order the
		/// engine returns.
		/// </summary>
		public IEnumerable<SourceFolder> GetFolders(int[] folderIds, CancellationToken cancellationToken)
		{
			string query = "SELECT Id, ShortKey, [Name] FROM Folders WHERE Id IN (%CLAUSE%)";

			using (Profiler.Create("Getting folders by Ids."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					foreach (var reader in connection.ExecuteInClauseReader(query, folderIds))
					{
						cancellationToken.ThrowIfCancellationRequested();

						yield return new SourceFolder(reader["Id"].To<int>(),
						                              reader["Name"].To<string>(),
						                              0,
						                              reader["ShortKey"].To<string>());
					}
				}
			}
		}

		public IEnumerable<SourceFolder> GetFolders(string[] folderKeys, CancellationToken cancellationToken)
		{
			// Because this method is an iterator, the check does not run at the call itself.
			// ArgumentNullException is thrown on the first MoveNext, before any connection is
			// opened.
			if (folderKeys == null)
			{
				throw new ArgumentNullException("folderKeys");
			}

			string query = "SELECT Id, ShortKey, [Name] FROM Folders WHERE ShortKey IN (%CLAUSE%)";

			using (Profiler.Create("Getting folders by Keys."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					foreach (var reader in connection.ExecuteInClauseReader(query, folderKeys))
					{
						cancellationToken.ThrowIfCancellationRequested();

						yield return new SourceFolder(reader["Id"].To<int>(),
						                              reader["Name"].To<string>(),
						                              0,
						                              reader["ShortKey"].To<string>());
					}
				}
			}
		}

		/// <summary>
		/// Rows are ordered by Id. ShortKey fills two argument slots of SourceGroup, and FolderId
		/// is the only column read as a nullable int. Every other slot gets a fixed 0, null or
		/// false, so only Id, ShortKey and FolderId come from the row.
		/// </summary>
		public IEnumerable<SourceGroup> GetGroups(int[] groupIds, CancellationToken cancellationToken)
		{
			string query = "SELECT Id, ShortKey, FolderId, TimelineId, [Timestamp] FROM ActivityGroups WHERE Id IN (%CLAUSE%) ORDER BY Id ASC";

			using (Profiler.Create("Getting groups by Ids."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					foreach (var reader in connection.ExecuteInClauseReader(query, groupIds))
					{
						cancellationToken.ThrowIfCancellationRequested();

						yield return new SourceGroup(reader["Id"].To<int>(),
						                             reader["ShortKey"].To<string>(),
						                             0, null, null,
						                             reader["FolderId"].To<int?>(),
						                             null,
						                             reader["ShortKey"].To<string>(),
						                             false, false);
					}
				}
			}
		}

		/// <summary>
		/// Same mapping as the Id overload, but with no ORDER BY, so groups arrive in the engine's
		/// order rather than by Id.
		/// </summary>
		public IEnumerable<SourceGroup> GetGroups(string[] groupKeys, CancellationToken cancellationToken)
		{
			string query = "SELECT Id, ShortKey, FolderId, TimelineId, [Timestamp] FROM ActivityGroups WHERE ShortKey IN (%CLAUSE%)";

			using (Profiler.Create("Getting groups by Keys."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					foreach (var reader in connection.ExecuteInClauseReader(query, groupKeys))
					{
						cancellationToken.ThrowIfCancellationRequested();

						yield return new SourceGroup(reader["Id"].To<int>(),
						                             reader["ShortKey"].To<string>(),
						                             0, null, null,
						                             reader["FolderId"].To<int?>(),
						                             null,
						                             reader["ShortKey"].To<string>(),
						                             false, false);
					}
				}
			}
		}

		/// <summary>
		/// GroupBy reads every returned row on the first MoveNext before yielding anything. It then
		/// gives one list per distinct Id, in order of first appearance, keeping row order inside
		/// each list. Rows (5, group 10), (5, group 11) and (7, group 12) become list 5 with [10,
		/// 11], then list 7 with [12]. ORDER BY Id makes the lists come out ascending.
		/// </summary>
		public IEnumerable<SourceGroupList> GetGroupLists(int[] groupListIds, CancellationToken cancellationToken)
		{
			string query = "SELECT Id, ActivityGroupId, TimelineId FROM ActivityGroupLists WHERE Id IN (%CLAUSE%) ORDER BY Id ASC";

			using (Profiler.Create("Getting group lists by Ids."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					// Each row holds one group of a list, so the rows of one Id make one list.
					foreach (var rows in connection.ExecuteInClauseReader(query, groupListIds).GroupBy(reader => reader["Id"].To<int>()))
					{
						// Checked once per list, not per row, because all rows were already read
						// when the first group was formed.
						cancellationToken.ThrowIfCancellationRequested();

						// Only the list Id and its member group ids come from the database; the
						// second and third slots are always false and null.
						yield return new SourceGroupList(rows.Key,
						                                 false,
						                                 null,
						                                 rows.Select(reader => reader["ActivityGroupId"].To<int>()).ToArray());
					}
				}
			}
		}

		/// <summary>
		/// Runs at once and gives 0 when the timeline has no activities. It counts the same rows
		/// that GetActivities yields for that timeline id.
		/// </summary>
		public int CountActivities(int timelineId, CancellationToken cancellationToken)
		{
			using (Profiler.Create("Gettings count of activities from source."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					string query = "SELECT COUNT(1) FROM Activities WHERE TimelineId = @TimelineId";
					return connection.ExecuteScalar<int>(query, new KeyValuePair<string, object>("TimelineId", timelineId));
				}
			}
		}

		/// <summary>
		/// Rows are sorted by ascending Timestamp, so callers receive each timeline's activities in
		/// time order.
		/// </summary>
		public IEnumerable<SourceActivity> GetActivities(int timelineId, CancellationToken cancellationToken)
		{
			using (Profiler.Create("Getting activities."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					var query =
						"SELECT Id, ShortKey, Timestamp, Duration, [Group], ParentActivity, UserEditTime, CreationTime, LastActivityTime, Tags " +
						"FROM Activities " +
						"WHERE TimelineId = @TimelineId ORDER BY Timestamp ASC";
					foreach (var activity in connection.ExecuteReader(query, new KeyValuePair<string, object>("TimelineId", timelineId)))
					{
						cancellationToken.ThrowIfCancellationRequested();

						// The activity runs from Timestamp for Duration; Tags holds its text data.
						var start = new DateTimeOffset(activity["Timestamp"].To<DateTime>());
						// The end is start plus Duration under the same offset: a 09:00 start with
						// a 01:30 duration ends at 10:30. The fourth argument is always null.
						yield return new SourceActivity(activity["Id"].To<int>(),
						                                activity["ShortKey"].To<string>(),
						                                activity["Group"].To<int?>(),
						                                null,
						                                start,
						                                start + activity["Duration"].To<TimeSpan>(),
						                                activity["Tags"].To<string>());
					}
				}
			}
		}

		/// <summary>
		/// Runs no query at all. It only opens and disposes a connection with the stored string,
		/// and then checks cancellation. Any exception raised while getting the connection goes
		/// straight to the caller.
		/// </summary>
		public void AssertPassword(CancellationToken cancellationToken)
		{
			using (SqlCeConnection connection = this.GetConnection(cancellationToken))
			{
				cancellationToken.ThrowIfCancellationRequested();
			}
		}

		/// <summary>
		/// Each stats column is passed on as the raw string from the database; nothing here parses
		/// it. Rows are ordered by Id.
		/// </summary>
		public IEnumerable<SourceDbGroupStatistics> GetGroupStatistics(CancellationToken cancellationToken)
		{
			using (Profiler.Create("Getting group statistics."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					var query = "SELECT Id, DailyStats, YearStats, MonthStats, WeekStats FROM GroupStatistics ORDER BY Id ASC;";
					foreach (var reader in connection.ExecuteReader(query))
					{
						cancellationToken.ThrowIfCancellationRequested();

						yield return new SourceDbGroupStatistics
						{
							Id = reader["Id"].To<int>(),
							DailyStats = reader["DailyStats"].To<string>(),
							YearStats = reader["YearStats"].To<string>(),
							MonthStats = reader["MonthStats"].To<string>(),
							WeekStats = reader["WeekStats"].To<string>()
						};
					}
				}
			}
		}

		/// <summary>
		/// Column and property names differ: TopDaily goes to DailyStats, TopMonthly to
		/// MonthlyStats, TopWeekly to WeeklyStats and TopYearly to YearStats. LatestAvailable and
		/// Type are copied as they are, and the query has no ORDER BY.
		/// </summary>
		public IEnumerable<SourceDbTopStatistics> GetTopStatistics(CancellationToken cancellationToken)
		{
			using (Profiler.Create("Getting top statistics."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					var query = "SELECT Id, Type, TopDaily, TopMonthly, TopWeekly, TopYearly, LatestAvailable FROM TopStatistics;";
					foreach (var reader in connection.ExecuteReader(query))
					{
						cancellationToken.ThrowIfCancellationRequested();

						yield return new SourceDbTopStatistics
						{
							Id = reader["Id"].To<int>(),
							Type = reader["Type"].To<int>(),
							DailyStats = reader["TopDaily"].To<string>(),
							YearStats = reader["TopYearly"].To<string>(),
							MonthlyStats = reader["TopMonthly"].To<string>(),
							WeeklyStats = reader["TopWeekly"].To<string>(),
							LatestAvailable = reader["LatestAvailable"].To<string>()
						};
					}
				}
			}
		}

		/// <summary>
		/// Id is read as long here, unlike the int ids of GroupStatistics and Statistics. Groups is
		/// handed on as an unparsed string.
		/// </summary>
		public IEnumerable<SourceDbGroupStatisticsGroup> GetGroupStatisticsGroup(CancellationToken cancellationToken)
		{
			using (Profiler.Create("Getting group statistics groups."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					var query = "SELECT Id, Name, Groups FROM GroupStatisticsGroups ORDER BY Id ASC;";
					foreach (var reader in connection.ExecuteReader(query))
					{
						cancellationToken.ThrowIfCancellationRequested();

						yield return new SourceDbGroupStatisticsGroup
						{
							Id = reader["Id"].To<long>(),
							Name = reader["Name"].To<string>(),
							Groups = reader["Groups"].To<string>()
						};
					}
				}
			}
		}

		/// <summary>
		/// Same columns as GetGroupStatistics plus an int Type, with no ORDER BY, so row order is
		/// not fixed.
		/// </summary>
		public IEnumerable<SourceDbStatistics> GetStatistics(CancellationToken cancellationToken)
		{
			using (Profiler.Create("Getting statistics."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					var query = "SELECT Id, Type, DailyStats, YearStats, MonthStats, WeekStats FROM Statistics;";
					foreach (var reader in connection.ExecuteReader(query))
					{
						cancellationToken.ThrowIfCancellationRequested();

						yield return new SourceDbStatistics
						{
							Id = reader["Id"].To<int>(),
							Type = reader["Type"].To<int>(),
							DailyStats = reader["DailyStats"].To<string>(),
							YearStats = reader["YearStats"].To<string>(),
							MonthStats = reader["MonthStats"].To<string>(),
							WeekStats = reader["WeekStats"].To<string>()
						};
					}
				}
			}
		}

		/// <summary>
		/// Mirrors GetGroupStatisticsGroup over the StatisticsGroups table, also with long ids and
		/// rows ordered by Id.
		/// </summary>
		public IEnumerable<SourceDbStatisticsGroup> GetStatisticsGroups(CancellationToken cancellationToken)
		{
			using (Profiler.Create("Getting statistics groups."))
			{
				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();

					var query = "SELECT Id, Name, Groups FROM StatisticsGroups ORDER BY Id ASC;";
					foreach (var reader in connection.ExecuteReader(query))
					{
						cancellationToken.ThrowIfCancellationRequested();

						yield return new SourceDbStatisticsGroup
						{
							Id = reader["Id"].To<long>(),
							Name = reader["Name"].To<string>(),
							Groups = reader["Groups"].To<string>()
						};
					}
				}
			}
		}

		/// <summary>
		/// The connection is disposed before the JSON is parsed, so it is not held open during
		/// deserialization. Returns null when the table gives no value. Otherwise the document's
		/// PinnedTags are copied into a new array.
		/// </summary>
		public SourcePinnedTag[] GetPinnedTags(CancellationToken cancellationToken)
		{
			using (Profiler.Create("Getting pinned tags"))
			{
				string json;

				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();
					json = connection.ExecuteScalar<string>("SELECT TOP (1) JsonData FROM PinnedTags");
				}

				return json == null
					? null
					: JsonConvert.DeserializeObject<SourcePinnedTagsDocument>(json, JsonSettings.GetSettings()).PinnedTags.ToArray();
			}
		}

		/// <summary>
		/// Same pattern as GetPinnedTags: read one JsonData value, close the connection, then
		/// deserialize the whole document. Returns null when nothing is stored.
		/// </summary>
		public SourceLastActiveTagController GetLastActiveTagController(CancellationToken cancellationToken)
		{
			using (Profiler.Create("Getting last active tag controller"))
			{
				string json;

				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();
					json = connection.ExecuteScalar<string>("SELECT TOP (1) JsonData FROM LastActiveTag");
				}

				return json == null
					? null
					: JsonConvert.DeserializeObject<SourceLastActiveTagController>(json, JsonSettings.GetSettings());
			}
		}

		/// <summary>
		/// Same single-value JSON read as GetLastActiveTagController, over the LastStopwatchTag
		/// table.
		/// </summary>
		public SourceLastStopwatchTag GetLastStopwatchTag(CancellationToken cancellationToken)
		{
			using (Profiler.Create("Getting last stopwatch tag"))
			{
				string json;

				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();
					json = connection.ExecuteScalar<string>("SELECT TOP (1) JsonData FROM LastStopwatchTag");
				}

				return json == null
					? null
					: JsonConvert.DeserializeObject<SourceLastStopwatchTag>(json, JsonSettings.GetSettings());
			}
		}

		/// <summary>
		/// Same single-value JSON read over the LastTimerDurations table. Returns null when the
		/// table has no row or a NULL JsonData.
		/// </summary>
		public SourceLastTimerDurations GetLastTimerDurations(CancellationToken cancellationToken)
		{
			using (Profiler.Create("Getting last timer durations"))
			{
				string json;

				using (SqlCeConnection connection = this.GetConnection(cancellationToken))
				{
					cancellationToken.ThrowIfCancellationRequested();
					json = connection.ExecuteScalar<string>("SELECT TOP (1) JsonData FROM LastTimerDurations");
				}

				return json == null
					? null
					: JsonConvert.DeserializeObject<SourceLastTimerDurations>(json, JsonSettings.GetSettings());
			}
		}

		#endregion
	}
}
