using System;
using System.Collections.Generic;
using System.Linq;
using Drawing = System.Drawing;
using Imaging = System.Drawing.Imaging;
using IO = System.IO;
using Runtime = System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Lantevex.QuataTor.AddIn.Ppt;
using Lantevex.QuataTor.AddIn.TaskPanes;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.UI.ShapeLibraryTaskPane.Controls;

namespace Lantevex.QuataTor.AddIn.Tests
{
    /// <summary>
    /// Stress test for the shape library feature.<br />
    /// It runs random tasks to create/modify shapes and modify categories.
    /// </summary>
    internal sealed class StressTest
    {
        private Shapes _shapes;
        private IShapeLibrary _shapeLibrary;
        private ShapeLibraryTaskPaneContainer _shapeLibraryTaskPaneContainer;
        private DateTime _lastTestDateTime;
        private TimeSpan _maximumDuration;
        private bool _running;
        private bool _stop;
        private Random _random = new Random();

        /// <param name="shapes">Shapes in the slide to use in the stress test.</param>
        /// <param name="shapeLibrary">Shape library to use in the stress test.</param>
        /// <param name="shapeLibraryTaskPaneContainer">Shape library task pane instance to use in the stress test.</param>
        /// <param name="maximumDuration">Maximum duration before the stress test stops after the Run method is called.</param>
        public StressTest(Shapes shapes, IShapeLibrary shapeLibrary, ShapeLibraryTaskPaneContainer shapeLibraryTaskPaneContainer, TimeSpan maximumDuration)
        {
            if (shapes == null)
                throw new ArgumentNullException("shapes");
            if (shapeLibrary == null)
                throw new ArgumentNullException("shapeLibrary");
            if (shapeLibraryTaskPaneContainer == null)
                throw new ArgumentNullException("shapeLibraryTaskPaneContainer");

            _shapes = shapes;
            _shapeLibrary = shapeLibrary;
            _shapeLibraryTaskPaneContainer = shapeLibraryTaskPaneContainer;
            _maximumDuration = maximumDuration;
        }

        /// <summary>
        /// Starts the stress test.
        /// </summary>
        /// <exception cref="InvalidOperationException">Stress test is already running.</exception>
        public void Run()
        {
            if (_running)
                throw new InvalidOperationException("Stress test is already running.");

            // Reset before the loop so that a Stop call left over from an earlier run does not end
            // this run at once.
            _stop = false;
            // The deadline is measured from this moment, so the test runs for roughly the maximum
            // duration after Run is called. A task that is in progress when the deadline passes
            // still runs to completion.
            _lastTestDateTime = DateTime.UtcNow;
            _running = true;
            Logger.Info("Running stress test for {0} seconds.", Convert.ToInt32(_maximumDuration.TotalSeconds));

            // Stop only sets a flag, so the run ends after the current task and its DoEvents have
            // finished. A maximum duration of zero or less means no task runs at all.
            while (!_stop && _lastTestDateTime.Add(_maximumDuration) > DateTime.UtcNow)
            {
                RunRandomTask();
                // This pumps window messages between tasks so the task pane and any Stop request
                // get processed. It also means Stop can be called from a handler while this loop
                // is on the stack.
                Application.DoEvents();
            }

            Logger.Info("Stop stress test.");
            // This is only cleared when the loop ends normally. If a task throws, the exception
            // leaves Run with the flag still set, and every later call to Run will throw
            // InvalidOperationException.
            _running = false;
        }

        /// <summary>
        /// Stops the stress test.
        /// </summary>
        public void Stop()
        {
            _stop = true;
        }

