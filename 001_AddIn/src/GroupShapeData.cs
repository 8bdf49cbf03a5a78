/*
 * Holds a group shape's size-lock flag and saved width and height on top of the shared shape data
 * that ShapeDataStore manages. Writing goes only to the XML configuration document, under a child
 * element that is removed when neither value is set. Reading tries a chain of sources in order and
 * stops at the first that yields data. The chain runs through the configuration document, shape
 * tags, a dictionary parsed from the alternative text, older per-dimension tags and keys, and
 * finally the alternative text parsed as XML. Every parsed size uses invariant culture and is
 * clamped at zero.
 */
using System.Drawing;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using Lantevex.QuataTor.Common.Utilities.Logging;
using System.Globalization;
using System;
using System.Collections.Generic;

internal sealed class GroupShapeData : ShapeDataStore
{
    private bool _isSizeFixed;
    /// <summary>
    /// Width and height both zero, which SizeF.IsEmpty reports, means no size is stored.
    /// </summary>
    private SizeF _savedSize;
    public GroupShapeData()
        : base() { }
    public bool IsSizeFixed()
    {
        return this._isSizeFixed;
    }
    public void SetSizeFixed(bool value)
    {
        this._isSizeFixed = value;
    }
    public SizeF GetSavedSize()
    {
        return this._savedSize;
    }
    public void SetSavedSize(SizeF value)
    {
        this._savedSize = value;
    }
    /// <summary>
    /// Returns null rather than an empty object when ReadFromShape reports nothing read, so callers
    /// test for stored data with a null check.
    /// </summary>
    public static GroupShapeData FromShape(Shape shape)
    {
        GroupShapeData gs = new GroupShapeData();
        if (gs.ReadFromShape(shape))
            return gs;
        return null;
    }
    /// <summary>
    /// Counts as empty only when the base data is empty and this class adds nothing: the flag is
    /// false and both dimensions are zero.
    /// </summary>
    protected override bool IsEmptyData()
    {
        bool empty = base.IsEmptyData();
        if (empty)
            empty = (!this.IsSizeFixed() && this.GetSavedSize().IsEmpty);
        return empty;
    }
    protected override void WriteXmlData(XmlDocument doc)
    {
        base.WriteXmlData(doc);
        // Indexing the document by name finds an existing top-level element, so repeated writes
        // reuse it instead of appending another.
        XmlElement gs = doc[StringResolver.ResolveString(-1104245184)];
        if (gs == null)
        {
            gs = doc.CreateElement(StringResolver.ResolveString(-1104245184));
            doc.AppendChild(gs);
        }
        XmlElement ct = gs[StringResolver.ResolveString(-1104245164)];
        // With nothing to save, the size element is removed rather than left holding stale
        // attributes, and no attributes are written.
        if ((!this.IsSizeFixed() && this.GetSavedSize().IsEmpty))
        {
            if (ct != null)
                gs.RemoveChild(ct);
            return;
        }
        if (ct == null)
        {
            ct = doc.CreateElement(StringResolver.ResolveString(-1104245164));
            gs.AppendChild(ct);
        }
        ct.SetAttribute(StringResolver.ResolveString(-1104245206), this.IsSizeFixed().ToString());
        // Invariant formatting writes 12.5 as 12.5 even where the locale uses a comma separator,
        // matching the invariant parse in ReadData.
        ct.SetAttribute(StringResolver.ResolveString(-1104245196), this.GetSavedSize().Width.ToString(NumberFormatInfo.InvariantInfo));
        ct.SetAttribute(StringResolver.ResolveString(-1104245241), this.GetSavedSize().Height.ToString(NumberFormatInfo.InvariantInfo));
    }
    protected override bool ReadData(Shape shape, XmlDocument doc, ref IDictionary<string, string> altdict, out bool isAlt)
    {
        bool loaded = false;
        isAlt = false;
        // Non-group shapes return false at once, without reading base data and with isAlt false.
        if (shape.Type != Microsoft.Office.Core.MsoShapeType.msoGroup)
            return loaded;
        // The base read fills shared data and may set isAlt and altdict, but loaded tracks only
        // the group-size values found below, so it alone drives the fallback chain.
        base.ReadData(shape, doc, ref altdict, out isAlt);
        // config doc
        if (doc != null)
        {
            // Finding the node is enough to count as loaded: a missing attribute leaves the flag
            // unchanged and its dimension at 0.
            XmlNode gs = doc.SelectSingleNode(StringResolver.ResolveString(-1104245225));
            if (gs != null)
            {
                XmlAttribute isfa = gs.Attributes[StringResolver.ResolveString(-1104245206)];
                if (isfa != null)
                    this.SetSizeFixed(isfa.Value == StringResolver.ResolveString(-1104245004));
                float w = 0f;
                XmlAttribute aw = gs.Attributes[StringResolver.ResolveString(-1104245196)];
                if (aw != null)
                {
                    try
                    {
                        // An unparsable value is logged and left at 0; a negative one is clamped,
                        // so -3.5 becomes 0.
                        w = (float)Convert.ToDouble(aw.Value, NumberFormatInfo.InvariantInfo);
                    }
                    catch (FormatException ex)
                    {
                        Logger.Warn(StringResolver.ResolveString(-1104245053), ex);
                    }
                    if (w < 0f) w = 0f;
                }
                float h = 0f;
                XmlAttribute ah = gs.Attributes[StringResolver.ResolveString(-1104245241)];
                if (ah != null)
                {
                    try
                    {
                        h = (float)Convert.ToDouble(ah.Value, NumberFormatInfo.InvariantInfo);
                    }
                    catch (FormatException ex)
                    {
                        Logger.Warn(StringResolver.ResolveString(-1104245070), ex);
                    }
                    if (h < 0f) h = 0f;
                }
                this.SetSavedSize(new SizeF(w, h));
                loaded = true;
            }
        }
        // tags doc
        if (!loaded)
        {
            // The tags object goes to ComHelper.ReleaseComObject in the finally block, which runs
            // even when a read throws.
            Tags tags = shape.Tags;
            try
            {
                // Flag and size are independent here: finding either one marks the data loaded and
                // sets isAlt, since it came from outside the configuration document.
                string fixedValue = tags[StringResolver.ResolveString(-1104244894)];
                if (!string.IsNullOrEmpty(fixedValue))
                {
                    this.SetSizeFixed(fixedValue == StringResolver.ResolveString(-1104245004));
                    loaded = true;
                    isAlt = true;
                }
                string size = tags[StringResolver.ResolveString(-1104244869)];
                if (!string.IsNullOrEmpty(size))
                {
                    // Capping the split at three parts makes any extra comma fail the two-part
                    // check: 10,20 gives 10 and 20, while 10,20,30 yields three parts and is
                    // ignored, as is a bare 10.
                    string[] parts = size.Split(new char[] { ',' }, 3);
                    if (parts.Length == 2)
                    {
                        float ew = 0f;
                        try
                        {
                            ew = (float)Convert.ToDouble(parts[0].Trim(), NumberFormatInfo.InvariantInfo);
                        }
                        catch (FormatException ex)
                        {
                            Logger.Warn(StringResolver.ResolveString(-1104245053), ex);
                        }
                        if (ew < 0f) ew = 0f;
                        float eh = 0f;
                        try
                        {
                            eh = (float)Convert.ToDouble(parts[1].Trim(), NumberFormatInfo.InvariantInfo);
                        }
                        catch (FormatException ex)
                        {
                            Logger.Warn(StringResolver.ResolveString(-1104245070), ex);
                        }
                        if (eh < 0f) eh = 0f;
                        this.SetSavedSize(new SizeF(ew, eh));
                        loaded = true;
                        isAlt = true;
                    }
                }
            }
            finally
            {
                ComHelper.ReleaseComObject(tags);
            }
        }
        // custom doc
        if (!loaded)
        {
            // get alt dict or create a new one anyhow
            if (altdict == null)
            {
                // With no dictionary from an earlier read, the alternative text is parsed only
                // when it starts with the resolved prefix, else an empty dictionary is used;
                // either way it is stored through ref, so the caller and the later dictionary
                // stage reuse it.
                string altText = shape.AlternativeText;
                if (altText.StartsWith(StringResolver.ResolveString(-1104244912)))
                    altdict = ShapeDataStore.ParseXmlToDictionary(altText);
                else
                    altdict = new Dictionary<string, string>();
            }
            string fixedValue;
            // Same flag and combined size keys as the tags stage, parsed the same way, but looked
            // up in the dictionary.
            if (altdict.TryGetValue(StringResolver.ResolveString(-1104244894), out fixedValue))
            {
                this.SetSizeFixed(fixedValue == StringResolver.ResolveString(-1104245004));
                loaded = true;
                isAlt = true;
            }
            string size;
            if (altdict.TryGetValue(StringResolver.ResolveString(-1104244869), out size))
            {
                string[] parts = size.Split(new char[] { ',' }, 3);
                if (parts.Length == 2)
                {
                    float efw = 0f;
                    try
                    {
                        efw = (float)Convert.ToDouble(parts[0].Trim(), NumberFormatInfo.InvariantInfo);
                    }
                    catch (FormatException ex)
                    {
                        Logger.Warn(StringResolver.ResolveString(-1104245053), ex);
                    }
                    if (efw < 0f) efw = 0f;
                    float efh = 0f;
                    try
                    {
                        efh = (float)Convert.ToDouble(parts[1].Trim(), NumberFormatInfo.InvariantInfo);
                    }
                    catch (FormatException ex)
                    {
                        Logger.Warn(StringResolver.ResolveString(-1104245070), ex);
                    }
                    if (efh < 0f) efh = 0f;
                    this.SetSavedSize(new SizeF(efw, efh));
                    loaded = true;
                    isAlt = true;
                }
            }
        }
        // legacy tags doc
        if (!loaded)
        {
            Tags tags = shape.Tags;
            try
            {
                // Older layout: the flag uses the same key, but width and height sit in separate
                // tags.
                string fixedValue = tags[StringResolver.ResolveString(-1104244894)];
                if (!string.IsNullOrEmpty(fixedValue))
                {
                    this.SetSizeFixed(fixedValue == StringResolver.ResolveString(-1104245004));
                    loaded = true;
                    isAlt = true;// this is misleading if no alt text found, but it is not important.
                }
                string w = tags[StringResolver.ResolveString(-1104244899)];
                // The height tag is read only when the width tag has a value, and both must be
                // non-empty for a size to be stored.
                string h = (!string.IsNullOrEmpty(w)) ? tags[StringResolver.ResolveString(-1104244948)] : (null);
                if ((!string.IsNullOrEmpty(w) && !string.IsNullOrEmpty(h)))
                {
                    float ew = 0f;
                    try
                    {
                        ew = (float)Convert.ToDouble(w.Trim(), NumberFormatInfo.InvariantInfo);
                    }
                    catch (FormatException ex)
                    {
                        Logger.Warn(StringResolver.ResolveString(-1104245053), ex);
                    }
                    if (ew < 0f) ew = 0f;
                    float eh = 0f;
                    try
                    {
                        eh = (float)Convert.ToDouble(h.Trim(), NumberFormatInfo.InvariantInfo);
                    }
                    catch (FormatException ex)
                    {
                        Logger.Warn(StringResolver.ResolveString(-1104245070), ex);
                    }
                    if (eh < 0f) eh = 0f;
                    this.SetSavedSize(new SizeF(ew, eh));
                    loaded = true;
                    isAlt = true;// this is misleading if no alt text found, but it is not important.
                }
            }
            finally
            {
                ComHelper.ReleaseComObject(tags);
            }
        }
        // dict
        if (!loaded)
        {
            string fixedValue;
            // altdict cannot be null here, because reaching this stage means the dictionary stage
            // above also ran and assigned it; the flag key differs from earlier stages and is the
            // one the XML fallback uses as an element name.
            if (altdict.TryGetValue(StringResolver.ResolveString(-1104244932), out fixedValue))
            {
                this.SetSizeFixed(fixedValue == StringResolver.ResolveString(-1104245004));
                loaded = true;
                isAlt = true;
            }
            string w, h;
            // Both width and height keys must be present; with either missing the saved size stays
            // as it was.
            if (altdict.TryGetValue(StringResolver.ResolveString(-1104244899), out w) &&
                altdict.TryGetValue(StringResolver.ResolveString(-1104244948), out h))
            {
                float ew = 0;
                try
                {
                    ew = (float)Convert.ToDouble(w.Trim(), NumberFormatInfo.InvariantInfo);
                }
                catch (FormatException ex)
                {
                    Logger.Warn(StringResolver.ResolveString(-1104245053), ex);
                }
                if (ew < 0f) ew = 0f;
                float eh = 0;
                try
                {
                    eh = (float)Convert.ToDouble(h.Trim(), NumberFormatInfo.InvariantInfo);
                }
                catch (FormatException ex)
                {
                    Logger.Warn(StringResolver.ResolveString(-1104245070), ex);
                }
                if (eh < 0f) eh = 0f;
                this.SetSavedSize(new SizeF(ew, eh));
                loaded = true;
                isAlt = true;
            }
        }
        // last retrive
        if (!loaded)
        {
            string alt = shape.AlternativeText;
            // The alternative text is loaded as XML only when it starts with a second resolved
            // prefix.
            if (alt.StartsWith(StringResolver.ResolveString(-1104244972)))
            {
                XmlDocument dd = new XmlDocument();
                // With XmlResolver null, LoadXml does not fetch external DTDs or entities
                // referenced by the text.
                dd.XmlResolver = null;
                try
                {
                    dd.LoadXml(alt);
                }
                catch (Exception ex)
                {
                    // Malformed XML is logged as an error and this source is skipped, leaving
                    // loaded false.
                    Logger.Error(StringResolver.ResolveString(-1104244752), ex);
                    dd = null;
                }

                if (dd != null)
                {
                    XmlElement shapeElement = dd[StringResolver.ResolveString(-1104244858)];
                    // The root element alone marks the data loaded: missing width or height stays
                    // 0 and a missing flag element leaves the flag unchanged.
                    if (shapeElement != null)
                    {
                        XmlElement les = shapeElement[StringResolver.ResolveString(-1104244932)];
                        // The element text is trimmed before comparing, so surrounding whitespace
                        // does not change the result.
                        if (les != null) this.SetSizeFixed(les.InnerText.Trim() == StringResolver.ResolveString(-1104245004));
                        float ew = 0f;
                        float eh = 0f;
                        XmlElement ew2 = shapeElement[StringResolver.ResolveString(-1104244899)];
                        if (ew2 != null)
                        {
                            try
                            {
                                ew = (float)Convert.ToDouble(ew2.InnerText.Trim(), NumberFormatInfo.InvariantInfo);
                            }
                            catch (FormatException ex)
                            {
                                Logger.Warn(StringResolver.ResolveString(-1104245053), ex);
                            }
                            if (ew < 0f) ew = 0f;
                        }
                        XmlElement eh2 = shapeElement[StringResolver.ResolveString(-1104244948)];
                        if (eh2 != null)
                        {
                            try
                            {
                                eh = (float)Convert.ToDouble(eh2.InnerText.Trim(), NumberFormatInfo.InvariantInfo);
                            }
                            catch (FormatException ex)
                            {
                                Logger.Warn(StringResolver.ResolveString(-1104245070), ex);
                            }
                            if (eh < 0f) eh = 0f;
                        }
                        this.SetSavedSize(new SizeF(ew, eh));
                        loaded = true;
                        isAlt = true;
                    }
                }

            }
        }
        return loaded;
    }
    /// <summary>
    /// Removes the four tag keys read by the tag stages: the flag, the combined size, and the
    /// separate width and height.
    /// </summary>
    protected override void DeleteLegacyTags(Tags tags)
    {
        tags.Delete(StringResolver.ResolveString(-1104244894));
        tags.Delete(StringResolver.ResolveString(-1104244869));
        tags.Delete(StringResolver.ResolveString(-1104244899));
        tags.Delete(StringResolver.ResolveString(-1104244948));
    }
}
