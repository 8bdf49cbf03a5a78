/*
 * Reads and writes a shape's text through its TextFrame and TextRange COM objects, releasing each
 * in nested finally blocks. It also reads a shape range's name.
 */
using System;
using System.Runtime.InteropServices;

using Microsoft.Office.Interop.PowerPoint;

static class ShapeTextHelper
{
  public static string GetShapeRangeName(ShapeRange m)
  {
    // Autoshape ranges always give an empty name. Only NotImplementedException from Name is
    // swallowed; other errors reach the caller.
    if (m.Type != Microsoft.Office.Core.MsoShapeType.msoAutoShape)
    {
      try
      {
        return m.Name;
      }
      catch (NotImplementedException)
      {
        // if range contains info about selection of the Figure in Form or OLEObject then accessing to Name
        // will produce an error so just skip it
      }
    }
    return String.Empty;
  }
  public static string GetShapeText(Shape m)
  {
    // Returns empty when the shape has no text frame or when the frame or range is null. The text
    // is read before the finally blocks release the range and then the frame.
    if (m.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
    {
      TextFrame frame = m.TextFrame;
      if (frame != null)
      {
        try
        {
          TextRange range = frame.TextRange;
          if (range != null)
          {
            try
            {
              return range.Text;
            }
            finally
            {
              ComHelper.ReleaseComObject(range);
            }
          }
        }
        finally
        {
          ComHelper.ReleaseComObject(frame);
        }
      }
    }
    return String.Empty;
  }
  public static void SetShapeText(Shape m, string t)
  {
    // Shapes without a text frame are left unchanged, with no error raised.
    if (m.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
    {
      TextFrame frame = m.TextFrame;
      if (frame != null)
      {
        try
        {
          TextRange range = frame.TextRange;
          if (range != null)
          {
            try
            {
              range.Text = t;
            }
            finally
            {
              ComHelper.ReleaseComObject(range);
            }
          }
        }
        finally
        {
          ComHelper.ReleaseComObject(frame);
        }
      }
    }
  }
}