        /// <summary>
        /// Creates a bitmap from a string of text, centered, in the given colors.
        /// </summary>
        /// <param name="text">Text to draw in the bitmap.</param>
        /// <param name="width">Width of the resulting bitmap.</param>
        /// <param name="height">Height of the resulting bitmap.</param>
        /// <param name="backgroundColor">Background color of the bitmap.</param>
        /// <param name="foregroundColor">Color of the text.</param>
        /// <param name="fontSize">Font size of the text.</param>
        /// <returns>The resulting bitmap.</returns>
        private static Drawing.Bitmap CreateBitmapFromString(string text, int width, int height, Drawing.Color backgroundColor, Drawing.Color foregroundColor, float fontSize)
        {
            using (Drawing.Font font = new Drawing.Font("Arial", fontSize, Drawing.FontStyle.Bold, Drawing.GraphicsUnit.Point))
            {
                Drawing.RectangleF stringRectangle;
                // The text is measured on a throwaway 1x1 bitmap because the size of the real
                // bitmap must already be known when it is created. Text that is wider than the
                // bitmap wraps at the given width.
                using (Drawing.Bitmap outputBitmap = new Drawing.Bitmap(1, 1))
                {
                    using (Drawing.Graphics outputGraphics = Drawing.Graphics.FromImage(outputBitmap))
                    {
                        Drawing.SizeF stringSize = outputGraphics.MeasureString(text, font, width);
                        // The text is centered. For example, in a 200x100 bitmap a 120x30 string
                        // starts at (40, 35). If the wrapped text is taller than the bitmap, the Y
                        // offset is negative and the text is clipped.
                        stringRectangle = new Drawing.RectangleF((width - stringSize.Width) / 2, (height - stringSize.Height) / 2, stringSize.Width, stringSize.Height);
                    }
                }

                // This bitmap is not disposed here because ownership passes to the caller.
                Drawing.Bitmap bitmap = new Drawing.Bitmap(width, height);

                using (Drawing.Graphics graphics = Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.Clear(backgroundColor);
                    graphics.TextRenderingHint = Drawing.Text.TextRenderingHint.AntiAlias;

                    using (Drawing.SolidBrush brush = new Drawing.SolidBrush(foregroundColor))
                    {
                        graphics.DrawString(text, font, brush, stringRectangle);
                    }
                }

                return bitmap;
            }
        }

