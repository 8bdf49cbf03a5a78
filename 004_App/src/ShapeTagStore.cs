/*
 * Reads and writes three values kept in the tags of a group shape: a flag, a width and a height.
 * Each getter opens the shape's Tags, reads one entry, releases the collection and then parses the
 * text. Each setter deletes the entry and adds it back only for a true flag or a positive size, so
 * false and 0 are stored as no entry. On a shape that is not a group, getters return false or 0
 * and setters do nothing. ToXml and FromXml carry the same three values through a small XML
 * document.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using Microsoft.Office.Interop.PowerPoint;

/// <summary>
/// Shape metadata.
/// </summary>
internal sealed class ShapeTagStore
{
    private Shape shape;

    /// <summary>
    /// Shape metadata.
    /// </summary>
    /// <param name="shape1">Source shape.</param>
    public ShapeTagStore(Shape shape1)
    {
        this.SetShape(shape1);
    }

    /// <summary>
    /// Gets source shape.
    /// </summary>
    /// <returns>The source shape.</returns>
    public Shape GetShape()
    {
        return this.shape;
    }

    private void SetShape(Shape value)
    {
        this.shape = value;
    }

    public bool IsFlagged()
    {
        bool retVal = false;
        if (this.GetShape().Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
        {
            Tags tags = this.GetShape().Tags;
            try
            {
                // Only the exact text "true" counts as flagged.
                retVal = tags["QuataTor"] == "true";
            }
            finally
            {
                ComHelper.ReleaseComObject(tags);
            }
        }
        return retVal;
    }

    public void SetFlagged(bool value)
    {
        if (this.GetShape().Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
        {
            Tags tags = this.GetShape().Tags;
            try
            {
                // Deleting first means a false value leaves no entry, which reads back as false.
                tags.Delete("QuataTor");
                if (value)
                {
                    tags.Add("QuataTor", "true");
                }
            }
            finally
            {
                ComHelper.ReleaseComObject(tags);
            }
        }
    }

    /// <summary>
    /// Gets group width after clip.
    /// </summary>
    /// <returns>The stored width, or 0.</returns>
    public double GetWidthTag()
    {
        double retVal = 0d;
        if (this.GetShape().Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
        {
            string val = string.Empty;
            Tags tags = this.GetShape().Tags;
            try
            {
                val = tags["_QuataTorW"];
            }
            finally
            {
                ComHelper.ReleaseComObject(tags);
            }
            // A missing or empty entry keeps 0. Text that fails to parse is swallowed and also
            // gives 0, as does a negative number, so callers never see a negative width.
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    // Parsed with the invariant culture, matching SetWidthTag, so "12.5" reads as
                    // 12.5 under any user locale.
                    retVal = Convert.ToDouble(val, NumberFormatInfo.InvariantInfo);
                    if (retVal < 0)
                    {
                        retVal = 0;
                    }
                }
                catch (FormatException)
                {
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// Sets group width after clip.
    /// </summary>
    /// <param name="value">The width; 0 or less removes it.</param>
    public void SetWidthTag(double value)
    {
        if (this.GetShape().Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
        {
            Tags tags = this.GetShape().Tags;
            try
            {
                tags.Delete("_QuataTorW");
                // A value of 0 or less only removes the entry, so a later GetWidthTag returns 0.
                if (value > 0)
                {
                    tags.Add("_QuataTorW", value.ToString(NumberFormatInfo.InvariantInfo));
                }
            }
            finally
            {
                ComHelper.ReleaseComObject(tags);
            }
        }
    }

    /// <summary>
    /// Gets group height after clip.
    /// </summary>
    /// <returns>The stored height, or 0.</returns>
    public double GetHeightTag()
    {
        // Same rules as GetWidthTag, applied to the height entry.
        double retVal = 0d;
        if (this.GetShape().Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
        {
            string val = string.Empty;
            Tags tags = this.GetShape().Tags;
            try
            {
                val = tags["_QuataTorH"];
            }
            finally
            {
                ComHelper.ReleaseComObject(tags);
            }
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    retVal = Convert.ToDouble(val, NumberFormatInfo.InvariantInfo);
                    if (retVal < 0)
                    {
                        retVal = 0;
                    }
                }
                catch (FormatException)
                {
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// Sets group height after clip.
    /// </summary>
    /// <param name="value">The height; 0 or less removes it.</param>
    public void SetHeightTag(double value)
    {
        if (this.GetShape().Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
        {
            Tags tags = this.GetShape().Tags;
            try
            {
                tags.Delete("_QuataTorH");
                if (value > 0)
                {
                    tags.Add("_QuataTorH", value.ToString(NumberFormatInfo.InvariantInfo));
                }
            }
            finally
            {
                ComHelper.ReleaseComObject(tags);
            }
        }
    }

    /// <summary>
    /// True when the group has neither the flag nor a stored size; for a non-group shape all three
    /// reads give false or 0, so this returns true.
    /// </summary>
    public bool IsUnsized()
    {
        return !this.IsFlagged() && this.GetWidthTag() == 0d && this.GetHeightTag() == 0d;
    }

    public string ToXml()
    {
        XmlDocument doc = new XmlDocument();
        // Example: a flagged group with width 120 and no stored height gives a QuataTor root
        // holding QuataTor True, _QuataTorW 120 and _QuataTorH 0, with no declaration or
        // indentation.
        XmlElement root = doc.AppendChild(doc.CreateElement("QuataTor")) as XmlElement;
        // Root and flag element share the name QuataTor. The flag is written as True or False,
        // and missing sizes are written as 0.
        root.AppendChild(doc.CreateElement("QuataTor")).InnerText = IsFlagged().ToString();
        root.AppendChild(doc.CreateElement("_QuataTorW")).InnerText = GetWidthTag().ToString(CultureInfo.InvariantCulture);
        root.AppendChild(doc.CreateElement("_QuataTorH")).InnerText = GetHeightTag().ToString(CultureInfo.InvariantCulture);

        using (StringWriter sw = new StringWriter())
        using (XmlTextWriter xtw = new XmlTextWriter(sw))
        {
            doc.WriteTo(xtw);
            return sw.ToString();
        }
    }

    public void FromXml(string XmlStr)
    {
        XmlDocument doc = new XmlDocument();
        // A null resolver stops the parser from fetching external entities or DTDs named in the
        // input.
        doc.XmlResolver = null;
        doc.LoadXml(XmlStr);
        // Only a root named QuataTor is read, and missing child elements leave their tags
        // unchanged. Malformed XML throws before anything is set.
        XmlElement root = doc["QuataTor"];
        if (root != null)
        {
            if (root["QuataTor"] != null)
            {
                // Convert.ToBoolean accepts True or False in any letter case, which matches what
                // ToXml writes. Other text throws FormatException, and because the flag is read
                // first, a bad flag stops before any size is set, while a bad size throws after
                // the flag has been written.
                SetFlagged(Convert.ToBoolean(root["QuataTor"].InnerText));
            }

            if (root["_QuataTorW"] != null)
            {
                // A 0 that ToXml wrote for a missing size passes through SetWidthTag and is
                // removed again, so a round trip keeps the entry absent.
                SetWidthTag(Convert.ToDouble(root["_QuataTorW"].InnerText, CultureInfo.InvariantCulture));
            }

            if (root["_QuataTorH"] != null)
            {
                SetHeightTag(Convert.ToDouble(root["_QuataTorH"].InnerText, CultureInfo.InvariantCulture));
            }
        }
    }
}
