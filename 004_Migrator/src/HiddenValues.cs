using System;

/// <summary>
/// Hidden strings of the program. Their text is not in the sources: a lookup gives back a
/// placeholder that names the id.
/// </summary>
internal static class ResourceLoader
{
    public static string LookupString(int id) => "#" + id;
}

/// <summary>
/// Hidden constants: each gives back its argument.
/// </summary>
internal static class ConstantHelper
{
    public static int GetValue(int value) => value;

    public static double GetScale(int value) => value;

    public static int dav(int value) => value;
}

internal static class DisposableHelper
{
    public static void dqh(object value) => (value as IDisposable)?.Dispose();
}

internal static class Exceptions
{
    public static Exception dpr() => new NotSupportedException();
}

internal static class ThreadIds
{
    public static int dpn() => Environment.CurrentManagedThreadId;
}

internal static class EnumeratorFactory
{
    public static CyveTor.Client.Win.Migrator.Commands.Migrate.Source.SourceDatabaseReader.FreshBooksDailyTimeEntryPerProjectSequence gow(int state) =>
        new CyveTor.Client.Win.Migrator.Commands.Migrate.Source.SourceDatabaseReader.FreshBooksDailyTimeEntryPerProjectSequence(state);
}
