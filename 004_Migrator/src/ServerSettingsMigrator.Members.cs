using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;

// Members with hidden names, called by ServerSettingsMigrator and SettingsServerDto: each one does
// only what the types at its call sites show.
public class p
{
}

internal static class agu
{
    /// <summary>
    /// Each wrapper returns the reader's sequence as is.
    /// </summary>
    public static IEnumerable<SourceServer> fgo(SourceDatabaseReader reader, CancellationToken cancellationToken) => reader.GetServers(cancellationToken);
}

internal static class agv
{
    public static IEnumerable<SourceServerDocument> fgq(SourceDatabaseReader reader, CancellationToken cancellationToken) => reader.GetServerDocuments(cancellationToken);
}

internal static class agw
{
    public static IEnumerable<SourceTimelineShare> fgs(SourceDatabaseReader reader, CancellationToken cancellationToken) => reader.GetTimelineShares(cancellationToken);
}

internal static class ts
{
    public static IEnumerable<SourceTimeline> egl(SourceDatabaseReader reader, CancellationToken cancellationToken) => reader.GetTimelines(cancellationToken);
}

internal static class ahj
{
    /// <summary>
    /// This always gives 0, whatever server is passed.
    /// </summary>
    public static int fhs(SourceServer server) => 0;
}

internal static class ahx
{
    /// <summary>
    /// This always gives false.
    /// </summary>
    public static bool fiu(SourceServer server) => false;
}

internal static class agx
{
    /// <summary>
    /// The id is given as int?, as the other id members expect.
    /// </summary>
    public static int? fgu(SourceServer server) => server.Id;
}

internal static class aht
{
    public static int? fim(SourceServerDocument document) => document.ServerId;
}

internal static class ahu
{
    /// <summary>
    /// This always gives null, for every share.
    /// </summary>
    public static int? fio(SourceTimelineShare share) => null;
}

internal static class ahv
{
    public static long fiq(SourceTimelineShare share) => share.TimelineId;
}

internal static class sw
{
    public static long eet(SourceTimeline timeline) => timeline.TimelineId;
}

internal static class ahr
{
    /// <summary>
    /// Only Id and Timelines are filled. Each shared timeline becomes a timeline DTO holding only
    /// its TypeName as SchemaName.
    /// </summary>
    public static SettingsServerDto fii(SourceServer server, SourceServerDocument document, SourceTimeline[] sharedTimelines, bool isDefault, p reporter)
    {
        // The id uses the invariant culture, so 1234 becomes "1234" with no group separators.
        return new SettingsServerDto
        {
            Id = server.Id.ToString(CultureInfo.InvariantCulture),
            Timelines = sharedTimelines.Select(timeline => new SettingsServerTimelineDto { SchemaName = timeline.TypeName }).ToArray(),
        };
    }
}

internal static class ack
{
    public static Dictionary<int, string> exw(MigrationInfo migrationInfo) => migrationInfo.SourceServerIdToTargetServerIdMap;
}

internal static class tc
{
    public static string eff(SettingsServerDto dto) => dto.Id;
}

internal static class rh
{
    /// <summary>
    /// Value throws when the source id is null. The indexer overwrites an existing entry for that
    /// id.
    /// </summary>
    public static void ebp(Dictionary<int, string> map, int? sourceServerId, string targetServerId) => map[sourceServerId.Value] = targetServerId;
}

internal static class aic
{
    /// <summary>
    /// BiDictionary.Add throws when the name or the value is already present.
    /// </summary>
    public static void fje(Oblatix.CyveTor.Shared.BiDictionary<string, ApproveServerTagsType> map, string name, ApproveServerTagsType value) => map.Add(name, value);
}
