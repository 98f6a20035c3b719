/// <summary>
/// Holds two independent, settable strings; both are null until assigned.
/// </summary>
internal class TextPair
{
    public string FirstText { get; set; }

    public string SecondText { get; set; }
}
