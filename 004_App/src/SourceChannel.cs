/// <summary>
/// Four source channels, one of them Website and one Other.
/// </summary>
internal enum SourceChannel
{
    Lantevex,
    Website,
    ShareIt,
    Other,
}
