/// <summary>
/// Product editions; the enum defines a single value.
/// </summary>
internal enum ProductEdition
{
    QuataTor,
}
