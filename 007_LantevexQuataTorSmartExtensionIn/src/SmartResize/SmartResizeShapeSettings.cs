/*
 * Stores a shape's four edge anchors in one text tag, read and written through ShapeAnchors. Each
 * Anchor getter parses the whole tag and returns one edge; each setter parses it, changes one
 * edge, and rewrites the tag only when that edge actually changed. A missing or malformed tag, or
 * a shape whose Tags is null, reads as all Relative, and writing an all-Relative set removes the
 * tag, so absence and the default mean the same thing.
 */
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Runtime.InteropServices;

namespace Lantevex.QuataTor.SmartExtension.Interface.SmartResize
{
    public class SmartResizeShapeSettings
    {
        /// <summary>
        /// Single tag that holds all four anchors; renaming it hides anchors already saved under
        /// this name.
        /// </summary>
        private const string SmartResizeAnchorsTag = "SmartResizeAnchors";

        private Shape shape;

        public SmartResizeShapeSettings(Shape shape)
        {
            if (shape == null)
            {
                throw new ArgumentNullException("shape");
            }

            this.shape = shape;
        }

        public ShapeAnchor AnchorTop
        {
            get
            {
                return GetShapeAnchors().Top;
            }
            set
            {
                // Read-modify-write: the other three edges come from the stored tag, so they are
                // kept when only Top changes; the other Anchor setters follow the same pattern.
                ShapeAnchors shapeAnchors = GetShapeAnchors();

                // Skipping the write when the value is unchanged avoids deleting and re-adding the
                // tag to no effect.
                if (shapeAnchors.Top != value)
                {
                    shapeAnchors.Top = value;
                    SetShapeAnchors(shapeAnchors);
                }
            }
        }

        public ShapeAnchor AnchorBottom
        {
            get
            {
                return GetShapeAnchors().Bottom;
            }
            set
            {
                ShapeAnchors shapeAnchors = GetShapeAnchors();

                if (shapeAnchors.Bottom != value)
                {
                    shapeAnchors.Bottom = value;
                    SetShapeAnchors(shapeAnchors);
                }
            }
        }

        public ShapeAnchor AnchorLeft
        {
            get
            {
                return GetShapeAnchors().Left;
            }
            set
            {
                ShapeAnchors shapeAnchors = GetShapeAnchors();

                if (shapeAnchors.Left != value)
                {
                    shapeAnchors.Left = value;
                    SetShapeAnchors(shapeAnchors);
                }
            }
        }

        public ShapeAnchor AnchorRight
        {
            get
            {
                return GetShapeAnchors().Right;
            }
            set
            {
                ShapeAnchors shapeAnchors = GetShapeAnchors();

                if (shapeAnchors.Right != value)
                {
                    shapeAnchors.Right = value;
                    SetShapeAnchors(shapeAnchors);
                }
            }
        }

        /// <summary>
        /// Parses the anchors tag from a Tags object fetched by the caller, which also hands it to
        /// ComHelper.ReleaseComObject.
        /// </summary>
        private static ShapeAnchors GetShapeAnchors(Tags shapeTags)
        {
            ShapeAnchors shapeAnchors = new ShapeAnchors();

            string shapeAnchorsText = shapeTags[SmartResizeAnchorsTag];

            if (!string.IsNullOrEmpty(shapeAnchorsText))
            {
                // Expected order is Top,Bottom,Left,Right, for example
                // "Absolute,Relative,None,Relative"; any other item count leaves every edge
                // Relative.
                string[] items = shapeAnchorsText.Split(',');

                if (items.Length == 4)
                {
                    shapeAnchors.Top = GetShapeAnchorFromString(items[0]);
                    shapeAnchors.Bottom = GetShapeAnchorFromString(items[1]);
                    shapeAnchors.Left = GetShapeAnchorFromString(items[2]);
                    shapeAnchors.Right = GetShapeAnchorFromString(items[3]);
                }
            }

            return shapeAnchors;
        }

        private static ShapeAnchor GetShapeAnchorFromString(string text)
        {
            // Enum.IsDefined with a string matches exact, case-sensitive names with no trimming,
            // so "absolute", " Absolute" or an empty item falls back to Relative.
            if (!string.IsNullOrEmpty(text) && Enum.IsDefined(typeof(ShapeAnchor), text))
            {
                return (ShapeAnchor)Enum.Parse(typeof(ShapeAnchor), text);
            }

            return ShapeAnchor.Relative;
        }

        private ShapeAnchors GetShapeAnchors()
        {
            Tags shapeTags = shape.Tags;

            if (shapeTags != null)
            {
                try
                {
                    // The finally block passes Tags to ComHelper.ReleaseComObject whether parsing
                    // returns or throws.
                    return GetShapeAnchors(shapeTags);
                }
                finally
                {
                    ComHelper.ReleaseComObject(shapeTags);
                }
            }

            //NOTE: Fallback
            return new ShapeAnchors();
        }

        private void SetShapeAnchors(ShapeAnchors shapeAnchors)
        {
            Tags shapeTags = shape.Tags;

            try
            {
                //HACK: Deleting and then re-adding, in case it already exists
                shapeTags.Delete(SmartResizeAnchorsTag);
                
                // An all-Relative set is stored as no tag, which GetShapeAnchors reads back as all
                // Relative.
                if (!shapeAnchors.IsDefault)
                {
                    // Enum values format as their names, giving text such as
                    // "Relative,Absolute,Relative,None" that GetShapeAnchorFromString parses back.
                    string shapeAnchorsText = string.Format("{0},{1},{2},{3}",
                        shapeAnchors.Top,
                        shapeAnchors.Bottom,
                        shapeAnchors.Left,
                        shapeAnchors.Right);

                    shapeTags.Add(SmartResizeAnchorsTag, shapeAnchorsText);
                }
            }
            finally
            {
                ComHelper.ReleaseComObject(shapeTags);
            }
        }
    }
}
