/// <summary>
/// Where a pasted shape goes relative to the insertion point: centred on it, or with its top left
/// corner there. A drop (a point on the slide) and a double-click (the shape's saved position) both
/// place the top left corner.
/// </summary>
internal enum PastePlacement
{
    Center,
    TopLeft,
    RelativeToSlide = TopLeft,
    RelativeToDocumentWindow = TopLeft
}
