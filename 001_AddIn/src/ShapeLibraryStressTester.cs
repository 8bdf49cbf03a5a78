/*
 * Drives a time-limited random stress run against a shape library by mixing palette edits with
 * round trips through PowerPoint slides and the clipboard. Run loops until Stop is called or the
 * running time ends, pumping Windows messages after each action so the UI stays live. Each pass
 * picks one weighted action, and the action draws its targets from a fresh flattened walk of the
 * category tree. Actions that need new shape data create a temporary slide shape, select it, copy
 * it to the clipboard, read back the data stream and a screenshot, hand them to the library, and
 * then delete the slide shape. All random choices share one Random instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.PowerPoint;
using Lantevex.QuataTor.AddIn.TaskPanes;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Model.ShapeLibrary.Properties;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls;
using MsoTextOrientation = Microsoft.Office.Core.MsoTextOrientation;

internal sealed class ShapeLibraryStressTester
{
    #region Private Fields

    /// <summary>
    /// Shape collection of the slide the temporary test shapes are added to and deleted from.
    /// </summary>
    private readonly Shapes _shapes;
    private readonly IShapeLibrary _shapeLibrary;
    private readonly ShapeLibraryTaskPaneContainer _taskPaneContainer;
    /// <summary>
    /// Set at the start of each Run; together with _runningTime it gives the deadline that the loop
    /// compares against the current UTC time.
    /// </summary>
    private DateTime _startedAt;
    private readonly TimeSpan _runningTime;
    /// <summary>
    /// Guards Run against being entered twice, which could otherwise happen through the DoEvents
    /// call inside its own loop.
    /// </summary>
    private bool _running;
    /// <summary>
    /// Set by Stop and read by the Run loop, so a Stop raised from a UI event pumped by DoEvents
    /// ends the run after the current action.
    /// </summary>
    private bool _cancelled;
    /// <summary>
    /// Created without a seed, so each run performs a different sequence of actions.
    /// </summary>
    private readonly Random _random = new Random();

    #endregion

    #region Implementation - Public

    /// <summary>
    /// All three references are required; runningTime is not checked, and a zero or negative value
    /// makes Run end without performing any action.
    /// </summary>
    public ShapeLibraryStressTester(Shapes shapes, IShapeLibrary shapeLibrary, ShapeLibraryTaskPaneContainer taskPaneContainer, TimeSpan runningTime)
    {
        if (shapes == null)
            throw new ArgumentNullException("shapes");
        if (shapeLibrary == null)
            throw new ArgumentNullException("shapeLibrary");
        if (taskPaneContainer == null)
            throw new ArgumentNullException("taskPaneContainer");
        _shapes = shapes;
        _shapeLibrary = shapeLibrary;
        _taskPaneContainer = taskPaneContainer;
        _runningTime = runningTime;
    }


    /// <summary>
    /// Blocks the calling thread for up to the running time. Example: with 60 seconds the loop
    /// keeps starting actions while the start time plus 60 s is still later than now, so the last
    /// action can begin just before the deadline and run past it.
    /// </summary>
    public void Run()
    {
        if (_running)
            throw new InvalidOperationException("Task already running.");
        _cancelled = false;
        _startedAt = DateTime.UtcNow;
        _running = true;
        Logger.Info("Random actions task started (maximum running time {0} s).", Convert.ToInt32(_runningTime.TotalSeconds));
        while (!_cancelled && _startedAt.Add(_runningTime) > DateTime.UtcNow)
        {
            PerformRandomAction();
            // Lets PowerPoint and the task pane handle pending messages between actions, including
            // a click that calls Stop.
            System.Windows.Forms.Application.DoEvents();
        }
        Logger.Info("Random actions task finished.");
        _running = false;
    }


    /// <summary>
    /// Only sets a flag, so the run stops when the loop next checks it, not in the middle of an
    /// action.
    /// </summary>
    public void Stop()
    {
        _cancelled = true;
    }

    #endregion Implementation - Public

    #region Implementation - Auxiliary

    /// <summary>
    /// Renders bold Tahoma text centred on a solid background; the returned bitmap belongs to the
    /// caller, who must dispose it.
    /// </summary>
    static private Bitmap RenderText(String text, int width, int height, Color backgroundColor, Color foregroundColor, float fontSize)
    {
        using (System.Drawing.Font font = new System.Drawing.Font("Tahoma", fontSize, FontStyle.Bold, GraphicsUnit.Point))
        {
            RectangleF textBounds; SizeF textSize;
            using (Bitmap emptyBitmap = new Bitmap(1, 1))
            using (Graphics emptyGraphics = Graphics.FromImage(emptyBitmap))
            {
                // Measuring on a throwaway 1x1 bitmap gives the wrapped size of the text at the
                // target width before the real bitmap exists.
                textSize = emptyGraphics.MeasureString(text, font, width);
                // Centres the measured block. Example: width 400 and height 200 with text
                // measuring 100 by 20 give bounds starting at (150, 90).
                textBounds = new RectangleF((width - textSize.Width) / 2.0f, (height - textSize.Height) / 2.0f, textSize.Width, textSize.Height);
            }

            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(backgroundColor);
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                using (SolidBrush brush = new SolidBrush(foregroundColor))
                    graphics.DrawString(text, font, brush, textBounds);
            }
            return bitmap;
        }
    }


    private void PerformRandomAction()
    {
        // Next(0, 25) yields 0 to 24, so the case counts act as weights: shape creation gets 10 of
        // 25 (40 %), modify and insert get 3 each (12 %), category rename gets 2 (8 %), and the
        // other seven actions get 1 each (4 %).
        switch (_random.Next(0, 25))
        {
            case 0: case 1: case 2: case 3: case 4: case 5: case 6:
            case 7: case 8: case 9:
                PerformRandomAction_PaletteShapeCreate();
                break;
            case 10: case 11: case 12:
                PerformRandomAction_PaletteShapeModify();
                break;
            case 13:
                PerformRandomAction_PaletteShapeDelete();
                break;
            case 14: case 15: case 16:
                PerformRandomAction_PaletteShapeInsert();
                break;
            case 17:
                PerformRandomAction_PaletteCategoryCreate();
                break;
            case 18: case 19:
                PerformRandomAction_PaletteCategoryRename();
                break;
            case 20:
                PerformRandomAction_PaletteCategoryDelete();
                break;
            case 21:
                PerformRandomAction_PaletteShapeCopy();
                break;
            case 22:
                PerformRandomAction_PaletteShapeMove();
                break;
            case 23:
                PerformRandomAction_PaletteCategoryCopy();
                break;
            case 24:
                PerformRandomAction_PaletteCategoryMove();
                break;
            default:
                throw new InvalidOperationException();
        }
    }


    private String RandomString(int minLength, int maxLength)
    {
        StringBuilder sb = new StringBuilder();
        // The loop condition draws a new bound on every pass, so the loop ends at the first pass
        // whose draw does not exceed i. With minLength 1 the first draw is at least 1, so the
        // string always has at least one character.
        for (int i = 0; i < _random.Next(minLength, maxLength + 1); i++)
            sb.Append(Char.ConvertFromUtf32(_random.Next(32, 127)));
        return sb.ToString();
    }


    /// <summary>
    /// Returns one of two fixed semicolon-separated tag lists or an empty string, each with equal
    /// chance.
    /// </summary>
    private String RandomTags()
    {
        switch (_random.Next(0, 3))
        {
            case 0:
                return "red;fish;box;";
            case 1:
                return "yellow;ball;chair;";
            case 2:
                return "";
            default:
                throw new InvalidOperationException();
        }
    }


    private Color RandomColor()
    {
        return Color.FromArgb(_random.Next(0, 256), _random.Next(0, 256), _random.Next(0, 256));
    }


    /// <summary>
    /// Adds a random shape to the slide and returns it; the caller owns the COM reference and must
    /// release it.
    /// </summary>
    private Shape RandomShape(bool isGroupMember)
    {
        Shape shape = null;
        // For group members the range shrinks from 0..11 to 0..9, so a group never contains
        // another group or a table.
        switch (_random.Next(0, 12 - ((isGroupMember) ? 2 : 0)))
        {
            case 0:
                shape = _shapes.AddCallout(Microsoft.Office.Core.MsoCalloutType.msoCalloutFour,
                    (float)_random.Next(0, 200), (float)_random.Next(0, 200), (float)_random.Next(10, 200), (float)_random.Next(10, 200));
                break;
            case 1:
                shape = _shapes.AddLine(
                    (float)_random.Next(100), (float)_random.Next(100), (float)(100 + _random.Next(200)), (float)(100 + _random.Next(200)));
                break;
            case 2:
                // Picture shapes are built from a rendered random text image between 10 and 1999
                // pixels on each side.
                using (Bitmap bitmap = RenderText(RandomString(1, 50), _random.Next(10, 2000), _random.Next(10, 2000),
                    RandomColor(), RandomColor(), (float)_random.Next(5, 50)))
                {
                    // The image is written to a uniquely named temporary PNG because AddPicture
                    // loads from a file; the finally block deletes that file even when AddPicture
                    // fails.
                    String tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
                    bitmap.Save(tempPath, ImageFormat.Png);
                    try
                    {
                        shape = _shapes.AddPicture(tempPath, Microsoft.Office.Core.MsoTriState.msoFalse,
                            Microsoft.Office.Core.MsoTriState.msoTrue, (float)_random.Next(300), (float)_random.Next(100), (float)bitmap.Width, (float)bitmap.Height);
                    }
                    finally
                    {
                        File.Delete(tempPath);
                    }
                }
                break;
            case 3: case 4: case 5: case 6: case 7:
                // Picks a random autoshape value between rectangle and line-inverse inclusive; the
                // +1 is needed because the upper bound of Next is exclusive.
                Microsoft.Office.Core.MsoAutoShapeType autoShapeType =
                    (Microsoft.Office.Core.MsoAutoShapeType)_random.Next((int)Microsoft.Office.Core.MsoAutoShapeType.msoShapeRectangle,
                    (int)Microsoft.Office.Core.MsoAutoShapeType.msoShapeLineInverse + 1);
                // Replaces the not-primitive value that this numeric range can yield with a
                // rectangle.
                if (autoShapeType == Microsoft.Office.Core.MsoAutoShapeType.msoShapeNotPrimitive)
                    autoShapeType = Microsoft.Office.Core.MsoAutoShapeType.msoShapeRectangle;
                shape = _shapes.AddShape(autoShapeType, (float)_random.Next(0, 200),
                    (float)_random.Next(0, 200), (float)_random.Next(10, 200), (float)_random.Next(10, 200));
                break;
            case 8:
                shape = _shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal,
                    (float)_random.Next(0, 200), (float)_random.Next(0, 200), (float)_random.Next(50, 200), (float)_random.Next(20, 200));
                ShapeTextHelper.SetShapeText(shape, RandomString(1, 50));
                break;
            case 9:
                shape = _shapes.AddTextEffect(Microsoft.Office.Core.MsoPresetTextEffect.msoTextEffect1, RandomString(1, 50),
                    "Tahoma", (float)_random.Next(5, 40), Microsoft.Office.Core.MsoTriState.msoTrue,
                    Microsoft.Office.Core.MsoTriState.msoFalse, (float)_random.Next(200), (float)_random.Next(200));
                break;
            case 10:
                List<Shape> subShapes = new List<Shape>();
                // As in RandomString, the bound is drawn again on each pass; the first two passes
                // always succeed because every draw is at least 2, so a group always has at least
                // two members.
                for (int i = 0; i < _random.Next(2, 10); i++)
                    subShapes.Add(RandomShape(true));
                try
                {
                    // Builds the range from the member shapes' names, so grouping relies on those
                    // names identifying the new shapes.
                    ShapeRange range = _shapes.Range(subShapes.Select(sh => sh.Name).ToArray());
                    if (range != null)
                    {
                        try
                        {
                            shape = range.Group();
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(range);
                        }
                    }
                }
                finally
                {
                    // The member references are released whether grouping succeeds or not; the
                    // returned group is a separate object.
                    for (int i = 0; i < subShapes.Count; i++)
                        ComHelper.ReleaseComObject(subShapes[i]);
                }
                break;
            case 11:
                shape = _shapes.AddTable(_random.Next(1, 20), _random.Next(1, 20),
                    (float)_random.Next(200), (float)_random.Next(200), (float)_random.Next(100, 400), (float)_random.Next(50, 200));
                break;
            default:
                throw new InvalidOperationException();
        }

        return shape;
    }


    /// <summary>
    /// Returns the direct subcategories of the given category followed by all their descendants,
    /// but not the category itself.
    /// </summary>
    private IEnumerable<ICategory> FindCategoriesRecursive(ICategory parentCategory)
    {
        List<ICategory> categories = new List<ICategory>(parentCategory.Categories);
        foreach (ICategory subCategory in parentCategory.Categories)
            categories.AddRange(FindCategoriesRecursive(subCategory));

        return categories;
    }

    /// <summary>
    /// Flattens the whole tree, top-level categories plus every descendant, so each category has an
    /// equal chance of being chosen; returns null when the library has no categories.
    /// </summary>
    private ICategory RandomCategory()
    {
        List<ICategory> categories = new List<ICategory>(_shapeLibrary.Categories);
        foreach (ICategory category in _shapeLibrary.Categories)
            categories.AddRange(FindCategoriesRecursive(category));
        if (categories.Count > 0)
            return categories[_random.Next(0, categories.Count)];
        return null;
    }


    /// <summary>
    /// Collects the category's own shapes and, depth first, those of every subcategory.
    /// </summary>
    private IEnumerable<IShape> FindShapesRecursive(ICategory category)
    {
        List<IShape> shapes = new List<IShape>(category.Shapes);
        foreach (ICategory subCategory in category.Categories)
            shapes.AddRange(FindShapesRecursive(subCategory));

        return shapes;
    }


    /// <summary>
    /// Picks uniformly among shapes at any depth of the tree, or returns null when there are none.
    /// </summary>
    private IShape RandomShape()
    {
        List<IShape> shapes = new List<IShape>();
        foreach (ICategory category in _shapeLibrary.Categories)
            shapes.AddRange(FindShapesRecursive(category));
        if (shapes.Count > 0)
            return shapes[_random.Next(0, shapes.Count)];
        return null;
    }


    /// <summary>
    /// Reads data for the shapes currently selected in PowerPoint by copying them and reading back
    /// the clipboard. On any failure Data stays null, so callers must check Data and Screenshot
    /// before use; Position is not set here.
    /// </summary>
    private ShapeDataRequestedEventArgs RequestShapeData()
    {
        // Extract shape data from PowerPoint.
        ShapeDataRequestedEventArgs eventArgs = new ShapeDataRequestedEventArgs();
        String shapeFormat = null;
        ShapeRange shapeRange = PowerPointHelper.GetSelectedShapes();
        if (shapeRange != null)
        {
            try
            {
                // Copy currently selected shapes to clipboard.
                shapeRange.Copy();
                // Pumps messages after the copy so the clipboard content is in place before it is
                // read.
                System.Windows.Forms.Application.DoEvents();

                // Retrieve shape data from clipboard.
                Stream stream = ClipboardHelper.GetShapeData(out shapeFormat);
                eventArgs.Data = stream;

                // Check stream for null bytes.
                if (stream != null)
                {
                    // A leading zero byte is only logged here. The stream is still used, from its
                    // start.
                    stream.Seek(0, SeekOrigin.Begin);
                    if (stream.ReadByte() == 0)
                    {
                        Logger.Warn("Seems to be internal error of PowerPoint, using safe workaround.");
                    }
                    stream.Seek(0, SeekOrigin.Begin);
                }

                if (eventArgs.Data == null)
                {
                    Logger.Error("No data in clipboard.");
                }
            }
            finally
            {
                ComHelper.ReleaseComObject(shapeRange);
            }
        }
        else
            Logger.Error("Invalid or empty shape range selection.");

        // The format and screenshot are only read when shape data was found, so a failed copy
        // leaves both unset.
        if (eventArgs.Data != null)
        {
            eventArgs.DataFormat = shapeFormat;
            // Retrieve screenshot from clipboard.
            eventArgs.Screenshot = ClipboardHelper.GetShapeScreenshot();
            if (eventArgs.Screenshot == null)
            {
                Logger.Error("Failed to retrieve screenshot.");
            }
        }

        return eventArgs;
    }

    /// <summary>
    /// Creates a temporary slide shape, stores its clipboard data and a 96x96 icon in a random
    /// category as a new palette shape, then deletes the slide shape.
    /// </summary>
    private void PerformRandomAction_PaletteShapeCreate()
    {
        Logger.Info("Performing random task \"Create new palette shape\"...");
        // Create new PowerPoint shape.
        Shape shape = RandomShape(false);
        if (shape != null)
        {
            try
            {
                // Find category to add shape to.
                ICategory targetCategory = null;
                // With no top-level category a new one is created, so the later RandomCategory
                // call would only run when it cannot return null.
                if (_shapeLibrary.Categories.Count() == 0)
                    targetCategory = _shapeLibrary.AddCategory(RandomString(1, 50)).Execute();
                else
                    targetCategory = RandomCategory();

                // The shape must be selected, and messages pumped, before RequestShapeData reads
                // the selection.
                shape.Select(Microsoft.Office.Core.MsoTriState.msoTrue);
                System.Windows.Forms.Application.DoEvents();
                ShapeDataRequestedEventArgs requestShapeData = RequestShapeData();
                if (requestShapeData.Data != null && requestShapeData.Screenshot != null)
                {
                    Image scaledScreenshot = Utils.ScaleDownImage(requestShapeData.Screenshot, new Size(96, 96));
                    String newName = RandomString(1, 50);
                    var request = targetCategory.AddShape(scaledScreenshot, requestShapeData.Screenshot, requestShapeData.Data,
                        requestShapeData.DataFormat, "", requestShapeData.Position, newName, RandomTags());
                    // The images are disposed only when the request reports completion, because
                    // the request still holds them after Execute returns.
                    request.Complete += delegate(object sender, EventArgs e)
                        {
                            requestShapeData.Screenshot.Dispose();
                            scaledScreenshot.Dispose();
                        };
                    Logger.Verbose("Adding shape \"{0}\" to palette...", newName);
                    request.Execute();
                }
                // The slide shape is deleted even when no data was read, so failed attempts leave
                // no shapes behind on the slide.
                shape.Delete();
            }
            finally
            {
                ComHelper.ReleaseComObject(shape);
            }
        }
    }

    /// <summary>
    /// Splits modifications evenly among replacing data, renaming and changing tags.
    /// </summary>
    private void PerformRandomAction_PaletteShapeModify()
    {
        Logger.Info("Performing random task \"Modify shape in palette\"...");
        switch (_random.Next(0, 3))
        {
            case 0:
                PerformRandomAction_PaletteShapeReplaceData();
                break;
            case 1:
                PerformRandomAction_PaletteShapeRename();
                break;
            case 2:
                PerformRandomAction_PaletteShapeTags();
                break;
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Overwrites an existing palette shape's position, icon, preview, data and format with those
    /// of a new random slide shape.
    /// </summary>
    private void PerformRandomAction_PaletteShapeReplaceData()
    {
        Shape shape = RandomShape(false);
        if (shape != null)
        {
            try
            {
                shape.Select(Microsoft.Office.Core.MsoTriState.msoTrue);
                System.Windows.Forms.Application.DoEvents();
                IShape targetShape = RandomShape();
                if (targetShape != null)
                {
                    Logger.Verbose("Replacing data of shape \"{0}\" in palette...", targetShape.Name);
                    ShapeDataRequestedEventArgs requestShapeData = RequestShapeData();
                    if (requestShapeData.Data != null && requestShapeData.Screenshot != null)
                    {
                        Image scaledScreenshot = Utils.ScaleDownImage(requestShapeData.Screenshot, new Size(96, 96));
                        try
                        {
                            Dictionary<ShapeProperty, object> properties = new Dictionary<ShapeProperty, object>();
                            properties.Add(ShapeProperty.Position, requestShapeData.Position);
                            properties.Add(ShapeProperty.Icon, scaledScreenshot);
                            properties.Add(ShapeProperty.Preview, requestShapeData.Screenshot);
                            properties.Add(ShapeProperty.Data, requestShapeData.Data);
                            properties.Add(ShapeProperty.DataFormat, requestShapeData.DataFormat);
                            targetShape.SetProperties(properties).Execute();
                        }
                        finally
                        {
                            // Unlike shape creation, the images are disposed right after Execute
                            // returns.
                            requestShapeData.Screenshot.Dispose();
                            scaledScreenshot.Dispose();
                        }
                    }
                }
                shape.Delete();
            }
            finally
            {
                ComHelper.ReleaseComObject(shape);
            }
        }
    }

    /// <summary>
    /// One time in six a top-level category is added; otherwise a subcategory is added under a
    /// random category, falling back to top level when the library is empty.
    /// </summary>
    private void PerformRandomAction_PaletteCategoryCreate()
    {
        Logger.Info("Performing random task \"Create new palette category\"...");
        switch (_random.Next(0, 6))
        {
            case 0:
                _shapeLibrary.AddCategory(RandomString(1, 50)).Execute();
                break;
            case 1: case 2: case 3: case 4: case 5:
                ICategory category = RandomCategory();
                if (category != null)
                    category.AddCategory(RandomString(1, 50)).Execute();
                else
                    _shapeLibrary.AddCategory(RandomString(1, 50)).Execute();
                break;
            default:
                throw new InvalidOperationException();
        }
    }

    private void PerformRandomAction_PaletteShapeRename()
    {
        IShape shape = RandomShape();
        if (shape != null)
            shape.Name = RandomString(1, 50);
    }

    private void PerformRandomAction_PaletteShapeTags()
    {
        IShape shape = RandomShape();
        if (shape != null)
            shape.Tags = RandomTags();
    }

    /// <summary>
    /// Removes the shape through its owning category, which must therefore be set for every shape
    /// in the tree.
    /// </summary>
    private void PerformRandomAction_PaletteShapeDelete()
    {
        Logger.Info("Performing random task \"Delete shape from palette\"...");
        IShape shape = RandomShape();
        if (shape != null)
            shape.Category.RemoveShape(shape).Execute();
    }

    /// <summary>
    /// Pastes a stored palette shape onto the active slide using its data and format, then deletes
    /// whatever is selected afterwards so the slide does not fill up.
    /// </summary>
    private void PerformRandomAction_PaletteShapeInsert()
    {
        Logger.Info("Performing random task \"Replace shape in palette\"...");
        IShape shape = RandomShape();
        if (shape != null)
        {
            Logger.Verbose("Replacing shape \"{0}\" in palette...", shape.Name);
            Stream inputStream = shape.Data;
            // The third argument is a random true or false, so both variants of the paste get
            // exercised.
            if (!PowerPointHelper.PasteIntoActiveWindow(inputStream, shape.DataFormat, Convert.ToBoolean(_random.Next(0, 2)),
                shape.EditShapeName, _taskPaneContainer))
                Logger.Warn("Drag & drop to slide failed (dataFormat=\"{0}\", altText=\"{1}\").", shape.Name, shape.DataFormat);
            Selection selection = PowerPointHelper.GetSelection();
            if (selection != null)
            {
                try
                {
                    // A COMException from deleting the selection is only logged, so the run
                    // carries on.
                    try
                    {
                        selection.Delete();
                    }
                    catch (System.Runtime.InteropServices.COMException comExc)
                    {
                        Logger.Warn("Unable to delete CloneShape copy.", comExc);
                    }
                }
                finally
                {
                    ComHelper.ReleaseComObject(selection);
                }
            }
        }
    }

    /// <summary>
    /// Picks evenly among renaming, toggling whether shape names are shown, and setting one of the
    /// four icon sizes.
    /// </summary>
    private void PerformRandomAction_PaletteCategoryRename()
    {
        Logger.Info("Performing random task \"Rename category in palette\"...");
        ICategory category = RandomCategory();
        if (category != null)
        {
            switch (_random.Next(0, 3))
            {
                case 0:
                    category.Name = RandomString(1, 50);
                    break;
                case 1:
                    category.ShowShapeNames = !category.ShowShapeNames;
                    break;
                case 2:
                    switch (_random.Next(0, 4))
                    {
                        case 0:
                            category.ShapeIconSize = ShapeIconSize.SmallSize;
                            break;
                        case 1:
                            category.ShapeIconSize = ShapeIconSize.MediumSize;
                            break;
                        case 2:
                            category.ShapeIconSize = ShapeIconSize.LargeSize;
                            break;
                        case 3:
                            category.ShapeIconSize = ShapeIconSize.VeryLargeSize;
                            break;
                        default:
                            throw new InvalidOperationException();
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// A category with a parent is removed through that parent; a top-level category is removed
    /// through the library.
    /// </summary>
    private void PerformRandomAction_PaletteCategoryDelete()
    {
        Logger.Info("Performing random task \"Delete category from palette\"...");
        ICategory category = RandomCategory();
        if (category != null)
        {
            if (category.ParentCategory != null)
                category.ParentCategory.RemoveCategory(category).Execute();
            else
                _shapeLibrary.RemoveCategory(category).Execute();
        }
    }

    /// <summary>
    /// The target may be the shape's own category, so copies into the same category are part of the
    /// test.
    /// </summary>
    private void PerformRandomAction_PaletteShapeCopy()
    {
        Logger.Info("Performing random task \"Copy shape in palette\"...");
        IShape shape = RandomShape();
        if (shape != null)
        {
            ICategory targetCategory = RandomCategory();
            if (targetCategory != null)
            {
                shape.CopyTo(targetCategory).Execute();
            }
        }
    }

    private void PerformRandomAction_PaletteShapeMove()
    {
        Logger.Info("Performing random task \"Move shape in palette\"...");
        IShape shape = RandomShape();
        if (shape != null)
        {
            ICategory targetCategory = RandomCategory();
            // Moves into the shape's current category are skipped.
            if (targetCategory != null && targetCategory != shape.Category)
            {
                shape.MoveTo(targetCategory).Execute();
            }
        }
    }

    /// <summary>
    /// Five times in six the copy goes into a random category and once into the library's top
    /// level.
    /// </summary>
    private void PerformRandomAction_PaletteCategoryCopy()
    {
        Logger.Info("Performing random task \"Copy shape in palette\"...");
        ICategory category = RandomCategory();
        if (category != null)
        {
            ICategory targetCategory;
            switch (_random.Next(0, 6))
            {
                case 0: case 1: case 2: case 3: case 4:
                    targetCategory = RandomCategory();
                    break;
                case 5: // Library
                    targetCategory = null;
                    break;
                default:
                    throw new InvalidOperationException();
            }
            if (targetCategory != null)
            {
                // A category cannot be copied into itself or into one of its own descendants, so
                // such picks end the action without a copy.
                if (targetCategory == category || targetCategory.IsDescendantOf(category))
                    return;
            }
            if (targetCategory != null)
                category.CopyTo(targetCategory, null).Execute();
            else
                category.CopyTo(category.ShapeLibrary, null, false).Execute();
        }
    }

    private void PerformRandomAction_PaletteCategoryMove()
    {
        Logger.Info("Performing random task \"Move category in palette\"...");
        ICategory category = RandomCategory();
        if (category != null)
        {
            ICategory targetCategory = RandomCategory();
            // Picking the current parent redirects the move to the top level. Example: for
            // category B under A, drawing A as target moves B to the library's top level instead.
            if (targetCategory == category.ParentCategory)
                targetCategory = null;
            if (targetCategory != null)
            {
                // Moves into the category itself or its own subtree are skipped, as for copies.
                if (targetCategory == category || targetCategory.IsDescendantOf(category))
                    return;
            }
            if (targetCategory != null)
                category.MoveTo(targetCategory).Execute();
            else
                category.MoveTo(category.ShapeLibrary).Execute();
        }
    }

    #endregion
}
