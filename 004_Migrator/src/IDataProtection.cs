internal interface IDataProtection
{
    string Protect(string clear);

    string Unprotect(string encrypted);

    /// <summary>
    /// Unlike Unprotect, this accepts null and may return null.
    /// </summary>
    string? TryUnprotect(string? encrypted);
}
