/// <summary>
/// The four sides of a screen or display area.
/// </summary>
internal enum ScreenEdge
{
    Left,
    Top,
    Right,
    Bottom,
}
