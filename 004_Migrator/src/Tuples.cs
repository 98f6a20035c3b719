/// <summary>
/// Two small immutable holders group an index value with its changes, plus content in the Triple.
/// Each property is set once, in the constructor.
/// </summary>
internal sealed class Pair<T1, T2>
{
    public T1 Index { get; }
    public T2 Changes { get; }

    public Pair(T1 index, T2 changes)
    {
        Index = index;
        Changes = changes;
    }
}

internal sealed class Triple<T1, T2, T3>
{
    public T1 Index { get; }
    public T2 Changes { get; }
    public T3 Content { get; }

    public Triple(T1 index, T2 changes, T3 content)
    {
        Index = index;
        Changes = changes;
        Content = content;
    }
}
