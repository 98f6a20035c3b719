/*
 * Converts the source database's servers into SettingsServerDto objects and picks a default
 * server. MigrateSettings loads servers, server documents and timeline shares into arrays, but
 * leaves timelines as a lazy sequence. ConvertServer then matches each server's document and
 * shares by the value agx.fgu gives for that server, and resolves each share to one timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Server;

internal static class ServerSettingsMigrator
{
    public static Tuple<int?, SettingsServerDto[]> MigrateSettings(SourceDatabaseReader reader, p reporter, MigrationInfo migrationInfo, CancellationToken cancellationToken)
    {
        SourceServer[] servers = agu.fgo(reader, cancellationToken).ToArray();
        SourceServerDocument[] documents = agv.fgq(reader, cancellationToken).ToArray();
        SourceTimelineShare[] timelineShares = agw.fgs(reader, cancellationToken).ToArray();
        IEnumerable<SourceTimeline> timelines = ts.egl(reader, cancellationToken);

        // With no servers there is no default, so the method returns a null key and an empty
        // array.
        if (!servers.Any())
        {
            return new Tuple<int?, SettingsServerDto[]>(null, new SettingsServerDto[0]);
        }

        // Takes the first server whose ahj.fhs value equals ConstantHelper.GetValue(3), or else
        // the first one for which ahx.fiu is true, or else the first server. First cannot throw
        // here because the array is non-empty.
        SourceServer defaultServer = servers.FirstOrDefault(server => (int)ahj.fhs(server) == ConstantHelper.GetValue(3))
            ?? servers.FirstOrDefault(server => ahx.fiu(server))
            ?? servers.First();

        return new Tuple<int?, SettingsServerDto[]>(
            agx.fgu(defaultServer),
            servers.Select(server => ConvertServer(server, defaultServer, documents, timelineShares, timelines, reporter, migrationInfo)).ToArray());
    }

    private static SettingsServerDto ConvertServer(SourceServer server, SourceServer defaultServer, SourceServerDocument[] documents, SourceTimelineShare[] timelineShares, IEnumerable<SourceTimeline> timelines, p reporter, MigrationInfo migrationInfo)
    {
        // If no document matches, document is null; if several match, the first one is used.
        SourceServerDocument document = documents.FirstOrDefault(d => aht.fim(d) == agx.fgu(server));
        IEnumerable<SourceTimelineShare> shares = timelineShares.Where(s => ahu.fio(s) == agx.fgu(server));
        SourceTimeline[] sharedTimelines = shares.Select(share => ConvertTimelineShare(share, timelines)).ToArray();
        SettingsServerDto dto = ahr.fii(server, document, sharedTimelines, ReferenceEquals(server, defaultServer), reporter);
        rh.ebp(ack.exw(migrationInfo), agx.fgu(server), tc.eff(dto));
        return dto;
    }

    private static SourceTimeline ConvertTimelineShare(SourceTimelineShare share, IEnumerable<SourceTimeline> timelines)
    {
        // Single throws if no timeline or more than one timeline matches the share. Each call
        // enumerates timelines again.
        return timelines.Single(timeline => ahv.fiq(share) == sw.eet(timeline));
    }
}
