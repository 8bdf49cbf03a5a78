/*
 * Static helpers drive PowerPoint through its COM object model for an add-in. They find the active
 * window, selection, slide and presentation, convert between screen pixels and slide points, read
 * zoom, notes text and undo counts, and paste a serialized shape at a chosen spot. The paste path
 * runs from PasteIntoActiveWindow or PasteIntoWindowAt into PasteShapeIntoWindow. That method puts
 * the stream on the clipboard, then calls FinalizeInsertion to paste, position, re-language and
 * select the result. All state lives in PowerPoint itself, reached through the Add-in Express
 * module's host application. Most intermediate COM references are released in finally blocks,
 * while any COM object a method returns is left for the caller to release.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using AddinExpress.MSO;
using Lantevex.QuataTor.Common.Localization;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.UI.Common.Utilities;
using Application = System.Windows.Forms.Application;
using View = Microsoft.Office.Interop.PowerPoint.View;

/// <summary>
/// Helper methods for working with the PowerPoint object model.
/// </summary>
internal static class PowerPointHelper
{
    /// <summary>
    /// Pastes a shape from the stream into the given window.
    /// </summary>
    public static bool PasteShapeIntoWindow(Stream stream, string objectId, DocumentWindow window,
                           PointF point, PastePlacement positioningMode,
                           bool avoidOverlap, bool applyDefaultLanguage, string linkedShapeName, Control callingControl)
    {
        // Refuses to paste into a presentation marked final before the cursor or clipboard are
        // touched, so false comes back with nothing changed but a verbose log entry.
        if (PresentationIsFinal(window))
        {
            Logger.Verbose(StringResolver.ResolveString(-1104246053));
            return false;
        }

        // The DoEvents calls on both sides of the cursor change let pending window messages run,
        // so the wait cursor is shown before the blocking clipboard and paste work starts.
        Application.DoEvents();
        Cursor.Current = Cursors.WaitCursor;
        Application.DoEvents();

        // The stream goes to the clipboard under the object id, and only if that succeeds does
        // FinalizeInsertion paste it onto the window's current slide and place it.
        bool wasPasted = ClipboardHelper.CopyToClipboard(stream, objectId);
        if (wasPasted)
        {
            wasPasted = FinalizeInsertion(window, point, positioningMode, avoidOverlap, applyDefaultLanguage, linkedShapeName);
        }

        if (wasPasted)
        {
            // The presentation message is sent only after a successful insertion; any failure of
            // that call is logged inside InvokePresentationMethod and does not change the result.
            InvokePresentationMethod(Strings.AddShapeUndoItem);
        }

        // Schedule cursor reset
        var resetCursorAction = new Action(() => {
            // Give PowerPoint time to finish processing the shape
            Thread.Sleep(100);
            // Reset cursor on the UI thread
            ControlUtils.ExecuteThreadSafeAsync(callingControl, () => Cursor.Current = Cursors.Default);
        });

        // Start the cursor reset action asynchronously
        resetCursorAction.BeginInvoke(ar => resetCursorAction.EndInvoke(ar), null);

        // The result is returned at once, without waiting for the cursor reset. That reset runs
        // through the delegate's BeginInvoke, with EndInvoke called in its completion callback, so
        // the cursor is restored about 100 ms later whether or not the paste succeeded.
        return wasPasted;
    }

    /// <summary>
    /// Pastes a shape into the center of the active window's slide.
    /// </summary>
    public static bool PasteIntoActiveWindow(Stream stream, string objectId, bool applyDefaultLanguage, string linkedShapeName,
                           Control callingControl)
    {
        bool success = false;
        DocumentWindow window = GetActiveDocumentWindow();
        if (window != null)
        {
            try
            {
                // The target is the slide centre taken from the page setup, for example (480, 270)
                // on a 960 by 540 point slide; (40, 110) is used only when no page setup can be
                // read. Placement is centred with overlap avoidance on.
                PointF point = GetDefaultAddPoint(window, new PointF(40, 110));
                success = PasteShapeIntoWindow(stream, objectId, window, point, PastePlacement.Center, true,
                    applyDefaultLanguage, linkedShapeName, callingControl);
            }
            finally
            {
                // This method owns the window it fetched and releases it after the paste, even
                // when the paste throws.
                ComHelper.ReleaseComObject(window);
            }
        }
        else
        {
            // With no open window nothing is pasted and false is returned.
            Logger.Warn(StringResolver.ResolveString(-1104245920));
        }

        return success;
    }

    /// <summary>
    /// Pastes a shape into the active window at specific coordinates.
    /// </summary>
    public static bool PasteIntoWindowAt(Stream stream, string objectId, PointF point, PastePlacement positioningMode,
                              bool avoidOverlap, bool applyDefaultLanguage, string linkedShapeName,
                              Control callingControl)
    {
        bool success = false;
        DocumentWindow window = GetActiveDocumentWindow();
        if (window != null)
        {
            try
            {
                // Same as PasteIntoActiveWindow, except that the caller supplies the point, the
                // placement mode and the overlap choice instead of centring on the slide.
                success = PasteShapeIntoWindow(stream, objectId, window, point, positioningMode, avoidOverlap,
                    applyDefaultLanguage, linkedShapeName, callingControl);
            }
            finally
            {
                ComHelper.ReleaseComObject(window);
            }
        }
        else
        {
            Logger.Warn(StringResolver.ResolveString(-1104245920));
        }

        return success;
    }

    /// <summary>
    /// Gets the document window that belongs to the given window handle.
    /// </summary>
    public static DocumentWindow GetDocumentWindowFromHandle(IntPtr handle)
    {
        DocumentWindow window = null;
        // AccessibleObjectFromWindow returns an HRESULT. A non-negative value means success, and
        // window then holds the native object-model window for the handle, which the caller must
        // release.
        int result = NativeMethods.AccessibleObjectFromWindow(handle, Lantevex.QuataTor.AddIn.Utilities.PptNativeMethods.OBJID_NATIVEOM, NativeMethods.AccessibleInterfaceId.ToByteArray(), ref window);
        if (result >= 0)
        {
            return window;
        }

        // On failure the handle and the HRESULT are logged and null is returned.
        Logger.Warn(StringResolver.ResolveString(-1104245924), handle, result);
        return null;
    }

    /// <summary>
    /// Gets the active window.
    /// </summary>
    public static DocumentWindow GetActiveDocumentWindow()
    {
        // GetApplication yields null when the host is not a PowerPoint application object, and
        // then null is returned.
        _Application app = GetApplication();
        if (app != null)
        {
            DocumentWindows windows = app.Windows;
            try
            {
                if (windows != null)
                {
                    try
                    {
                        if (windows.Count > 0)
                        {
                            // ActiveWindow is read only when at least one window is open. Any
                            // exception on the way is swallowed and null returned, and a returned
                            // window belongs to the caller.
                            return GetApplication().ActiveWindow;
                        }
                    }
                    finally
                    {
                        ComHelper.ReleaseComObject(windows);
                    }
                }
            }
            catch
            {
                // Silently catch any exceptions
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the PowerPoint Windows collection.
    /// </summary>
    public static DocumentWindows GetWindows()
    {
        _Application app = GetApplication();
        // The collection is not released here; the caller owns it.
        return app != null ? app.Windows : null;
    }

    /// <summary>
    /// Gets the count of open document windows without creating COM references that need to be released.
    /// </summary>
    public static int GetWindowCount()
    {
        try
        {
            _Application app = GetApplication();
            if (app != null)
            {
                DocumentWindows windows = app.Windows;
                if (windows != null)
                {
                    try
                    {
                        // Any exception, including one on the way to the collection, gives 0
                        // instead of propagating.
                        return windows.Count;
                    }
                    finally
                    {
                        ComHelper.ReleaseComObject(windows);
                    }
                }
            }
        }
        catch
        {
            // Suppress any errors
        }
        return 0;
    }

    /// <summary>
    /// Checks if the window handle is for a PowerPoint window.
    /// </summary>
    public static bool IsPowerPointWindow(IntPtr hWnd)
    {
        // The buffer holds 100 characters. GetClassName returns 0 on failure, in which case the
        // Win32 error is logged and false returned.
        StringBuilder classNameText = new StringBuilder(100);
        int length = NativeMethods.GetClassName(hWnd, classNameText, classNameText.Capacity);
        if (length != 0)
        {
            string className = classNameText.ToString();
            // Only these two class names, compared exactly, count as PowerPoint windows.
            return className == "PPTFrameClass" || className == "screenClass";
        }

        int lastError = Marshal.GetLastWin32Error();
        Logger.Warn("IsPowerPointWindow: Couldn't get class name of the window. Handle: {0}, error: {1}", hWnd,
            lastError);
        return false;
    }

    /// <summary>
    /// Gets the zoom level.
    /// </summary>
    public static int GetCurrentZoom()
    {
        DocumentWindow activeWindow = GetActiveDocumentWindow();
        if (activeWindow != null)
        {
            View view = null;
            try {
                // When the active pane shows some other view type, the second pane is activated
                // first, so that the zoom is read from one of the listed view types. The View
                // reference is taken before the window is released, and the view is released only
                // after Zoom has been read.
                ActivateSecondPane(activeWindow);
                view = activeWindow.View;
            }
            finally {
                ComHelper.ReleaseComObject(activeWindow);
            }
            
            if (view != null) {
                try {
                    return view.Zoom;
                }
                finally {
                    ComHelper.ReleaseComObject(view);
                }
            }
        }
        // 100 is returned when there is no active window or no view.
        return 100;
    }

    /// <summary>
    /// Gets the zoom level from a document window.
    /// </summary>
    public static int GetWindowZoom(DocumentWindow window)
    {
        // The caller keeps ownership of window; only the View fetched here is released.
        View view = window.View;
        try
        {
            return view.Zoom;
        }
        finally
        {
            ComHelper.ReleaseComObject(view);
        }
    }

    /// <summary>
    /// Activates the second pane unless the active pane already shows a supported view.
    /// </summary>
    public static void ActivateSecondPane(DocumentWindow window)
    {
        Pane pane = window.ActivePane;
        if (pane != null) {
            try {
                // The pane is released in the finally block even on the early return, and the
                // listed view types leave the panes untouched.
                var type = pane.ViewType;
                if (type == PpViewType.ppViewSlide ||
                    type == PpViewType.ppViewSlideMaster ||
                    type == PpViewType.ppViewNotesPage ||
                    type == PpViewType.ppViewHandoutMaster ||
                    type == PpViewType.ppViewNotesMaster ||
                    type == PpViewType.ppViewTitleMaster ||
                    type == PpViewType.ppViewNormal)
                {
                    // View types we are interested in
                    return;
                }
            }
            finally {
                ComHelper.ReleaseComObject(pane);
            }
        }

        Panes panes = window.Panes;
        if (panes != null) {
            Pane targetPane = null;
            try {
                // Pane indexes start at 1, so panes[2] is the second pane; with fewer than two
                // panes nothing is activated.
                if (panes.Count >= 2) {
                    targetPane = panes[2];
                }
            }
            finally {
                ComHelper.ReleaseComObject(panes);
            }
            
            if (targetPane != null) {
                try {
                    targetPane.Activate();
                }
                finally {
                    ComHelper.ReleaseComObject(targetPane);
                }
            }
        }
    }

    /// <summary>
    /// Converts screen coordinates to PowerPoint coordinates.
    /// </summary>
    public static PointF ConvertPointToSlide(DocumentWindow window, Point pointOnScreen)
    {
        // Maps the slide's origin and far corner to screen pixels. pt0 is the pixel for point (0,
        // 0) and size is the pixel extent of the whole slide, so the ratio of pixels to points
        // follows from them.
        PageSetup page = GetPageSetup(window);
        if (page != null) {
            try {
                float pptWidth = page.SlideWidth;
                float pptHeight = page.SlideHeight;

                // Point of top left corner of shape window.
                Point pt0 = new Point(window.PointsToScreenPixelsX(0), window.PointsToScreenPixelsY(0));

                // Size of shape window.
                Size size = new Size(window.PointsToScreenPixelsX(pptWidth) - pt0.X,
                    window.PointsToScreenPixelsY(pptHeight) - pt0.Y);

                Point pptPixelPos = new Point(pointOnScreen.X - pt0.X, pointOnScreen.Y - pt0.Y);
                // Each offset is divided by pixels per point, computed in float because the slide
                // size is float. For a 960 by 540 slide drawn 480 by 270 pixels from (100, 50),
                // the screen point (340, 185) gives offset (240, 135), which divided by 0.5
                // becomes (480, 270) points.
                return new PointF(pptPixelPos.X / (size.Width / pptWidth), pptPixelPos.Y / (size.Height / pptHeight));
            }
            finally {
                ComHelper.ReleaseComObject(page);
            }
        }
        else {
            // Without a page setup, for example with no open presentation, an empty point is
            // returned.
            return PointF.Empty;
        }
    }

    /// <summary>
    /// Converts the range's bounding box from points to screen pixels through the active window.
    /// Width and height are differences of converted corners, and an all-zero rectangle comes back
    /// when no window is open.
    /// </summary>
    public static Rectangle GetShapeRangeScreenBounds(ShapeRange shapes)
    {
        var rect = new Rectangle();

        DocumentWindow window = GetActiveDocumentWindow();
        if (window != null)
        {
            try
            {
                rect.X = window.PointsToScreenPixelsX(shapes.Left);
                rect.Y = window.PointsToScreenPixelsY(shapes.Top);
                rect.Width = window.PointsToScreenPixelsX(shapes.Left + shapes.Width) - rect.X;
                rect.Height = window.PointsToScreenPixelsY(shapes.Top + shapes.Height) - rect.Y;
            }
            finally
            {
                ComHelper.ReleaseComObject(window);
            }
        }

        return rect;
    }

    /// <summary>
    /// Gets the current selection.
    /// </summary>
    public static Selection GetSelection()
    {
        DocumentWindow window = GetActiveDocumentWindow();
        if (window != null)
        {
            try
            {
                // The selection is returned to the caller, who must release it; only the window is
                // released here.
                return window.Selection;
            }
            finally
            {
                ComHelper.ReleaseComObject(window);
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the current shape range.
    /// </summary>
    public static ShapeRange GetSelectedShapes()
    {
        DocumentWindow window = GetActiveDocumentWindow();
        if (window != null)
        {
            try
            {
                // Null unless the selection holds shapes or text, as decided in GetShapeRange.
                return GetShapeRange(window);
            }
            finally
            {
                ComHelper.ReleaseComObject(window);
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the first shape from the current selection.
    /// </summary>
    public static Shape GetFirstSelectedShape()
    {
        ShapeRange shapeRange = GetSelectedShapes();
        if (shapeRange != null)
        {
            try
            {
                if (shapeRange.Count > 0)
                {
                    // COM collections are 1-based, so index 1 is the first shape. The range is
                    // released, but the returned shape belongs to the caller.
                    return shapeRange[1];
                }
            }
            finally
            {
                ComHelper.ReleaseComObject(shapeRange);
            }
        }
        return null;
    }

    /// <summary>
    /// Checks if there is at least one shape selected.
    /// </summary>
    public static bool HasSelectedShape()
    {
        // Both checks go through GetSelectedShapeCount, which releases the range and gives 0 when
        // there is no window or no shape or text selection.
        return GetSelectedShapeCount() > 0;
    }
    /// <summary>
    /// Checks if there is more than one shape selected.
    /// </summary>
    public static bool HasMultipleSelectedShapes()
    {
        return GetSelectedShapeCount() > 1;
    }

    /// <summary>
    /// Gets the shapes collection of the current slide or master.
    /// </summary>
    public static Shapes GetActiveSlideShapes()
    {
        DocumentWindow window = GetActiveDocumentWindow();
        if (window != null)
        {
            try
            {
                // The view's slide may be a normal slide, a master or a custom layout;
                // GetSlideShapes picks the matching Shapes collection, and the caller owns what is
                // returned.
                var slide = GetActiveSlide(window);
                if (slide != null)
                {
                    try { return GetSlideShapes(slide); }
                    finally { ComHelper.ReleaseComObject(slide); }
                }
            }
            finally
            {
                ComHelper.ReleaseComObject(window);
            }
        }
        return null;
    }

    /// <summary>
    /// Gets the presentations collection.
    /// </summary>
    public static Presentations GetPresentations()
    {
        // The application is used here without a null check, and the collection is left for the
        // caller to release.
        return GetApplication().Presentations;
    }

    /// <summary>
    /// Checks if the presentation is not read-only.
    /// </summary>
    public static bool IsDocumentEditable()
    {
        DocumentWindow window = GetActiveDocumentWindow();
        if (window != null)
        {
            // With no open window the document counts as not editable.
            try { return !PresentationIsFinal(window); }
            finally { ComHelper.ReleaseComObject(window); }
        }
        return false;
    }

    /// <summary>
    /// Checks if the presentation is marked as final (read-only).
    /// </summary>
    public static bool IsActivePresentationFinal()
    {
        Presentation presentation = GetPresentation();
        if (presentation != null)
        {
            // Reads the active presentation rather than a window's own one, and gives false when
            // no presentation is open.
            try { return presentation.Final; }
            finally { ComHelper.ReleaseComObject(presentation); }
        }
        return false;
    }

    /// <summary>
    /// Gets the major version of PowerPoint, the add-in's host.
    /// </summary>
    public static int GetPowerPointVersion()
    {
        return AddinExpress.MSO.ADXAddinModule.CurrentInstance.HostMajorVersion;
    }

    /// <summary>
    /// Gets the HWND of the PowerPoint application window.
    /// </summary>
    public static int GetWindowHandle()
    {
        return GetApplication().HWND;
    }

    /// <summary>
    /// Gets the notes text from a slide.
    /// </summary>
    public static string GetSlideNotesText(Slide slide)
    {
        // Returns the trimmed text of the notes page's body placeholder, or an empty string when
        // the slide has none; the placeholder is released after reading.
        Shape notesPlaceholder = GetNotesPageBodyPlaceholder(slide);
        if (notesPlaceholder != null) {
            try { return GetText(notesPlaceholder); }
            finally { ComHelper.ReleaseComObject(notesPlaceholder); }
        }
        else {
            return string.Empty;
        }
    }

    /// <summary>
    /// Reassigns the background color of the first slide.
    /// </summary>
    public static void ResetSlideBackgroundColor()
    {
        // Only the first slide of the active presentation is touched; nothing happens without a
        // presentation or slides.
        Presentation presentation = GetPresentation();
        if (presentation != null)
        {
            try {
                Slides slides = presentation.Slides;
                if (slides != null) {
                    try {
                        if (slides.Count > 0) {
                            Slide slide = slides[1];
                            if (slide != null) {
                                try {
                                    var back = slide.Background;
                                    if (back != null) {
                                        try {
                                            var fill = back.Fill;
                                            if (fill != null) {
                                                try {
                                                    var color = fill.BackColor;
                                                    if (color != null) {
                                                        try {
                                                            // Each of the thirty passes reads the current RGB
                                                            // value and writes that same value back.
                                                            for (int i = 0; i < 30; ++i) {
                                                                color.RGB = color.RGB;
                                                            }
                                                        }
                                                        finally {
                                                            ComHelper.ReleaseComObject(color);
                                                        }
                                                    }
                                                }
                                                finally {
                                                    ComHelper.ReleaseComObject(fill);
                                                }
                                            }
                                        }
                                        finally {
                                            ComHelper.ReleaseComObject(back);
                                        }
                                    }
                                }
                                finally {
                                    ComHelper.ReleaseComObject(slide);
                                }
                            }
                        }
                    }
                    finally {
                        ComHelper.ReleaseComObject(slides);
                    }
                }
            }
            finally {
                ComHelper.ReleaseComObject(presentation);
            }
        }
    }

    /// <summary>
    /// Gets the number of entries in the undo list, the command bar control with id 128.
    /// </summary>
    public static int GetUndoListCount()
    {
        int count = 0;
        try
        {
            CommandBars commandBars = GetApplication().CommandBars;
            if (commandBars != null) {
                try {
                    // FindControl looks for a split dropdown control with id 0x80, which is 128,
                    // without restricting to visible controls and with no tag. If the control
                    // found is not a combo box, the as-cast yields null and that case is logged.
                    CommandBarComboBox undoList = commandBars.FindControl(MsoControlType.msoControlSplitDropdown, 0x80, Type.Missing, false) as CommandBarComboBox;
                    if (undoList != null) {
                        try {
                            // A failure reading ListCount is ignored and leaves the count at 0.
                            try { count = undoList.ListCount; } catch { }
                        }
                        finally {
                            ComHelper.ReleaseComObject(undoList);
                        }
                    }
                    else {
                        Logger.Verbose("GetUndoListCount: Couldn't find the undo list control.");
                    }
                } finally {
                    ComHelper.ReleaseComObject(commandBars);
                }
            }
        }
        catch (Exception ex)
        {
            // Any other failure is logged and 0 returned.
            Logger.Error("GetUndoListCount: Couldn't find the undo list control.", ex);
        }

        return count;
    }

    /// <summary>
    /// Calls a public instance member named ShowMessage on the active presentation by late binding,
    /// with the message as its only argument and any return value ignored. Exceptions are logged,
    /// not thrown, and nothing happens without an open presentation.
    /// </summary>
    public static void InvokePresentationMethod(string message)
    {
        try
        {
            Presentation presentation = GetPresentation();
            if (presentation != null) {
                try {
                    typeof(Presentation).InvokeMember(
                        "ShowMessage",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn,
                        null,
                        presentation,
                        new object[] { message });
                }
                finally {
                    ComHelper.ReleaseComObject(presentation);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error("ShowUserMessage: Couldn't show message for the user.", ex);
        }
    }
    #region Helper methods


    private static _Application GetApplication()
    {
        // Get the application from the module's HostApplication property
        var module = AddinExpress.MSO.ADXAddinModule.CurrentInstance;
        // The as-cast yields null when the host object is not a PowerPoint _Application.
        return module.HostApplication as _Application;
    }


    private static View GetActiveView()
    {
        DocumentWindow window = GetActiveDocumentWindow();
        if (window != null) {
            // The window's View is returned for the caller to release; null without an active
            // window.
            try { return window.View; }
            finally { ComHelper.ReleaseComObject(window); }
        }
        return null;
    }
    private static Presentation GetPresentation()
    {
        Presentations presentations = GetApplication().Presentations;
        if (presentations != null) {
            try {
                if (presentations.Count > 0) {
                    // ActivePresentation is read only when at least one presentation is open; the
                    // caller owns the returned object.
                    return GetApplication().ActivePresentation;
                }
            }
            finally {
                ComHelper.ReleaseComObject(presentations);
            }
        }
        return null;
    }

    private static bool PresentationIsFinal(DocumentWindow window)
    {
        // Checks the presentation shown in the given window, which need not be the active
        // presentation.
        Presentation presentation = window.Presentation;
        if (presentation != null) {
            try { return presentation.Final; }
            finally { ComHelper.ReleaseComObject(presentation); }
        }
        return false;
    }

    private static object GetActiveSlide(DocumentWindow window)
    {
        if (window != null)
        {
            View view = window.View;
            if (view != null) {
                // view.Slide is typed as object because it may be a Slide, Master or CustomLayout
                // depending on the view; the caller releases it.
                try { return view.Slide; }
                finally { ComHelper.ReleaseComObject(view); }
            }
        }
        return null;
    }

    private static Shapes GetSlideShapes(object slide)
    {
        // Types are tested in order, and an object of any other type gives null.
        if (slide is Slide)
        {
            return ((Slide)slide).Shapes;
        }

        if (slide is Master)
        {
            return ((Master)slide).Shapes;
        }

        if (slide is CustomLayout)
        {
            return ((CustomLayout)slide).Shapes;
        }

        return null;
    }

    private static ShapeRange GetShapeRange(DocumentWindow window)
    {
        Selection selection = window.Selection;
        if (selection != null) {
            try {
                // Only shape or text selections yield a range. ChildShapeRange is used when the
                // selection has a child shape range, otherwise ShapeRange; the caller owns the
                // result.
                if (selection.Type == PpSelectionType.ppSelectionShapes ||
                    selection.Type == PpSelectionType.ppSelectionText)
                {
                    return selection.HasChildShapeRange ? selection.ChildShapeRange : selection.ShapeRange;
                }
            }
            finally {
                ComHelper.ReleaseComObject(selection);
            }
        }
        return null;
    }

    private static int GetSelectedShapeCount()
    {
        ShapeRange shapeRange = GetSelectedShapes();
        if (shapeRange != null) {
            // Gives 0 when no range can be read.
            try { return shapeRange.Count; }
            finally { ComHelper.ReleaseComObject(shapeRange); }
        }
        return 0;
    }
    private static PageSetup GetPageSetup(DocumentWindow window)
    {
        if (window != null) {
            // Uses the window's application and that application's active presentation rather than
            // window.Presentation. The returned PageSetup is owned by the caller, while the
            // application reference is released here.
            _Application application = window.Application;
            if (application != null) {
                try {
                    var presentations = application.Presentations;
                    if (presentations != null) {
                        try {
                            if (presentations.Count > 0) {
                                Presentation activePresentation = application.ActivePresentation;
                                if (activePresentation != null) {
                                    try { return activePresentation.PageSetup; }
                                    finally { ComHelper.ReleaseComObject(activePresentation); }
                                }
                            }
                        }
                        finally {
                            ComHelper.ReleaseComObject(presentations);
                        }
                    }
                }
                finally {
                    ComHelper.ReleaseComObject(application);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Gets a default add point.
    /// </summary>
    private static PointF GetDefaultAddPoint(DocumentWindow window, PointF point)
    {
        PageSetup page = GetPageSetup(window);
        if (page != null) {
            // Half of each slide dimension, so a 960 by 540 slide gives (480, 270); the given
            // point is only a fallback.
            try { return new PointF(page.SlideWidth / 2, page.SlideHeight / 2); }
            finally { ComHelper.ReleaseComObject(page); }
        }
        return point;
    }
    private static void SetShapeLanguage(Shape shape, MsoLanguageID langID)
    {
        try
        {
            // Sets the language of the shape's whole text range, then recurses into group members.
            // A failure inside one member is caught by that member's own call, so the remaining
            // members are still processed.
            if (shape.HasTextFrame == MsoTriState.msoTrue) {
                var textFrame = shape.TextFrame;
                if (textFrame != null) {
                    try {
                        var textRange = textFrame.TextRange;
                        if (textRange != null) {
                            try { 
                                textRange.LanguageID = langID;
                            }
                            finally {
                                ComHelper.ReleaseComObject(textRange);
                            }
                        }
                    }
                    finally {
                        ComHelper.ReleaseComObject(textFrame);
                    }
                }
            }

            if (shape.Type == MsoShapeType.msoGroup)
            {
                var groupItems = shape.GroupItems;
                try {
                    // Group items are 1-based, and each item is released after its recursive call.
                    for (int i = 1; i <= groupItems.Count; ++i)
                    {
                        var item = groupItems[i];
                        try {
                            SetShapeLanguage(item, langID);
                        }
                        finally {
                            ComHelper.ReleaseComObject(item);
                        }
                    }
                }
                finally {
                    ComHelper.ReleaseComObject(groupItems);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error("SetShapelLanguage: Couldn't set shape properties to shape.", ex);
        }
    }
    private static void SetShapesLanguage(ShapeRange shapes)
    {
        try
        {
            // The language comes from the active presentation's DefaultLanguageID; without a
            // presentation nothing is changed.
            Presentation presentation = GetPresentation();
            if (presentation == null) return;
            
            MsoLanguageID langID;
            try {
                langID = presentation.DefaultLanguageID;
            }
            finally {
                ComHelper.ReleaseComObject(presentation);
            }

            // Each shape in the range, including group members through recursion, gets the same
            // language.
            for (int i = 1; i <= shapes.Count; ++i)
            {
                SetShapeLanguage(shapes[i], langID);
            }
        }
        catch (Exception ex)
        {
            Logger.Error("SetShapesLanguage: Couldn't set shape properties to shapes.", ex);
        }
    }
    private static bool FinalizeInsertion(DocumentWindow window, PointF point,
                                     PastePlacement positioningMode,
                                     bool avoidOverlap, bool applyDefaultLanguage, string linkedShapeName)
    {
        // Pastes onto the slide shown in the window's view, then treats whatever the selection
        // holds afterwards as the pasted shapes, so each paste route must leave them selected.
        object slide = GetActiveSlide(window);
        if (slide != null) {
            try {
                Shapes shapes = GetSlideShapes(slide);
                if (shapes != null) {
                    try {
                        // Yield to the main UI thread briefly
                        Application.DoEvents();
                        // DoEvents runs pending messages and Sleep(0) gives up the rest of the
                        // time slice before the clipboard is polled.
                        Thread.Sleep(0);

                        // When WaitForClipboard returns false the paste is abandoned with false,
                        // and the finally blocks still release shapes and slide.
                        if (!ClipboardHelper.WaitForClipboard(30, 10))
                        {
                            return false;
                        }

                        ShapeRange shapeRange;
                        try {
                            // Pastes as a shape with no link and no icon. Selecting the returned
                            // range replaces the current selection, which is how GetShapeRange
                            // below finds the pasted shapes.
                            shapeRange = shapes.PasteSpecial(PpPasteDataType.ppPasteShape, MsoTriState.msoFalse, string.Empty, 0, string.Empty, MsoTriState.msoFalse);
                            if (shapeRange != null) {
                                try {
                                    shapeRange.Select(MsoTriState.msoTrue);
                                }
                                finally {
                                    ComHelper.ReleaseComObject(shapeRange);
                                }
                            }
                        }
                        catch (COMException ex)
                        {
                            Logger.Verbose("PowerPointManipulator.PasteShape: PPT Paste Method", ex);
                            
                            // When the COM message contains that code text, no fallback is tried
                            // and false is returned. For any other COMException the selection is
                            // cleared and the view's Paste is used instead.
                            if (!ex.Message.Contains("0x800A03EC")) {
                            try {
                                // A failure to clear the selection is only logged; the fallback
                                // paste still runs.
                                Selection selection = window.Selection;
                                if (selection != null) {
                                    try { selection.Unselect(); }
                                    finally { ComHelper.ReleaseComObject(selection); }
                                }
                            } catch (Exception ex2) {
                                Logger.Warn("FinalizeInsertion: Failed to unselect selection.", ex2);
                            }

                            var view = window.View;
                            if (view != null) {
                                try { view.Paste(); }
                                catch {
                                    // The COMException was already logged at Verbose above. It is
                                    // logged again as an error only when the configured TraceLevel
                                    // is below Verbose, and then the Paste failure is rethrown to
                                    // the caller.
                                    if (Logger.LogLevel < System.Diagnostics.TraceLevel.Verbose)
                                    {
                                        Lantevex.QuataTor.Common.Utilities.Logging.Logger.Error("PowerPointManipulator.PasteShape: PPT Paste Method", ex);
                                    }
                                    throw;
                                }
                                finally {
                                    ComHelper.ReleaseComObject(view);
                                }
                            }
                            }
                            else
                            {
                                return false;
                            }
                        }

                        // The pasted shapes are read back through the current selection. One shape
                        // is used directly, and several are grouped so that they move as one. If
                        // grouping throws UnauthorizedAccessException, no shape is processed and
                        // false results.
                        ShapeRange shapeRangeForSelection = GetShapeRange(window);
                        if (shapeRangeForSelection != null) {
                            Shape shapeToProcess = null;

                            try {
                                if (shapeRangeForSelection.Count == 1) {
                                    shapeToProcess = shapeRangeForSelection[1];
                                } else if (shapeRangeForSelection.Count > 1) {
                                    try {
                                        shapeToProcess = shapeRangeForSelection.Group();
                                    } catch (UnauthorizedAccessException) { /* Group failed, both shapes remain in selection */ }
                                }

                                if (shapeToProcess != null) {
                                    var currentPosition = new PointF(point.X, point.Y);
                                    switch (positioningMode)
                                    {
                                        case PastePlacement.Center:
                                            // Center subtracts half the shape size, so point (480,
                                            // 270) with a 200 by 100 shape gives top-left (380,
                                            // 220). TopLeft uses the point as it is, and any other
                                            // mode throws ArgumentException out of this method.
                                            currentPosition.X -= shapeToProcess.Width / 2;
                                            currentPosition.Y -= shapeToProcess.Height / 2;
                                            break;
                                        case PastePlacement.TopLeft:
                                            // currentPosition is already the top left corner
                                            break;
                                        default:
                                            throw new ArgumentException(StringResolver.ResolveString(-1104246497), "positioningMode");
                                    }

                                    if (avoidOverlap)
                                    {
                                        // Iteratively adjust position while there are shapes in the same place
                                        var shapeSize = new SizeF(shapeToProcess.Width, shapeToProcess.Height);
                                        // Every other shape's rectangle is compared with a 0.001
                                        // tolerance on position and size. Each match shifts both
                                        // coordinates by 12 points, so (380, 220) becomes (392,
                                        // 232), then (404, 244), until no same-sized shape sits at
                                        // that spot.
                                        var existingRect = GeneratePositionMap(shapes, shapeToProcess);

                                        while (existingRect.Exists(r =>
                                                 Math.Abs(r.X - currentPosition.X) <= 0.001f &&
                                                 Math.Abs(r.Y - currentPosition.Y) <= 0.001f &&
                                                 Math.Abs(r.Width - shapeSize.Width) <= 0.001f &&
                                                 Math.Abs(r.Height - shapeSize.Height) <= 0.001f))
                                        {
                                            currentPosition.X += 12;
                                            currentPosition.Y += 12;
                                        }
                                    }

                                    try
                                    {
                                        // A failure to move the shape is only logged, and the
                                        // insertion carries on.
                                        shapeToProcess.Left = currentPosition.X;
                                        shapeToProcess.Top = currentPosition.Y;
                                    }            
                                    catch (Exception ex)
                                    {
                                        Logger.Warn("Couldn't move shape to new position.", ex);
                                    }
                                    
                                    if (applyDefaultLanguage)
                                    {
                                        // The language is set on the selection's range, whose
                                        // shapes are all visited by SetShapesLanguage.
                                        SetShapesLanguage(shapeRangeForSelection);
                                    }

                                    // Selecting the processed shape replaces the selection left by
                                    // the paste.
                                    shapeToProcess.Select(MsoTriState.msoTrue);

                                    if (!string.IsNullOrEmpty(linkedShapeName))
                                    {
                                        try
                                        {
                                            Shape namedShapeFromName = null;
                                            try {
                                                // The target is the processed shape itself when its
                                                // name matches, otherwise a group item of that name;
                                                // the target's whole text is then selected.
                                                if (shapeToProcess.Name == linkedShapeName) {
                                                    namedShapeFromName = shapeToProcess;
                                                } else {
                                                    namedShapeFromName = FindSubshapeByName(shapeToProcess, linkedShapeName);
                                                }
                                                if (namedShapeFromName != null) {
                                                    SelectParentTextFromShape(namedShapeFromName);
                                                }
                                            } finally {
                                                // Only a found subshape is released here.
                                                // shapeToProcess is released in the outer finally,
                                                // so releasing it here too would release it twice.
                                                if (namedShapeFromName != null && namedShapeFromName != shapeToProcess) {
                                                    ComHelper.ReleaseComObject(namedShapeFromName);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure is logged with the name, and the insertion
                                            // still counts as successful.
                                            Logger.Warn("Couldn't select parent text for specified shape: {Name}.", ex, linkedShapeName);
                                        }
                                    }

                                    return true;
                                }
                            } finally {
                                // The range and the processed shape are released after the return
                                // value is fixed, including on the successful path.
                                ComHelper.ReleaseComObject(shapeRangeForSelection);
                                if (shapeToProcess != null) {
                                    ComHelper.ReleaseComObject(shapeToProcess);
                                }
                            }
                        }
                    }
                    finally {
                        ComHelper.ReleaseComObject(shapes);
                    }
                }
            } finally {
                ComHelper.ReleaseComObject(slide);
            }
        }

        // Reached when there is no slide, no shapes collection, no selection range, an empty
        // range, or no shape to process.
        return false;
    }



    private static Shape GetNotesPageBodyPlaceholder(Slide slide)
    {
        // Searches the slide's notes page for the first placeholder that has a text frame and
        // whose placeholder type is Body.
        SlideRange notesPage = slide.NotesPage;
        if (notesPage != null)
        {
            try
            {
                Shapes shapes = notesPage.Shapes;
                if (shapes != null)
                {
                    try
                    {
                        for (int i = 1; i <= shapes.Count; ++i)
                        {
                            Shape shape = shapes[i];
                            if (shape != null)
                            {
                                // The flag keeps the returned shape alive, while every
                                // non-matching shape is released by the finally block;
                                // PlaceholderFormat is released even when the shape is returned.
                                bool released = false;
                                try
                                {
                                    if (shape.Type == MsoShapeType.msoPlaceholder && shape.HasTextFrame == MsoTriState.msoTrue)
                                    {
                                        PlaceholderFormat shapePlaceholder = shape.PlaceholderFormat;
                                        if (shapePlaceholder != null)
                                        {
                                            try
                                            {
                                                if (shapePlaceholder.Type == PpPlaceholderType.ppPlaceholderBody)
                                                {
                                                    // Found the "Body" placeholder for the notes page
                                                    // Caller is responsible for releasing this object
                                                    released = true; // Prevent release in outer finally block
                                                    return shape;
                                                }
                                            }
                                            finally
                                            {
                                                ComHelper.ReleaseComObject(shapePlaceholder);
                                            }
                                        }
                                    }
                                }
                                finally
                                {
                                    if (!released)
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
                ComHelper.ReleaseComObject(notesPage);
            }
        }
        return null; // Notes page body placeholder not found
    }


    private static string GetText(Shape shape)
    {
        if (shape.HasTextFrame == MsoTriState.msoTrue)
        {
            var textFrame = shape.TextFrame;
            if (textFrame != null) {
                try {
                    var textRange = textFrame.TextRange;
                    if (textRange != null) {
                        try {
                            // The text is trimmed, and an empty string is returned when the shape
                            // has no text frame.
                            return textRange.Text.Trim();
                        }
                        finally {
                            ComHelper.ReleaseComObject(textRange);
                        }
                    }
                }
                finally {
                    ComHelper.ReleaseComObject(textFrame);
                }
            }
        }
        return string.Empty;
    }

    private static List<PointF> GeneratePositionMap(Shapes shapes)
    {
        // Collects the top-left corners of all shapes in collection order, releasing each shape
        // after reading it.
        var res = new List<PointF>();
        for (int i = 1; i <= shapes.Count; i++)
        {
            var sh = shapes[i];
            try {
                res.Add(new PointF(sh.Left, sh.Top));
            }
            finally {
                ComHelper.ReleaseComObject(sh);
            }
        }
        return res;
    }
    private static List<RectangleF> GeneratePositionMap(Shapes shapes, Shape exception)
    {
        // Like the point version, but with full rectangles. Null entries and the entry whose
        // reference equals exception are skipped, so the shape being placed does not match itself
        // in FinalizeInsertion's overlap loop.
        var res = new List<RectangleF>();
        for (int i = 1; i <= shapes.Count; i++)
        {
            var sh = shapes[i];
            if (sh == null) continue;
            try
            {
                // Get properties only if 'sh' is not 'exception'
                if (sh != exception)
                {
                    res.Add(new RectangleF(sh.Left, sh.Top, sh.Width, sh.Height));
                }
                // 'sh' is released in the finally block.
            }
            finally
            {
                // Ensure 'sh' is always released if it's not null.
                ComHelper.ReleaseComObject(sh);
            }
        }
        return res;
    }
    private static Shape FindSubshapeByName(Shape shape, string name)
    {
        // Only group shapes are searched. The first group item with an exactly matching name is
        // returned for the caller to release, and every non-matching item is released; a non-group
        // or no match gives null.
        if (shape.Type == MsoShapeType.msoGroup)
        {
            GroupShapes subshapes = shape.GroupItems;
            try
            {
                for (int i = 1; i <= subshapes.Count; ++i)
                {
                    Shape currentSubshape = subshapes[i];
                    bool shouldReturn = false;
                    try {
                        if (currentSubshape.Name == name) {
                            shouldReturn = true;
                            return currentSubshape;
                        }
                    } finally {
                        if (!shouldReturn) {
                            ComHelper.ReleaseComObject(currentSubshape);
                        }
                    }
                }
            }
            finally
            {
                ComHelper.ReleaseComObject(subshapes);
            }
        }

        return null;
    }
    private static void SelectParentTextFromShape(Shape shape)
    {
        // Selects the shape's entire text range; a shape without a text frame is left as it is.
        if (shape.HasTextFrame == MsoTriState.msoTrue)
        {
            TextFrame textFrame = shape.TextFrame;
            if (textFrame != null) {
                try {
                    TextRange textRange = textFrame.TextRange;
                    if (textRange != null) {
                        try {
                            textRange.Select();
                        }
                        finally {
                            ComHelper.ReleaseComObject(textRange);
                        }
                    }
                }
                finally {
                    ComHelper.ReleaseComObject(textFrame);
                }
            }
        }
    }

    #endregion

}
