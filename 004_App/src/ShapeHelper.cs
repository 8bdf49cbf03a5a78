/*
 * Static helpers that read and write text, fill, font, line and visibility on PowerPoint shapes
 * through COM interop. Each step down the object chain, such as TextFrame to TextRange or Fill to
 * ForeColor, is released in a finally block once its value has been read or written. Getters take
 * a fallback value returned whenever a link in the chain is missing, and setters silently do
 * nothing in that case. GetTextFont, GetTextColor, GetLineForeColor and FindNotesBodyShape hand a
 * live COM object back, and the shown callers release it after use.
 */
using System.Drawing;
using Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

internal static class ShapeHelper
{
    /// <summary>
    /// Returns the range's Name unless the range is an auto shape or Name throws
    /// NotImplementedException, in which case it returns null.
    /// </summary>
    public static string GetShapeName(PowerPoint.ShapeRange shapes)
    {
        if (shapes.Type != MsoShapeType.msoAutoShape)
        {
            try
            {
                return shapes.Name;
            }
            catch (System.NotImplementedException)
            {
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the shape's text trimmed, e.g. "  Tab 1 \r" becomes "Tab 1", or an empty string when
    /// there is no text frame or text range.
    /// </summary>
    public static string GetShapeText(PowerPoint.Shape shape)
    {
        if (shape.HasTextFrame == MsoTriState.msoTrue)
        {
            var textFrame = shape.TextFrame;
            if (textFrame != null)
            {
                try
                {
                    var tr = textFrame.TextRange;
                    if (tr != null)
                    {
                        try
                        {
                            return tr.Text.Trim();
                        }
                        finally
                        {
                            // The trimmed text is computed before this finally runs, so releasing
                            // the range does not affect the returned value.
                            ComHelper.ReleaseComObject(tr);
                        }
                    }
                }
                finally
                {
                    ComHelper.ReleaseComObject(textFrame);
                }
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Writes the text through the same TextFrame to TextRange chain as GetShapeText and does
    /// nothing for shapes without a text frame.
    /// </summary>
    public static void SetShapeText(PowerPoint.Shape shape, string text)
    {
        if (shape.HasTextFrame == MsoTriState.msoTrue)
        {
            var textFrame = shape.TextFrame;
            if (textFrame != null)
            {
                try
                {
                    var tr = textFrame.TextRange;
                    if (tr != null)
                    {
                        try
                        {
                            tr.Text = text;
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(tr);
                        }
                    }
                }
                finally
                {
                    ComHelper.ReleaseComObject(textFrame);
                }
            }
        }
    }

    /// <summary>
    /// Returns the fill's foreground colour only when it is stored as an RGB type; any other colour
    /// type, a null shape or a missing fill gives fallbackColor.
    /// </summary>
    public static Color GetFillColor(PowerPoint.Shape shape, Color fallbackColor)
    {
        if (shape != null)
        {
            var fillFormat = shape.Fill;
            if (fillFormat != null)
            {
                try
                {
                    var fillFormatForeColor = fillFormat.ForeColor;
                    if (fillFormatForeColor != null)
                    {
                        try
                        {
                            if (fillFormatForeColor.Type == MsoColorType.msoColorTypeRGB)
                            {
                                // OLE colours hold blue in the high byte and red in the low byte;
                                // ColorTranslator.FromOle(255) yields pure red.
                                return ColorTranslator.FromOle(fillFormatForeColor.RGB);
                            }
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(fillFormatForeColor);
                        }
                    }
                }
                finally
                {
                    ComHelper.ReleaseComObject(fillFormat);
                }
            }
        }

        return fallbackColor;
    }

    /// <summary>
    /// Writes the fill's foreground colour as an OLE value and ignores a null shape or a missing
    /// fill or colour object.
    /// </summary>
    public static void SetFillColor(PowerPoint.Shape shape, Color value)
    {
        if (shape != null)
        {
            var fillFormat = shape.Fill;
            if (fillFormat != null)
            {
                try
                {
                    var fillFormatForeColor = fillFormat.ForeColor;
                    if (fillFormatForeColor != null)
                    {
                        try
                        {
                            fillFormatForeColor.RGB = ColorTranslator.ToOle(value);
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(fillFormatForeColor);
                        }
                    }
                }
                finally
                {
                    ComHelper.ReleaseComObject(fillFormat);
                }
            }
        }
    }

    /// <summary>
    /// Returns the text range's Font, a live COM object the caller must release; null shape, no
    /// text frame or a missing range give null.
    /// </summary>
    public static PowerPoint.Font GetTextFont(PowerPoint.Shape shape)
    {
        if (shape != null && shape.HasTextFrame == MsoTriState.msoTrue)
        {
            var textFrame = shape.TextFrame;
            if (textFrame != null)
            {
                try
                {
                    var textRange = textFrame.TextRange;
                    if (textRange != null)
                    {
                        try
                        {
                            return textRange.Font;
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(textRange);
                        }
                    }
                }
                finally
                {
                    ComHelper.ReleaseComObject(textFrame);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Fetches the font, releases it, and returns its ColorFormat for the caller to release.
    /// </summary>
    private static PowerPoint.ColorFormat GetTextColor(PowerPoint.Shape shape)
    {
        var font = GetTextFont(shape);
        if (font == null)
        {
            return null;
        }

        try
        {
            return font.Color;
        }
        finally
        {
            ComHelper.ReleaseComObject(font);
        }
    }

    /// <summary>
    /// Converts the text colour's RGB with no check on its colour type, returning fallbackColor
    /// only when there is no text colour object.
    /// </summary>
    public static Color GetFontColor(PowerPoint.Shape shape, Color fallbackColor)
    {
        var textFormatForeColor = GetTextColor(shape);
        if (textFormatForeColor == null)
        {
            return fallbackColor;
        }

        try
        {
            return ColorTranslator.FromOle(textFormatForeColor.RGB);
        }
        finally
        {
            ComHelper.ReleaseComObject(textFormatForeColor);
        }
    }

    public static void SetFontColor(PowerPoint.Shape shape, Color value)
    {
        var textFormatForeColor = GetTextColor(shape);
        if (textFormatForeColor != null)
        {
            try
            {
                textFormatForeColor.RGB = ColorTranslator.ToOle(value);
            }
            finally
            {
                ComHelper.ReleaseComObject(textFormatForeColor);
            }
        }
    }

    /// <summary>
    /// Only msoTrue counts as bold, so a mixed or false Bold state returns false; no font gives
    /// fallbackValue.
    /// </summary>
    public static bool GetFontBold(PowerPoint.Shape shape, bool fallbackValue)
    {
        var font = GetTextFont(shape);
        if (font == null)
        {
            return fallbackValue;
        }

        try
        {
            return font.Bold == MsoTriState.msoTrue;
        }
        finally
        {
            ComHelper.ReleaseComObject(font);
        }
    }

    /// <summary>
    /// Maps the bool onto msoTrue or msoFalse; shapes without a text font are left unchanged.
    /// </summary>
    public static void SetFontBold(PowerPoint.Shape shape, bool value)
    {
        var font = GetTextFont(shape);
        if (font != null)
        {
            try
            {
                font.Bold = value ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            }
            finally
            {
                ComHelper.ReleaseComObject(font);
            }
        }
    }

    /// <summary>
    /// Releases the LineFormat and returns its ForeColor, which the caller must release; unlike the
    /// fill helpers, it has no null-shape check.
    /// </summary>
    private static PowerPoint.ColorFormat GetLineForeColor(PowerPoint.Shape shape)
    {
        var lineFormat = shape.Line;
        if (lineFormat == null)
        {
            return null;
        }

        try
        {
            return lineFormat.ForeColor;
        }
        finally
        {
            ComHelper.ReleaseComObject(lineFormat);
        }
    }

    /// <summary>
    /// Converts the line's foreground RGB, or returns fallbackColor when no line colour object
    /// exists.
    /// </summary>
    public static Color GetLineColor(PowerPoint.Shape shape, Color fallbackColor)
    {
        var lineFormatForeColor = GetLineForeColor(shape);
        if (lineFormatForeColor == null)
        {
            return fallbackColor;
        }

        try
        {
            return ColorTranslator.FromOle(lineFormatForeColor.RGB);
        }
        finally
        {
            ComHelper.ReleaseComObject(lineFormatForeColor);
        }
    }

    public static void SetLineColor(PowerPoint.Shape shape, Color value)
    {
        var lineFormatForeColor = GetLineForeColor(shape);
        if (lineFormatForeColor != null)
        {
            try
            {
                lineFormatForeColor.RGB = ColorTranslator.ToOle(value);
            }
            finally
            {
                ComHelper.ReleaseComObject(lineFormatForeColor);
            }
        }
    }

    /// <summary>
    /// Reports the fill as visible only for msoTrue; a missing fill reads as false.
    /// </summary>
    public static bool GetFillVisible(PowerPoint.Shape shape)
    {
        var fillFormat = shape.Fill;
        if (fillFormat == null)
        {
            return false;
        }

        try
        {
            return fillFormat.Visible == MsoTriState.msoTrue;
        }
        finally
        {
            ComHelper.ReleaseComObject(fillFormat);
        }
    }

    /// <summary>
    /// Sets fill visibility to msoTrue or msoFalse and leaves the shape alone if it has no fill
    /// object.
    /// </summary>
    public static void SetFillVisible(PowerPoint.Shape shape, bool value)
    {
        var fillFormat = shape.Fill;
        if (fillFormat != null)
        {
            try
            {
                fillFormat.Visible = value ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            }
            finally
            {
                ComHelper.ReleaseComObject(fillFormat);
            }
        }
    }

    /// <summary>
    /// Sets line visibility the same way and skips shapes without a line object.
    /// </summary>
    public static void SetLineVisible(PowerPoint.Shape shape, bool value)
    {
        var lineFormat = shape.Line;
        if (lineFormat != null)
        {
            try
            {
                lineFormat.Visible = value ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            }
            finally
            {
                ComHelper.ReleaseComObject(lineFormat);
            }
        }
    }

    /// <summary>
    /// Searches the slide's notes page for the first placeholder shape that has a text frame and a
    /// body placeholder type, and returns it live for the caller to release; otherwise it returns
    /// null.
    /// </summary>
    public static PowerPoint.Shape FindNotesBodyShape(PowerPoint.Slide objSlide)
    {
        var notesSlideRange = objSlide.NotesPage;
        if (notesSlideRange != null)
        {
            try
            {
                PowerPoint.Shapes shapes = notesSlideRange.Shapes;
                if (shapes != null)
                {
                    try
                    {
                        // The Shapes collection is indexed from 1 to Count, as COM collections
                        // are.
                        for (int i = 1; i <= shapes.Count; i++)
                        {
                            PowerPoint.Shape shape = shapes[i];
                            if (shape != null)
                            {
                                // release stays true for every shape except the one returned, so all
                                // other shapes are released and the result stays live.
                                var release = true;
                                try
                                {
                                    if (shape.Type == MsoShapeType.msoPlaceholder
                                        && shape.HasTextFrame == MsoTriState.msoTrue)
                                    {
                                        var placeholderFormat = shape.PlaceholderFormat;
                                        if (placeholderFormat != null)
                                        {
                                            try
                                            {
                                                if (placeholderFormat.Type
                                                    == PowerPoint.PpPlaceholderType.ppPlaceholderBody)
                                                {
                                                    release = false;

                                                    // Returning here still runs the enclosing finally
                                                    // blocks, which release the placeholder format, the
                                                    // Shapes collection and the notes page but not this
                                                    // shape.
                                                    return shape;
                                                }
                                            }
                                            finally
                                            {
                                                ComHelper.ReleaseComObject(placeholderFormat);
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    if (release)
                                    {
                                        ComHelper.ReleaseComObject(shape);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        ComHelper.ReleaseComObject(shapes);
                    }
                }
            }
            finally
            {
                ComHelper.ReleaseComObject(notesSlideRange);
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the trimmed notes body text, or an empty string when no body placeholder is found,
    /// and releases the found shape afterwards.
    /// </summary>
    public static string GetNotesBodyText(PowerPoint.Slide objSlide)
    {
        var shape = FindNotesBodyShape(objSlide);
        if (shape == null)
        {
            return string.Empty;
        }

        try
        {
            return GetShapeText(shape);
        }
        finally
        {
            ComHelper.ReleaseComObject(shape);
        }
    }
}
