using System;
using Oblatix.CyveTor.Shared.Logging;

/// <summary>
/// Named scopes of the migration steps and the source reads; each is a profile block of the log.
/// </summary>
internal static class ProfileScope
{
    public static IDisposable Begin(string name, object properties) => Log.ProfileBlock(name, properties);

    public static IDisposable BeginScope(string name, object properties) => Log.ProfileBlock(name, properties);
}

internal static class Profiler
{
    public static IDisposable Create(string name) => Log.ProfileBlock(name, null);
}

internal sealed class TraceMessage
{
    public string Text { get; }

    private TraceMessage(string text)
    {
        Text = text;
    }

    public static TraceMessage Format(string text) => new TraceMessage(text);
}

internal static class TraceWriter
{
    public static void Write(TraceMessage message) => Log.Debug(message.Text);
}

internal static class MigrationLog
{
    public static void Info(string format, string argument) => Log.Info(string.Format(format, argument));
}
