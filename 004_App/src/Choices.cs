/// <summary>Which of the three entry lists a PositionalRibbonModule edits.</summary>
internal enum ButtonPosition { Left, Center, Right }

internal enum LayoutChoice { First, Second, Third }

internal enum StyleChoice { First, Second, Third }

internal enum ShapeChoice { First, Second, Third, Fourth }

/// <summary>The corners of a shape's bounds.</summary>
internal enum Corner { Left_Top, Right_Top, Left_Bottom, Right_Bottom }

/// <summary>Base of the settings that compare by value.</summary>
internal abstract class EquatableBase
{
}
