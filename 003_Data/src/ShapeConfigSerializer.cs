/*
 * Converts a single shape's configuration between XML and a ShapeConfig object, following the same
 * load and save pattern as the category serializer. Load validates the root element and version,
 * requires the name and tags elements, normalizes the tag list and parses an optional position
 * pair. Other fields fall back to null or empty when absent. Save writes a new document stamped
 * with the current version, always emitting name and tags and emitting the rest only when set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

/// <summary>
/// Reads and writes the XML configuration of a single shape.
/// </summary>
internal sealed class ShapeConfigSerializer : XmlConfigSerializer<IShapeConfig>
{
    #region Fields

    /// <summary>
    /// Parsed from the same resource key as the category serializer's version, so both formats
    /// carry the same version number. Load rejects files with a higher version, and Save stamps
    /// this value.
    /// </summary>
    private static readonly Version CurrentVersion = new Version(ResourceStrings.Get(1128348167));

    #endregion

    #region Public Methods

    /// <summary>
    /// Loads a shape configuration from the given stream.
    /// </summary>
    /// <param name="stream">Stream that contains the XML data.</param>
    /// <returns>The loaded configuration.</returns>
    /// <exception cref="InvalidDataException">If the data is not a valid shape configuration.</exception>
    public override IShapeConfig Load(Stream stream)
    {
        XmlDocument document;
        // XML syntax errors are rewrapped as InvalidDataException, as are a wrong root element and
        // a missing or malformed version attribute below.
        try
        {
            document = LoadDocument(stream);
        }
        catch (XmlException ex)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128342929), ex);
        }

        XmlElement root = document[ResourceStrings.Get(1128342621)];
        if (root == null)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128342609));
        }

        Version version;
        try
        {
            version = new Version(root.GetAttribute(ResourceStrings.Get(1128347545)));
        }
        catch (ArgumentException ex)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128342549), ex);
        }
        catch (FormatException ex)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128342549), ex);
        }
        catch (OverflowException ex)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128342549), ex);
        }

        // Newer files are refused; older or equal versions load with defaults for the elements
        // they lack.
        if (version > CurrentVersion)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128347984));
        }

        ShapeConfig config = new ShapeConfig();

        string id = string.Empty;
        XmlElement idElement = root[ResourceStrings.Get(1128348142)];
        if (idElement != null)
        {
            id = idElement.InnerText.Trim();
        }
        config.Id = id;

        // Name is required, cut to 128 characters and then rejected if empty, so whitespace-only
        // names fail.
        XmlElement nameElement = root[ResourceStrings.Get(1128348096)];
        if (nameElement == null)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128342739));
        }
        config.Name = Utils.Truncate(nameElement.InnerText.Trim(), 128);
        if (config.Name == string.Empty)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128342680));
        }

        string sortKey = string.Empty;
        XmlElement sortKeyElement = root[ResourceStrings.Get(1128343366)];
        if (sortKeyElement != null)
        {
            sortKey = TruncateText(sortKeyElement.InnerText.Trim(), 128);
        }
        config.SortKey = sortKey;

        // Unlike in the category format, the tags element is required here. An element with empty
        // text is still accepted and yields empty tags.
        XmlElement tagsElement = root[ResourceStrings.Get(1128343497)];
        if (tagsElement == null)
        {
            throw new InvalidDataException(ResourceStrings.Get(1128342367));
        }

        List<string> tags = new List<string>();
        // Tags are split on commas, trimmed, stripped of empty entries and de-duplicated ignoring
        // case, keeping the first spelling in its original position. For example, "Red, blue,,red
        // , Green" yields Red, blue and Green, which are then joined with the resource separator.
        IEnumerable<string> tagCandidates = tagsElement.InnerText
            .Split(new[] { ',' })
            .Select(tag => tag.Trim())
            .Where(tag => !string.IsNullOrEmpty(tag))
            .Distinct(StringComparer.OrdinalIgnoreCase);
        foreach (string tag in tagCandidates)
        {
            tags.Add(tag);
        }
        config.Tags = string.Join(ResourceStrings.Get(1128342276), tags.ToArray());

        XmlElement positionElement = root[ResourceStrings.Get(1128342299)];
        if (positionElement != null)
        {
            // The split stops after the first comma, so any further commas stay in the second part
            // and must parse as part of y. Both values use the invariant culture. If either value
            // fails to parse or there is no comma, Position is left unset rather than failing the
            // load. "10.5, -3" gives (10.5, -3).
            string[] coordinates = positionElement.InnerText
                .Split(new[] { ',' }, 2)
                .Select(part => part.Trim())
                .ToArray();

            float x;
            float y;
            if (coordinates.Length == 2
                && float.TryParse(coordinates[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x)
                && float.TryParse(coordinates[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y))
            {
                config.Position = new PointF(x, y);
            }
        }

        // Icon and preview hashes stay null when absent, while data hash and data format below
        // default to an empty string.
        string iconHash = null;
        XmlElement iconHashElement = root[ResourceStrings.Get(1128343128)];
        if (iconHashElement != null)
        {
            iconHash = iconHashElement.InnerText.Trim();
        }
        config.IconHash = iconHash;

        string previewHash = null;
        XmlElement previewHashElement = root[ResourceStrings.Get(1128342508)];
        if (previewHashElement != null)
        {
            previewHash = previewHashElement.InnerText.Trim();
        }
        config.PreviewHash = previewHash;

        string dataHash = string.Empty;
        XmlElement dataHashElement = root[ResourceStrings.Get(1128342522)];
        if (dataHashElement != null)
        {
            dataHash = dataHashElement.InnerText.Trim();
        }
        config.DataHash = dataHash;

        string dataFormat = string.Empty;
        XmlElement dataFormatElement = root[ResourceStrings.Get(1128342475)];
        if (dataFormatElement != null)
        {
            dataFormat = dataFormatElement.InnerText.Trim();
        }
        config.DataFormat = dataFormat;

        string editShapeName = string.Empty;
        XmlElement editShapeNameElement = root[ResourceStrings.Get(1128342490)];
        if (editShapeNameElement != null)
        {
            editShapeName = editShapeNameElement.InnerText.Trim();
        }
        config.EditShapeName = editShapeName;

        return config;
    }

    /// <summary>
    /// Saves the given shape configuration to the given stream.
    /// </summary>
    /// <param name="config">Configuration to save.</param>
    /// <param name="stream">Target stream.</param>
    public override void Save(IShapeConfig config, Stream stream)
    {
        XmlDocument document = new XmlDocument();
        // Save stamps CurrentVersion, so Load's version check accepts this method's output.
        XmlElement root = document.AppendChild(document.CreateElement(ResourceStrings.Get(1128342621))) as XmlElement;
        root.SetAttribute(ResourceStrings.Get(1128347545), CurrentVersion.ToString());

        if (!string.IsNullOrEmpty(config.Id))
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128348142))).InnerText = config.Id;
        }

        // Name and tags are always written because Load requires both elements. Tags are written
        // as stored, without the splitting and de-duplication Load applies.
        root.AppendChild(document.CreateElement(ResourceStrings.Get(1128348096))).InnerText = config.Name;

        if (!string.IsNullOrEmpty(config.SortKey))
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343366))).InnerText = config.SortKey;
        }

        root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343497))).InnerText = config.Tags;

        // Position is written only when it has a value. It is formatted with the invariant culture
        // so the decimal separator matches what Load's float parsing expects.
        if (config.Position.HasValue)
        {
            XmlNode positionNode = root.AppendChild(document.CreateElement(ResourceStrings.Get(1128342299)));
            positionNode.InnerText = string.Format(
                CultureInfo.InvariantCulture,
                ResourceStrings.Get(1128342438),
                config.Position.Value.X,
                config.Position.Value.Y);
        }

        if (config.IconHash != null)
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128343128))).InnerText = config.IconHash;
        }

        if (config.PreviewHash != null)
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128342508))).InnerText = config.PreviewHash;
        }

        // Data hash and data format are written whenever they are not null, so the empty strings
        // Load assigns for missing elements come back as empty elements after a save.
        if (config.DataHash != null)
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128342522))).InnerText = config.DataHash;
        }

        if (config.DataFormat != null)
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128342475))).InnerText = config.DataFormat;
        }

        if (!string.IsNullOrEmpty(config.EditShapeName))
        {
            root.AppendChild(document.CreateElement(ResourceStrings.Get(1128342490))).InnerText = config.EditShapeName;
        }

        // The base helper writes the finished document to the stream.
        SaveDocument(document, stream);
    }

    #endregion
}
