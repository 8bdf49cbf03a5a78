using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Local.Import;
using Lantevex.QuataTor.Common.Utilities.Logging;

/// <summary>
/// Imports picture files: each one is inserted into a hidden presentation and read back as a shape,
/// named after its file, the way <see cref="PowerPointImportReader"/> reads a slide.
/// </summary>
internal sealed class PowerPointShapeImporter : ImportReader
{
  private readonly SynchronizationContext m_context;
  private readonly List<string> m_files;

  public PowerPointShapeImporter(IEnumerable<string> files, SynchronizationContext context)
  {
    if (files == null)
    {
      throw new ArgumentNullException("files");
    }
    if (context == null)
    {
      throw new ArgumentNullException("context");
    }
    m_files = files.ToList();
    m_context = context;
  }

  /// <summary>
  /// A picture that cannot be read is logged and skipped. The shape's streams are disposed once the
  /// ShapeRead handlers return.
  /// </summary>
  public override void Read()
  {
    isAborted.Value = false;
    OnProgress(0.0);

    // PowerPoint is used on the context's thread only; Send blocks until all files are done.
    m_context.Send(delegate
    {
      Presentations presentations = PowerPointHelper.GetPresentations();
      Presentation presentation = null;
      try
      {
        presentation = presentations.Add(MsoTriState.msoFalse);
        Slide slide = presentation.Slides.AddSlide(1, presentation.SlideMaster.CustomLayouts[1]);
        for (int i = 0; i < m_files.Count && !isAborted.Value; i++)
        {
          ImportShape shape = null;
          try
          {
            Shape picture = slide.Shapes.AddPicture(m_files[i], MsoTriState.msoFalse, MsoTriState.msoTrue, 0, 0);
            try
            {
              shape = PowerPointImportReader.GetImport(slide.Shapes.Range());
            }
            finally
            {
              picture.Delete();
              ComHelper.ReleaseComObject(picture);
            }
            if (shape == null)
            {
              Logger.Warn("Failed to read picture {0}", m_files[i]);
            }
            else
            {
              // A picture has no place on a slide of its own, so it is inserted like a shape without
              // a position.
              shape.Position = null;
              shape.Name = Path.GetFileNameWithoutExtension(m_files[i]);
              OnShapeRead(shape);
            }
          }
          catch (Exception e)
          {
            Logger.Warn("Failed to read picture {0}", e, m_files[i]);
          }
          finally
          {
            if (shape != null)
            {
              shape.Data?.Dispose();
              shape.Preview?.Dispose();
              shape.Icon?.Dispose();
            }
          }
          OnProgress((i + 1.0) / m_files.Count);
        }
      }
      catch (Exception ex)
      {
        Logger.Error("Import exception", ex);
      }
      finally
      {
        if (presentation != null)
        {
          presentation.Close();
          ComHelper.ReleaseComObject(presentation);
        }
        ComHelper.ReleaseComObject(presentations);
      }
    }, null);
  }
}