        /// <summary>
        /// Runs a random task among the ones in the list.
        /// </summary>
        private void RunRandomTask()
        {
            // The bounds give 25 equally likely values. The share of case labels sets how often
            // each task runs: adds are 10/25, updates 3/25, inserts 3/25, category updates 2/25,
            // and each of the other tasks 1/25. If a task is added, the upper bound must be raised
            // as well, or the new case will never be reached.
            switch (_random.Next(0, 25))
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    ShapeLibraryTask_AddShapeToLibrary();
                    break;
                case 10:
                case 11:
                case 12:
                    ShapeLibraryTask_UpdateShapeInLibrary();
                    break;
                case 13:
                    ShapeLibraryTask_DeleteShapeFromLibrary();
                    break;
                case 14:
                case 15:
                case 16:
                    ShapeLibraryTask_InsertShapeFromLibrary();
                    break;
                case 17:
                    ShapeLibraryTask_UpdateShapeLibrary();
                    break;
                case 18:
                case 19:
                    ShapeLibraryTask_UpdateCategory();
                    break;
                case 20:
                    ShapeLibraryTask_DeleteCategory();
                    break;
                case 21:
                    ShapeLibraryTask_CopyShapeToCategory();
                    break;
                case 22:
                    ShapeLibraryTask_MoveShapeToCategory();
                    break;
                case 23:
                    ShapeLibraryTask_CopyCategoryToCategory();
                    break;
                case 24:
                    ShapeLibraryTask_MoveCategoryToCategory();
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Creates a string of random printable ASCII characters.
        /// </summary>
        /// <param name="minimumLength">Minimum length of the string.</param>
        /// <param name="maximumLength">Maximum length of the string, inclusive.</param>
        /// <returns>String consisting of random characters.</returns>
        private string CreateRandomString(int minimumLength, int maximumLength)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // The loop bound is evaluated again on every pass, so each iteration draws a new
            // random limit. The final length is therefore not evenly spread over the range, and a
            // minimum of 1 can still produce an empty string.
            for (int i = 0; i < _random.Next(minimumLength, maximumLength + 1); i++)
            {
                // Draws from 32 to 126 inclusive, which is the printable ASCII range.
                stringBuilder.Append((char.ConvertFromUtf32(_random.Next(32, 127))));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Creates a random string of 0-3 tags.
        /// </summary>
        /// <returns>Random string of 0-3 tags.</returns>
        private string CreateRandomTags()
        {
            // Each case tests a different input: a semicolon with mixed case, a comma list, or no
            // tags at all.
            switch (_random.Next(0, 3))
            {
                case 0:
                    return "tag1;TAG2";
                case 1:
                    return "tag1,tag2,tag3";
                case 2:
                    return string.Empty;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Create a color with random R, G, and B values.
        /// </summary>
        /// <returns>Color with random R, G, and B values.</returns>
        private Drawing.Color GetRandomColor()
        {
            // The upper bound of Next is exclusive, so 256 gives each channel the full 0 to 255
            // range.
            return Drawing.Color.FromArgb(_random.Next(0, 256), _random.Next(0, 256), _random.Next(0, 256));
        }

        /// <summary>
        /// Creates a random PowerPoint shape.<br />
        /// Does not create group shapes if includeGroupShapes is false.
        /// </summary>
        /// <param name="includeGroupShapes">Indicates whether group shapes are allowed.</param>
        /// <returns>Created shape object.</returns>
        private Shape CreateRandomShape(bool includeGroupShapes)
        {
            Shape resultShape = null;

            // Get max shape type index.
            int maxShapeTypeIndex = 12 - (includeGroupShapes ? 0 : 2);

            // Select a shape type.
            int shapeTypeIndex = _random.Next(0, maxShapeTypeIndex);

            // Indexes 3 to 7 all produce autoshapes, which makes that type five times as likely as
            // any other.
            switch (shapeTypeIndex)
            {
                case 0:
                    resultShape = _shapes.AddCallout(MsoCalloutType.msoCalloutFour, _random.Next(0, 200), _random.Next(0, 200), _random.Next(10, 200), _random.Next(10, 200));
                    break;

                case 1:
                    resultShape = _shapes.AddLine(_random.Next(100), _random.Next(100), 100 + _random.Next(200), 100 + _random.Next(200));
                    break;

                case 2:
                    using (Drawing.Bitmap bitmap = CreateBitmapFromString(CreateRandomString(1, 50), _random.Next(10, 2000), _random.Next(10, 2000), GetRandomColor(), GetRandomColor(), _random.Next(5, 50)))
                    {
                        // AddPicture needs a file path, so the bitmap is first written to a file
                        // with a unique name in the temp folder.
                        string tempFilePath = IO.Path.Combine(IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
                        bitmap.Save(tempFilePath, Imaging.ImageFormat.Png);
                        try
                        {
                            resultShape = _shapes.AddPicture(tempFilePath, MsoTriState.msoFalse, MsoTriState.msoTrue, _random.Next(300), _random.Next(100), bitmap.Width, bitmap.Height);
                        }
                        finally
                        {
                            // Ensure the temporary file is always deleted afterwards.
                            IO.File.Delete(tempFilePath);
                        }
                    }
                    break;

                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                    // Picks from shape type values 1 to 183. The non-primitive type is swapped for
                    // a rectangle because it cannot be passed to AddShape.
                    MsoAutoShapeType autoShapeType = (MsoAutoShapeType)_random.Next(1, 184);
                    if (autoShapeType == MsoAutoShapeType.msoShapeNotPrimitive) autoShapeType = MsoAutoShapeType.msoShapeRectangle;
                    resultShape = _shapes.AddShape(autoShapeType, _random.Next(0, 200), _random.Next(0, 200), _random.Next(10, 200), _random.Next(10, 200));
                    break;

                case 8:
                    resultShape = _shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, _random.Next(0, 200), _random.Next(0, 200), _random.Next(50, 200), _random.Next(20, 200));
                    ((TextRange2)resultShape.TextFrame2.TextRange).Text = CreateRandomString(1, 50);
                    break;

                case 9:
                    resultShape = _shapes.AddTextEffect(MsoPresetTextEffect.msoTextEffect1, CreateRandomString(1, 50), "Arial", _random.Next(5, 40), MsoTriState.msoTrue, MsoTriState.msoFalse, _random.Next(200), _random.Next(200));
                    break;

                case 10:
                    List<Shape> shapesInGroup = new List<Shape>();
                    // The bound is drawn again on every pass, as in CreateRandomString. The
                    // recursive call with true can itself produce a nested group (see the shape
                    // type bound).
                    for (int i = 0; i < _random.Next(2, 10); i++)
                    {
                        shapesInGroup.Add(CreateRandomShape(true));
                    }
                    try
                    {
                        // The range is found by shape name, so duplicate names on the slide could
                        // make it cover different shapes than the ones just created.
                        ShapeRange shapeRange = _shapes.Range(shapesInGroup.Select(s => s.Name).ToArray());
                        if (shapeRange != null)
                        {
                            try
                            {
                                resultShape = shapeRange.Group();
                            }
                            finally
                            {
                                Runtime::ComHelper.ReleaseComObject(shapeRange);
                            }
                        }
                    }
                    finally
                    {
                        // Only the wrappers of the member shapes are released here. The members
                        // stay on the slide inside the group that was returned.
                        for (int i = 0; i < shapesInGroup.Count; i++)
                        {
                            Runtime::ComHelper.ReleaseComObject(shapesInGroup[i]);
                        }
                    }
                    break;

                case 11:
                    resultShape =  _shapes.AddTable(_random.Next(1, 20), _random.Next(1, 20), _random.Next(200), _random.Next(200), _random.Next(100, 400), _random.Next(50, 200));
                    break;

                default:
                    throw new InvalidOperationException();
            }

            return resultShape;
        }

        /// <summary>
        /// Returns all the sub-categories for the specified category.
        /// </summary>
        /// <param name="category"><see cref="ICategory" /> to get all sub-categories of.</param>
        /// <returns>All the sub-categories of the category.</returns>
        private IEnumerable<ICategory> GetCategoryDescendants(ICategory category)
        {
            // Builds a flat list in depth-first order, with each level's direct children before
            // their descendants. A copy is made so that a category changing during the walk does
            // not affect the list.
            List<ICategory> allDescendantCategories = new List<ICategory>(category.Categories);

            foreach (var scategory in category.Categories)
            {
                allDescendantCategories.AddRange(GetCategoryDescendants(scategory));
            }

            return allDescendantCategories;
        }

        /// <summary>
        /// Gets a random category from the shape library.
        /// </summary>
        /// <returns>Random <see cref="ICategory" /> from the shape library.</returns>
        private ICategory GetRandomCategory()
        {
            // Top-level categories are included as well as all nested ones, so every category is
            // equally likely to be chosen. This returns null only when the library has no
            // categories.
            List<ICategory> allCategories = new List<ICategory>(_shapeLibrary.Categories);
            foreach (var category in _shapeLibrary.Categories)
            {
                allCategories.AddRange(GetCategoryDescendants(category));
            }
            if (allCategories.Count > 0)
                return allCategories[_random.Next(0, allCategories.Count)];

            return null;
        }

        /// <summary>
        /// Returns all the sub-shapes for the specified category.
        /// </summary>
        /// <param name="category"><see cref="ICategory" /> to get all sub-shapes of.</param>
        /// <returns>All the sub-shapes of the category.</returns>
        private IEnumerable<IShape> GetShapesInCategory(ICategory category)
        {
            // Shapes in nested categories are included, so every shape in the library is equally
            // likely to be chosen.
            List<IShape> allShapes = new List<IShape>(category.Shapes);

            foreach (var scategory in category.Categories)
            {
                allShapes.AddRange(GetShapesInCategory(scategory));
            }

            return allShapes;
        }

        /// <summary>
        /// Gets a random shape from the shape library.
        /// </summary>
        /// <returns>Random <see cref="IShape" /> from the shape library.</returns>
        private IShape GetRandomShape()
        {
            List<IShape> allShapes = new List<IShape>();
            foreach (var category in _shapeLibrary.Categories)
            {
                allShapes.AddRange(GetShapesInCategory(category));
            }
            if (allShapes.Count > 0)
                return allShapes[_random.Next(0, allShapes.Count)];

            return null;
        }

        /// <summary>
        /// Creates random shape data in the current clipboard data, to match the active selection.<br />
        /// </summary>
        /// <returns>
        /// <see cref="ShapeDataRequestedEventArgs" /> that indicates the random shape data that was set in the current clipboard.
        /// </returns>
        private ShapeDataRequestedEventArgs CreateRandomShapeEventArgs()
        {
            ShapeDataRequestedEventArgs e = new ShapeDataRequestedEventArgs();
            string dataFormat = null;

            // Run the copy logic.
            ShapeRange shapeRange = PptUtils.GetActiveShapeRange();
            if (shapeRange != null)
            {
                try
                {
                    // Trigger Copy operation in PowerPoint.
                    shapeRange.Copy();

                    // Wait for PowerPoint operation to complete.
                    Application.DoEvents();

                    IO.Stream shapeData = ClipboardManager.GetShapeData(out dataFormat);

                    // Update the event arguments.
                    e.Data = shapeData;

                    // Verify that the stream can be read from the beginning.
                    if (shapeData != null)
                    {
                        // The position is reset to the start because reading the first byte would
                        // otherwise move it, and consumers expect the stream at offset 0.
                        shapeData.Seek(0, IO.SeekOrigin.Begin);
                        if (shapeData.ReadByte() == '\0')
                        {
                            Logger.Warn("First byte read from 'shapeData' stream is '\0'.");
                        }
                        shapeData.Seek(0, IO.SeekOrigin.Begin);
                    }

                    if (e.Data == null)
                    {
                        Logger.Error("Got null data from ClipboardManager while copying shape.");
                    }
                }
                finally
                {
                    Runtime::ComHelper.ReleaseComObject(shapeRange);
                }
            }
            else
            {
                Logger.Error("Failed to get active ShapeRange.");
            }

            // The screenshot is only taken once shape data exists, so a non-null Screenshot always
            // implies non-null Data.
            if (e.Data != null)
            {
                e.DataFormat = dataFormat;
                e.Screenshot = ClipboardManager.GetImage();

                if (e.Screenshot == null)
                {
                    Logger.Error("Got null image after getting valid data from ClipboardManager while copying shape.");
                }
            }
            return e;
        }

        /// <summary>
        /// Adds a random shape in the active PowerPoint selection to the shape library.
        /// </summary>
        private void ShapeLibraryTask_AddShapeToLibrary()
        {
            Logger.Info("ShapeLibraryTask_AddShapeToLibrary");

            // Create a random shape.
            Shape shape = CreateRandomShape(false);

            if (shape != null)
            {
                try
                {
                    // Ask for a category, or add one if empty.
                    ICategory category = null;
                    // Only top-level categories are counted. A library with no categories gets one
                    // created first, so that GetRandomCategory cannot return null here.
                    if (_shapeLibrary.Categories.Count() == 0)
                    {
                        category = _shapeLibrary.AddCategory(CreateRandomString(1, 50)).Execute();
                    }
                    else
                    {
                        category = GetRandomCategory();
                    }

                    // Select the created shape in the active presentation.
                    shape.Select(MsoTriState.msoTrue);
                    Application.DoEvents();
                
                    ShapeDataRequestedEventArgs e = CreateRandomShapeEventArgs();

                    if (e.Data != null && e.Screenshot != null)
                    {
                        // Scale down the screenshot, use it as the thumbnail.
                        Drawing.Image thumbnail = Utils.ScaleDownImage(e.Screenshot, new Drawing.Size(96, 96));

                        // Cleanup when finished.
                        void AddShape_Complete(object x, EventArgs y)
                        {
                            e.Screenshot.Dispose();
                            thumbnail.Dispose();
                        }

                        // Generate a name for display and testing purposes.
                        string name = CreateRandomString(1, 50);

                        // Try to add the shape to the library.
                        var r = category.AddShape(
                            thumbnail,
                            e.Screenshot,
                            e.Data,
                            e.DataFormat,
                            // No source is passed in, because the data has been copied into the clipboard manually.
                            string.Empty,
                            e.Position,
                            name,
                            CreateRandomTags());

                        // The handler is attached before Execute so that it is in place even if
                        // the operation completes synchronously.
                        r.Complete += AddShape_Complete;

                        Logger.Verbose("About to add shape: {0}.", name);

                        r.Execute();
                    }

                    // Clean up the created shape when finished.
                    shape.Delete();
                }
                finally
                {
                    Runtime::ComHelper.ReleaseComObject(shape);
                }
            }
        }

        /// <summary>
        /// Updates the data, the name, or the tags of a random shape in the shape library.
        /// </summary>
        private void ShapeLibraryTask_UpdateShapeInLibrary()
        {
            Logger.Info("ShapeLibraryTask_UpdateShapeInLibrary");

            switch (_random.Next(0, 3))
            {
                case 0:
                    ShapeLibraryTask_UpdateShapeData();
                    break;
                case 1:
                    ShapeLibraryTask_UpdateShape();
                    break;
                case 2:
                    ShapeLibraryTask_UpdateShapeMetadata();
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Replaces the data of a random shape in the shape library with a random shape in the active PowerPoint selection.
        /// </summary>
        private void ShapeLibraryTask_UpdateShapeData()
        {
            // Create a random shape.
            Shape shape = CreateRandomShape(false);

            if (shape != null)
            {
                try
                {
                    // Select the created shape in the active presentation.
                    shape.Select(MsoTriState.msoTrue);
                    Application.DoEvents();
                
                    // Get a random shape from the library.
                    IShape randomShape = GetRandomShape();

                    if (randomShape != null)
                    {
                        Logger.Verbose("Updating shape: {0}.", randomShape.Name);

                        ShapeDataRequestedEventArgs e = CreateRandomShapeEventArgs();

                        if (e.Data != null && e.Screenshot != null)
                        {
                            // Scale down the screenshot, use it as the thumbnail.
                            Drawing.Image thumbnail = Utils.ScaleDownImage(e.Screenshot, new Drawing.Size(96, 96));

                            try
                            {
                                Dictionary<Common.Model.ShapeLibrary.Properties.ShapeProperty, object> shapeProperties = new Dictionary<Common.Model.ShapeLibrary.Properties.ShapeProperty, object>
                                {
                                    {Common.Model.ShapeLibrary.Properties.ShapeProperty.Position, e.Position},
                                    {Common.Model.ShapeLibrary.Properties.ShapeProperty.Thumbnail, thumbnail},
                                    {Common.Model.ShapeLibrary.Properties.ShapeProperty.Screenshot, e.Screenshot},
                                    {Common.Model.ShapeLibrary.Properties.ShapeProperty.Data, e.Data},
                                    {Common.Model.ShapeLibrary.Properties.ShapeProperty.DataFormat, e.DataFormat},
                                };

                                // This completes synchronously, unlike the add in
                                // ShapeLibraryTask_AddShapeToLibrary, so the images can be
                                // disposed in the finally block right after it.
                                randomShape.SetProperties(shapeProperties).Execute();
                            }
                            finally
                            {
                                e.Screenshot.Dispose();
                                thumbnail.Dispose();
                            }
                        }
                    }

                    // Clean up the created shape when finished.
                    shape.Delete();
                }
                finally
                {
                    Runtime::ComHelper.ReleaseComObject(shape);
                }
            }
        }

        /// <summary>
        /// Deletes a random shape from the shape library.
        /// </summary>
        private void ShapeLibraryTask_DeleteShapeFromLibrary()
        {
            Logger.Info("ShapeLibraryTask_DeleteShapeFromLibrary");

            IShape shape = GetRandomShape();

            if (shape != null)
            {
                shape.Category.RemoveShape(shape).Execute();
            }
        }

        /// <summary>
        /// Modifies a name in a random shape of the shape library.
        /// </summary>
        private void ShapeLibraryTask_UpdateShape()
        {
            IShape shape = GetRandomShape();

            if (shape != null)
            {
                shape.Name = CreateRandomString(1, 50);
            }
        }

        /// <summary>
        /// Modifies a tag in a random shape of the shape library.
        /// </summary>
        private void ShapeLibraryTask_UpdateShapeMetadata()
        {
            IShape shape = GetRandomShape();

            if (shape != null)
            {
                shape.Tags = CreateRandomTags();
            }
        }

        /// <summary>
        /// Inserts random shape data in the current selection.
        /// </summary>
        private void ShapeLibraryTask_InsertShapeFromLibrary()
        {
            Logger.Info("ShapeLibraryTask_InsertShapeFromLibrary");

            // Get a random shape in the library.
            IShape randomShape = GetRandomShape();

            if (randomShape != null)
            {
                Logger.Verbose("Inserting shape: {0}.", randomShape.Name);
            
                // Passes a random true or false as the fourth argument, so both values get
                // exercised.
                if (!PptUtils.InsertShapeData(randomShape.Data, randomShape.DataFormat, Convert.ToBoolean(_random.Next(0, 2)), randomShape.EditShapeName, _shapeLibraryTaskPaneContainer))
                {
                    Logger.Warn("Failed to insert data for {0} with format {1}", randomShape.Name, randomShape.DataFormat);
                }

                // Remove the shape after it is inserted.
                Selection selection = PptUtils.GetActiveSelection();
                if (selection != null)
                {
                    try
                    {
                        selection.Delete();
                    }
                    catch (Runtime::COMException ex)
                    {
                        Logger.Warn("Deleting the active PPT selection failed.", ex);
                    }
                    finally
                    {
                        Runtime::ComHelper.ReleaseComObject(selection);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a category to the shape library or to a random category.
        /// </summary>
        private void ShapeLibraryTask_UpdateShapeLibrary()
        {
            Logger.Info("ShapeLibraryTask_UpdateShapeLibrary");

            // Value 0 always adds a top-level category. Values 1 to 5 nest the new category under
            // a random one, falling back to the top level when none exist.
            switch (_random.Next(0, 6))
            {
                case 0:
                    _shapeLibrary.AddCategory(CreateRandomString(1, 50)).Execute();
                    break;

                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    ICategory category = GetRandomCategory();
                    if (category != null)
                    {
                        category.AddCategory(CreateRandomString(1, 50)).Execute();
                    }
                    else
                    {
                        _shapeLibrary.AddCategory(CreateRandomString(1, 50)).Execute();
                    }
                    break;

                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Modifies the name, the shape name visibility or the shape icon size of a category.
        /// </summary>
        private void ShapeLibraryTask_UpdateCategory()
        {
            Logger.Info("ShapeLibraryTask_UpdateCategory");

            ICategory category = GetRandomCategory();

            if (category != null)
            {
                switch (_random.Next(0, 3))
                {
                    case 0:
                        category.Name = CreateRandomString(1, 50);
                        break;

                    case 1:
                        category.ShowShapeNames = !category.ShowShapeNames;
                        break;

                    case 2:
                        switch (_random.Next(0, 4))
                        {
                            case 0:
                                category.ShapeIconSize = ShapeIconSize.Size16x16;
                                break;
                            case 1:
                                category.ShapeIconSize = ShapeIconSize.Size32x32;
                                break;
                            case 2:
                                category.ShapeIconSize = ShapeIconSize.Size64x64;
                                break;
                            case 3:
                                category.ShapeIconSize = ShapeIconSize.Size96x96;
                                break;
                            default:
                                throw new InvalidOperationException();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Deletes a category.
        /// </summary>
        private void ShapeLibraryTask_DeleteCategory()
        {
            Logger.Info("ShapeLibraryTask_DeleteCategory");

            ICategory category = GetRandomCategory();

            if (category != null)
            {
                // A top-level category has no parent, so it has to be removed through the library
                // itself.
                if (category.ParentCategory != null)
                {
                    category.ParentCategory.RemoveCategory(category).Execute();
                }
                else
                {
                    _shapeLibrary.RemoveCategory(category).Execute();
                }
            }
        }

        /// <summary>
        /// Copy a shape to another category.
        /// </summary>
        private void ShapeLibraryTask_CopyShapeToCategory()
        {
            Logger.Info("ShapeLibraryTask_CopyShapeToCategory");

            IShape sourceShape = GetRandomShape();

            if (sourceShape != null)
            {
                ICategory destinationCategory = GetRandomCategory();

                if (destinationCategory != null)
                {
                    sourceShape.CopyTo(destinationCategory).Execute();
                }
            }
        }

        /// <summary>
        /// Move a shape to another category.
        /// </summary>
        private void ShapeLibraryTask_MoveShapeToCategory()
        {
            Logger.Info("ShapeLibraryTask_MoveShapeToCategory");

            IShape sourceShape = GetRandomShape();

            if (sourceShape != null)
            {
                ICategory destinationCategory = GetRandomCategory();

                // A move into the shape's own category is skipped. CopyShapeToCategory has no such
                // check, so copies into the same category do happen.
                if (destinationCategory != null && destinationCategory != sourceShape.Category)
                {
                    sourceShape.MoveTo(destinationCategory).Execute();
                }
            }
        }

        /// <summary>
        /// Copy a category to another category.
        /// </summary>
        private void ShapeLibraryTask_CopyCategoryToCategory()
        {
            Logger.Info("ShapeLibraryTask_CopyCategoryToCategory");

            ICategory sourceCategory = GetRandomCategory();

            if (sourceCategory != null)
            {
                // Get a random destination category, or none to use the shape library.
                ICategory destinationCategory;
                // Values 0 to 4 pick a random category, and value 5 copies into the library root.
                switch (_random.Next(0, 6))
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        destinationCategory = GetRandomCategory();
                        break;

                    case 5:
                        destinationCategory = null;
                        break;

                    default:
                        throw new InvalidOperationException();
                }
                
                if (destinationCategory != null)
                {
                    // A category cannot be copied into itself or into one of its own descendants.
                    if (destinationCategory == sourceCategory || destinationCategory.IsDescendantOf(sourceCategory))
                    {
                        return;
                    }
                }

                // Copy into the destination category, or into the shape library if there is none.
                if (destinationCategory != null)
                {
                    sourceCategory.CopyTo(destinationCategory, null).Execute();
                }
                else
                {
                    // A copy to the library root goes to the library that owns the source
                    // category.
                    sourceCategory.CopyTo(sourceCategory.ShapeLibrary, null, false).Execute();
                }
            }
        }

        /// <summary>
        /// Move a category to another category.
        /// </summary>
        private void ShapeLibraryTask_MoveCategoryToCategory()
        {
            Logger.Info("ShapeLibraryTask_MoveCategoryToCategory");

            ICategory sourceCategory = GetRandomCategory();

            if (sourceCategory != null)
            {
                // Get a random destination category.
                ICategory destinationCategory = GetRandomCategory();
                // Moving a category to its current parent would do nothing, so the library root is
                // used instead. A top-level category has a null parent, and it is then moved to
                // the library root only when no destination was drawn.
                if (destinationCategory == sourceCategory.ParentCategory)
                {
                        // Use the library as a last resort.
                        destinationCategory = null;
                }
                if (destinationCategory != null)
                {
                    // A category cannot be moved into itself or into one of its own descendants,
                    // since that would create a cycle.
                    if (destinationCategory == sourceCategory || destinationCategory.IsDescendantOf(sourceCategory))
                    {
                        return;
                    }
                }

                // Move into the destination category, or into the shape library if there is none.
                if (destinationCategory != null)
                {
                    sourceCategory.MoveTo(destinationCategory).Execute();
                }
                else
                {
                    sourceCategory.MoveTo(sourceCategory.ShapeLibrary).Execute();
                }
            }
        }
    }
}
