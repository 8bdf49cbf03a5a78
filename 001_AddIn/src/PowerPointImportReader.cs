/*
 * Imports each slide of a PowerPoint file as one library shape and raises events as it goes. Read
 * first checks that the file exists. It then runs all COM work synchronously on the given
 * SynchronizationContext and opens the presentation read-only, without a window. For each slide
 * whose notes carry an XML id, it copies all of that slide's shapes through the clipboard into an
 * ImportShape via GetImport. Each shape goes to OnShapeRead and its streams are disposed right
 * after. Every COM object is released in a finally block, and the isAborted flag is checked
 * between steps.
 */
using System;
using System.IO;
using System.Xml;

using Microsoft.Office.Interop.PowerPoint;
using System.Threading;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Local.Import;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Import;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;

internal sealed class PowerPointImportReader : ImportReader
{
  /// <summary>
  /// Runs all PowerPoint and clipboard calls. Read hands them over with Send, which waits until the
  /// delegate finishes.
  /// </summary>
  private readonly SynchronizationContext m_context;
  private string m_file = string.Empty;
  /// <summary>
  /// The file is not checked here, so a missing file only shows up as FileNotFoundException when
  /// Read runs. A null context throws at once.
  /// </summary>
  public PowerPointImportReader(string file, SynchronizationContext context)
  {
    m_file = file;
    if (context == null)
    {
      throw new ArgumentNullException("context");
    }
    m_context = context;
  }
  /// <summary>
  /// Raises the ShapeRead and Progress events.
  /// </summary>
  /// <remarks>
  /// If ShapeRead handler sets static variable ImportReader.isAborted.Value to
  /// true then Read method will stop traversing ASAP and return immediately.
  /// </remarks>
  public override void Read()
  {
    // Cleared so that an abort from an earlier Read does not stop this one.
    isAborted.Value = false;

    if (!File.Exists(m_file))
    {
      throw new FileNotFoundException("Other process could delete it if it was exported temporarily");
    }

    OnProgress(0.0);

    ExceptionDispatchInfo failure = null;
    // Exceptions in the delegate are caught by its outer catch, kept in failure and rethrown after
    // Send returns, with their original stack trace. A return inside the delegate only leaves the
    // delegate, and the abort check after Send then skips the final progress report.
    m_context.Send(delegate
    {

      try
      {

        Presentations presentations = PowerPointHelper.GetPresentations();
        if (presentations != null)
        {
          try
          {
            Presentation presentation = presentations.Open(
              FileName: m_file,
              ReadOnly: Microsoft.Office.Core.MsoTriState.msoTrue,
              Untitled: Microsoft.Office.Core.MsoTriState.msoFalse,
              WithWindow: Microsoft.Office.Core.MsoTriState.msoFalse);
            if (presentation != null)
            {
              try
              {
                if (isAborted.Value)
                {
                  return;
                }
                OnProgress(0.05f);
                Slides slides = presentation.Slides;
                if (slides != null)
                {
                  try
                  {
                    // Slides is a 1-based COM collection, so i runs from 1 to Count inclusive.
                    for (int i = 1; i <= slides.Count; i++)
                    {
                      Slide slide = slides[i];
                      if (slide != null)
                      {
                        try
                        {
                          // Slides whose notes give no id are skipped but still count toward
                          // progress.
                          string id = GetId(slide);
                          if (!(String.IsNullOrEmpty(id)))
                          {
                            Shapes shapes = slide.Shapes;
                            if (shapes != null)
                            {
                              try
                              {
                                // Range() with no argument takes every shape on the slide, so the
                                // whole slide becomes one imported shape.
                                ShapeRange range = shapes.Range();
                                if (range != null)
                                {
                                  ImportShape shape = null;
                                  try
                                  {
                                    try
                                    {
                                      try
                                      {
                                        // A slide that fails to convert only logs a warning, and
                                        // the loop moves on to the next slide.
                                        shape = GetImport(range);
                                        if (shape == null)
                                        {
                                          Logger.Warn("Failed to read shape {0}", id);
                                        }
                                      }
                                      catch (Exception e)
                                      {
                                        Logger.Warn("Failed to read shape {0}", e, id);
                                      }
                                    }
                                    finally
                                    {
                                      ComHelper.ReleaseComObject(range);
                                    }
                                    if (isAborted.Value)
                                    {
                                      return;
                                    }
                                    if (shape != null)
                                    {
                                      shape.Id = id;
                                      OnShapeRead(shape);
                                    }
                                  }
                                  finally
                                  {
                                    // Runs after OnShapeRead returns, so handlers must copy any
                                    // Data, Preview or Icon they want to keep.
                                    if (shape != null)
                                    {
                                      if (shape.Data != null)
                                      {
                                        shape.Data.Dispose();
                                        shape.Data = null;
                                      }
                                      if (shape.Preview != null)
                                      {
                                        shape.Preview.Dispose();
                                        shape.Preview = null;
                                      }
                                      if (shape.Icon != null)
                                      {
                                        shape.Icon.Dispose();
                                        shape.Icon = null;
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
                        }
                        finally
                        {
                          ComHelper.ReleaseComObject(slide);
                        }
                      }

                      if (isAborted.Value)
                      {
                        return;
                      }
                      // Progress spans 0.05 to 0.99 over the slides. With 4 slides, it reports
                      // 0.05 + 0.94 * 2 / 4 = 0.52 after slide 2.
                      OnProgress(0.05f + 0.94f * i / slides.Count);
                    }
                  }
                  finally
                  {
                    ComHelper.ReleaseComObject(slides);
                  }
                }
              }
              finally
              {
                // The presentation is closed while its reference is still held, and only then
                // released.
                presentation.Close();
                ComHelper.ReleaseComObject(presentation);
              }
            }
          }
          finally
          {
            ComHelper.ReleaseComObject(presentations);
          }
        }
      }
      catch (Exception ex)
      {
        // Any COM or open failure inside the callback is logged and rethrown once Send returns,
        // so Read does not report full progress.
        Logger.Error("Import exception", ex);
        failure = ExceptionDispatchInfo.Capture(ex);
      }
    }, null);

    if (failure != null)
    {
      failure.Throw();
    }

    // An abort during the last slide skips the final report of 1.0.
    if (isAborted.Value)
    {
      return;
    }
    OnProgress(1.0);
  }

  /// <summary>
  /// Parses the slide's notes as XML and returns the trimmed id attribute of the root element. It
  /// returns an empty string when the notes are empty or not well-formed, or when the attribute is
  /// absent, since GetAttribute yields empty then. For notes &lt;shape id=" A1 "/&gt; the result is
  /// "A1".
  /// </summary>
  private static string GetId(Slide m)
  {
    string id = PowerPointHelper.GetSlideNotesText(m);
    if (!(String.IsNullOrEmpty(id)))
    {
      XmlDocument xml = new XmlDocument();
      // With no resolver, DTDs or external entities named in the note text are not fetched.
      xml.XmlResolver = null;
      try
      {
        xml.LoadXml(id);
      }
      catch (XmlException e)
      {
        Logger.Verbose("Failed to parse slide XML {0}", e.Message);
        return String.Empty;
      }
      XmlElement element = xml.DocumentElement;
      if (element != null)
      {
        return element.GetAttribute("id").Trim();
      }
    }
    return String.Empty;
  }
  /// <summary>
  /// Copies the range to the clipboard, replacing its contents, and builds an ImportShape from it.
  /// The shape gets the raw data and its format, the position, a PNG preview, and an icon from
  /// ScaleDownImage with a 96 by 96 size. Returns null when the data, preview or icon is missing,
  /// after disposing the streams already made.
  /// </summary>
  internal static ImportShape GetImport(ShapeRange m)
  {
    ImportShape shape = new ImportShape();

    m.Copy();

    string format;
    shape.Data = ClipboardHelper.GetShapeData(out format);
    if (shape.Data == null)
    {
      return null;
    }

    shape.DataFormat = format;

    // A position failure is only logged, so Position keeps its default and the import still
    // succeeds.
    try
    {
      shape.Position = new PointF(m.Left, m.Top); // relative to slide
    }
    catch (Exception e)
    {
      Logger.Warn("Failed to query shape position", e);
    }

    shape.Preview = ClipboardHelper.GetPngStreamFromClipboardData();
    if (shape.Preview == null)
    {
      shape.Data.Dispose();
      return null;
    }
    shape.Icon = Utils.ScaleDownImage(shape.Preview, new System.Drawing.Size(96, 96));
    if (shape.Icon == null)
    {
      shape.Data.Dispose();
      shape.Preview.Dispose();
      return null;
    }
    return shape;
  }
}
