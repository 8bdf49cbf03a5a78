/// <summary>
/// Version groups: versions one and two together, and version three.
/// </summary>
internal enum VersionGroup
{
    Version1and2,
    Version3,
}
