/*
 * Static helpers for the add-in's own assembly metadata and for reaching the PowerPoint host
 * through the add-in module. The window and presentation lookups first check a collection count,
 * then read the active object, and release each COM collection in finally blocks. Objects returned
 * to callers are theirs to release, as HasActiveWindow does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Office.Interop.PowerPoint;

internal static class PowerPointHelper
{
  /// <summary>
  /// Kept as uint because the value exceeds int.MaxValue; comparing it with an int HResult needs an
  /// unchecked cast.
  /// </summary>
  internal static uint ServerBusyCode = 0x8001010A;

  /// <summary>
  /// Get the base directory of the exe
  /// </summary>
  internal static string GetAssemblyDirectory()
  {
    var path = Assembly.GetExecutingAssembly().CodeBase;
    // Use ESCAPED version so we can parse Uri w/ spaces
    var uri = new Uri(path);
    return Path.GetDirectoryName(uri.LocalPath);
  }

  /// <summary>
  /// Title of the addin
  /// </summary>
  internal static string GetAssemblyTitle()
  {
    var executingAssembly = Assembly.GetExecutingAssembly();
    var attributes = executingAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);

    // Throws IndexOutOfRangeException if the assembly has no title attribute.
    var titleAttribute = (AssemblyTitleAttribute)attributes[0];
    return titleAttribute.Title;
  }

  internal static Version GetAssemblyVersion()
  {
    return Assembly.GetExecutingAssembly().GetName().Version;
  }

  /// <summary>
  /// Globally accessible reference to the Office Application instance
  /// </summary>
  internal static _Application GetPowerPointApp()
  {
    // Returns null if the host is not a PowerPoint application.
    return AddinExpress.MSO.ADXAddinModule.CurrentInstance.HostApplication as _Application;
  }

  internal static Presentation GetActivePresentation()
  {
    Presentations presentations = GetPowerPointApp().Presentations;
    if (presentations != null)
    {
      try
      {
        // ActivePresentation is read only when a presentation is open; otherwise null is returned.
        if (presentations.Count > 0)
        {
          return GetPowerPointApp().ActivePresentation;
        }
      }
      finally
      {
        ComHelper.ReleaseComObject(presentations);
      }
    }
    return null;
  }

  internal static DocumentWindow GetActiveWindow()
  {
    DocumentWindows windows = GetPowerPointApp().Windows;
    try
    {
      try
      {
        if (windows != null)
        {
          if (windows.Count > 0)
          {
            return GetPowerPointApp().ActiveWindow;
          }
        }
      }
      finally
      {
        if (windows != null)
        {
          ComHelper.ReleaseComObject(windows);
        }
      }
    }
    catch
    {
      // an exception will be raised if there are no available windows.
    }
    // Any failure, including one from the count check, ends here with null.
    return null;
  }

  internal static bool HasActiveWindow()
  {
    DocumentWindow window = GetActiveWindow();
    if (window != null)
    {
      // Only presence matters here, so the window is released at once.
      ComHelper.ReleaseComObject(window);
      return true;
    }
    else
      return false;
  }

  internal static int[] GetWindowHandles()
  {
    var result = new List<int>();
    DocumentWindows windows = GetPowerPointApp().Windows;
    try
    {
      try
      {
        if (windows != null)
        {
          // COM collections are 1-based, hence the loop runs from 1 through Count.
          for (int i = 1; i <= windows.Count; i++)
          {
            DocumentWindow window = windows[i];
            if (window != null)
            {
              try
              {
                result.Add(window.HWND);
              }
              finally
              {
                ComHelper.ReleaseComObject(window);
              }
            }
          }
        }
      }
      finally
      {
        if (windows != null)
        {
          ComHelper.ReleaseComObject(windows);
        }
      }
    }
    catch
    {
      // an exception will be raised if there are no available windows.
    }
    // If a window read fails partway, the catch swallows it and the handles gathered so far are
    // still returned.
    return result.ToArray();
  }
}
