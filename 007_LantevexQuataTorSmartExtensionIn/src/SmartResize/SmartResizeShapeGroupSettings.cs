/*
 * Reads and writes two smart-resize settings stored as text tags on a PowerPoint group shape: an
 * on/off flag and a minimum size. Every accessor first checks that the shape is a group, so for
 * other shapes getters return false or SizeF.Empty and setters do nothing. Each access fetches the
 * shape's Tags object and passes it to ComHelper.ReleaseComObject in a finally block, even when
 * reading or parsing throws. Setters delete the tag first and leave it deleted when the value is
 * the default.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Lantevex.QuataTor.SmartExtension.Interface.SmartResize
{
    public class SmartResizeShapeGroupSettings
    {
        /// <summary>
        /// Tag names under which the two settings are stored; changing them stops values already
        /// saved under these names from being found.
        /// </summary>
        private const string SmartResizeEnabledTag = "SmartResizeEnabled";
        private const string SmartResizeMinSizeTag = "SmartResizeMinSize";

        /// <summary>
        /// Shape whose tags are read and written; never null, because the constructor rejects null.
        /// </summary>
        private Shape shape;

        public SmartResizeShapeGroupSettings(Shape shape)
        {
            if (shape == null)
            {
                throw new ArgumentNullException("shape");
            }

            this.shape = shape;
        }

        public bool IsSmartResizeEnabled
        {
            get
            {
                if (shape.Type == MsoShapeType.msoGroup)
                {
                    Tags shapeTags = shape.Tags;

                    if (shapeTags != null)
                    {
                        try
                        {
                            // True only when the tag text is exactly True, compared
                            // case-sensitively; a missing tag, any other text, a non-group shape
                            // or null Tags all give false.
                            return shapeTags[SmartResizeEnabledTag] == "True";
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(shapeTags);
                        }
                    }
                }

                return false;
            }
            set
            {
                if (shape.Type == MsoShapeType.msoGroup)
                {
                    Tags shapeTags = shape.Tags;

                    if (shapeTags != null)
                    {
                        try
                        {
                            //HACK: Deleting and then re-adding, in case it already exists
                            shapeTags.Delete(SmartResizeEnabledTag);

                            // Only true is written; false is stored as an absent tag, which the
                            // getter reads back as false.
                            if (value)
                            {
                                shapeTags.Add(SmartResizeEnabledTag, "True");
                            }
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(shapeTags);
                        }
                    }
                }
            }
        }

        public SizeF MinSize
        {
            get
            {
                if (shape.Type == MsoShapeType.msoGroup)
                {
                    Tags shapeTags = shape.Tags;

                    if (shapeTags != null)
                    {
                        try
                        {
                            // Starts at 0 by 0, which equals SizeF.Empty, and stays that way when
                            // the tag is missing, empty, or does not hold exactly two
                            // comma-separated parts.
                            SizeF minSize = new SizeF();

                            string text = shapeTags[SmartResizeMinSizeTag];

                            if (!string.IsNullOrEmpty(text))
                            {
                                string[] values = text.Split(',');

                                if (values.Length == 2)
                                {
                                    minSize.Width = (float)Convert.ToDouble(values[0].Trim(), NumberFormatInfo.InvariantInfo);

                                    // Negative parts are clamped to 0, so "-4,10" reads as 0 by
                                    // 10.
                                    if (minSize.Width < 0)
                                    {
                                        minSize.Width = 0;
                                    }

                                    minSize.Height = (float)Convert.ToDouble(values[1].Trim(), NumberFormatInfo.InvariantInfo);

                                    if (minSize.Height < 0)
                                    {
                                        minSize.Height = 0;
                                    }
                                }
                            }

                            return minSize;
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(shapeTags);
                        }
                    }
                }

                return SizeF.Empty;
            }
            set
            {
                if (shape.Type == MsoShapeType.msoGroup)
                {
                    Tags shapeTags = shape.Tags;

                    if (shapeTags != null)
                    {
                        try
                        {
                            //HACK: Deleting and then re-adding, in case it already exists
                            shapeTags.Delete(SmartResizeMinSizeTag);

                            // SizeF.Empty is 0 by 0, so a zero size removes the tag instead of
                            // storing "0,0"; a size with only one zero part, such as 0 by 5, is
                            // still written.
                            if (value != SizeF.Empty)
                            {
                                // Written with the invariant culture in the same width,height form
                                // the getter parses, so 12.5 by 30 becomes "12.5,30"; negative
                                // values are stored as given and only clamped when read back.
                                string minSize = string.Format(NumberFormatInfo.InvariantInfo, 
                                    "{0},{1}", 
                                    value.Width, 
                                    value.Height);

                                shapeTags.Add(SmartResizeMinSizeTag, minSize);
                            }
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(shapeTags);
                        }
                    }
                }
            }
        }
    }
}
