/// <summary>
/// License levels; Professional is the single defined value.
/// </summary>
internal enum LicenseTier
{
    Professional,
}
