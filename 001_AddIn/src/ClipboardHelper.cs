using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Lantevex.QuataTor.Common.Utilities.Logging;

/// <summary>
/// The clipboard side of copying and pasting shapes. A copy in PowerPoint leaves the shapes under
/// PowerPoint's shape format and their picture as PNG; the add-in reads both and puts stored shape
/// data back under the format it was read with.
/// </summary>
internal static class ClipboardHelper
{
    private const string ShapeFormat = "PowerPoint 12.0 Internal Shapes";
    private const string PngFormat = "PNG";

    /// <summary>
    /// A copy of the shapes on the clipboard and their format, or null when it holds none.
    /// </summary>
    public static Stream GetShapeData(out string dataFormat)
    {
        dataFormat = ShapeFormat;
        return GetStream(ShapeFormat);
    }

    public static Stream GetPngStreamFromClipboardData()
    {
        return GetStream(PngFormat);
    }

    public static Image GetShapeScreenshot()
    {
        Stream png = GetPngStreamFromClipboardData();
        return png == null ? null : Image.FromStream(png);
    }

    /// <summary>
    /// Puts a copy of the stream on the clipboard under the given format; the stream stays usable.
    /// </summary>
    public static bool CopyToClipboard(Stream stream, string dataFormat)
    {
        try
        {
            DataObject data = new DataObject();
            data.SetData(dataFormat, Copy(stream));
            Clipboard.SetDataObject(data, true);
            return true;
        }
        catch (ExternalException ex)
        {
            Logger.Error("Failed to copy shape data to the clipboard.", ex);
            return false;
        }
    }

    /// <summary>
    /// Waits until the clipboard can be read and holds data, trying the given number of times.
    /// </summary>
    public static bool WaitForClipboard(int attempts, int delayMilliseconds)
    {
        for (int i = 0; i < attempts; i++)
        {
            try
            {
                if (Clipboard.GetDataObject() != null)
                {
                    return true;
                }
            }
            catch (ExternalException)
            {
            }
            Thread.Sleep(delayMilliseconds);
        }
        Logger.Warn("The clipboard could not be read.");
        return false;
    }

    private static Stream GetStream(string format)
    {
        IDataObject data = Clipboard.GetDataObject();
        Stream stream = data == null ? null : data.GetData(format) as Stream;
        return stream == null ? null : Copy(stream);
    }

    private static MemoryStream Copy(Stream stream)
    {
        if (stream.CanSeek)
        {
            stream.Position = 0;
        }
        MemoryStream copy = new MemoryStream();
        stream.CopyTo(copy);
        copy.Position = 0;
        return copy;
    }
}
