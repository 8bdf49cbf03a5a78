/*
 * Reads and writes one shape's settings as an XML document whose root is a shape element with a
 * ver attribute. Load parses the stream, rejects documents that lack the root, a usable ver, a
 * non-empty name or a tags element, and fills a ShapeConfig from child elements, using defaults
 * for the optional ones. Save builds the same layout from an IShapeConfig, always stamping the
 * highest supported version, so a saved document passes Load's version check. Text values are
 * trimmed on load, and name and sort key are cut to 128 characters.
 */
using System;
using System.Collections.Generic;
using Lantevex.QuataTor.Common.Utilities;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Local.Config
{
   internal sealed class ShapeConfigRepository : XmlConfigSerializer<IShapeConfig>
   {
      public ShapeConfigRepository()
      {
      }

      /// <summary>
      /// Highest ver that Load accepts; Save also writes it, so files are always saved as 299.0.
      /// </summary>
      private static readonly Version _maxSupportedVersion = new Version("299.0");

      public override IShapeConfig Load(Stream stream)
      {
         XmlDocument xmlDocument;
         try
         {
            xmlDocument = LoadDocument(stream);
         }
         catch (XmlException e)
         {
            // Parse errors surface as InvalidDataException, the same type as every other content
            // error here, so callers need to catch only one.
            throw new InvalidDataException("Failed to parse XML data.", e);
         }

         XmlElement docElement = xmlDocument["shape"];
         if (docElement == null)
            throw new InvalidDataException("shape element not found in document");

         Version ver;
         try
         {
            // GetAttribute returns an empty string when ver is missing, and Version rejects that
            // with ArgumentException, so a missing and a malformed ver both fail here.
            ver = new Version(docElement.GetAttribute("ver"));
         }
         catch (Exception e)
         when (e is ArgumentException || e is ArgumentNullException || e is FormatException || e is OverflowException)
         {
            throw new InvalidDataException("Invalid ver attribute in shape element", e);
         }

         if (ver > _maxSupportedVersion)
            throw new InvalidDataException("Unsupported version");

         var config = new ShapeConfig();

         string id = string.Empty;
         XmlElement idElem = docElement["id"];
         if (idElem != null)
            id = idElem.InnerText.Trim();
         config.Id = id;

         XmlElement nameElem = docElement["name"];
         if (nameElem == null)
            throw new InvalidDataException("name element not found in document");

         // Trimming comes before truncating, so a name of only whitespace ends up empty and is
         // rejected below.
         config.Name = Utils.Truncate(nameElem.InnerText.Trim(), 128);
         if (config.Name == string.Empty)
            throw new InvalidDataException("shape name cannot be empty");

         string sortKey = string.Empty;
         XmlElement sortKeyElem = docElement["sortkey"];
         if (sortKeyElem != null)
            sortKey = TruncateText(sortKeyElem.InnerText.Trim(), 128);
         config.SortKey = sortKey;

         XmlElement tags = docElement["tags"];
         if (tags == null)
            throw new InvalidDataException("tags element not found in document");

         var tagList = new List<string>();
         // Each comma-separated item is trimmed, blanks are dropped and case-insensitive
         // duplicates keep their first spelling: " Red, blue,red,,Green " becomes "Red, blue,
         // Green".
         foreach (string tag in tags.InnerText.Split(',')
                                            .Select(tag => tag.Trim())
                                            .Where(tag => !string.IsNullOrEmpty(tag))
                                            .Distinct(StringComparer.OrdinalIgnoreCase))
         {
            tagList.Add(tag);
         }
         config.Tags = string.Join(", ", tagList.ToArray());

         XmlElement position = docElement["position"];
         if (position != null)
         {
            // Only the first comma splits, so with AllowThousands "1,2,000" parses as x = 1, y =
            // 2000; an unparsable pair leaves Position as ShapeConfig sets it.
            string[] tokens = position.InnerText.Split(new char[] { ',' }, 2).Select(s => s.Trim()).ToArray();
            float x, y;
            if (tokens.Length == 2
            && float.TryParse(tokens[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x)
            && float.TryParse(tokens[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y))
            {
               config.Position = new PointF(x, y);
            }
         }

         // Icon and preview hashes stay null when absent, unlike the data hash, data format and
         // edit shape name below, which default to empty strings.
         string iconHash = null;
         XmlElement iconHashElem = docElement["iconhash"];
         if (iconHashElem != null)
            iconHash = iconHashElem.InnerText.Trim();
         config.IconHash = iconHash;

         string previewHash = null;
         XmlElement previewHashElem = docElement["previewhash"];
         if (previewHashElem != null)
            previewHash = previewHashElem.InnerText.Trim();
         config.PreviewHash = previewHash;

         string dataHash = string.Empty;
         XmlElement dataHashElem = docElement["datahash"];
         if (dataHashElem != null)
            dataHash = dataHashElem.InnerText.Trim();
         config.DataHash = dataHash;

         string dataFormat = string.Empty;
         XmlElement dataFormatElem = docElement["dataformat"];
         if (dataFormatElem != null)
            dataFormat = dataFormatElem.InnerText.Trim();
         config.DataFormat = dataFormat;

         string editShapeName = string.Empty;
         XmlElement editShapeNameElem = docElement["editshapename"];
         if (editShapeNameElem != null)
            editShapeName = editShapeNameElem.InnerText.Trim();
         config.EditShapeName = editShapeName;

         return config;
      }

      public override void Save(IShapeConfig config, Stream stream)
      {
         XmlDocument xmlDoc = new XmlDocument();

         XmlElement rootElem = xmlDoc.AppendChild(xmlDoc.CreateElement("shape")) as XmlElement;
         rootElem.SetAttribute("ver", _maxSupportedVersion.ToString());

         // Id, sort key and edit shape name are left out when null or empty; the hash and data
         // format elements are left out only when null, so an empty value is written as an empty
         // element.
         if (!string.IsNullOrEmpty(config.Id))
            rootElem.AppendChild(xmlDoc.CreateElement("id")).InnerText = config.Id;

         rootElem.AppendChild(xmlDoc.CreateElement("name")).InnerText = config.Name;

         if (!string.IsNullOrEmpty(config.SortKey))
            rootElem.AppendChild(xmlDoc.CreateElement("sortkey")).InnerText = config.SortKey;

         rootElem.AppendChild(xmlDoc.CreateElement("tags")).InnerText = config.Tags;

         if (config.Position != null)
            rootElem.AppendChild(xmlDoc.CreateElement("position")).InnerText = string.Format(CultureInfo.InvariantCulture, "{0},{1}", config.Position.Value.X, config.Position.Value.Y);

         if (config.IconHash != null)
            rootElem.AppendChild(xmlDoc.CreateElement("iconhash")).InnerText = config.IconHash;

         if (config.PreviewHash != null)
            rootElem.AppendChild(xmlDoc.CreateElement("previewhash")).InnerText = config.PreviewHash;

         if (config.DataHash != null)
            rootElem.AppendChild(xmlDoc.CreateElement("datahash")).InnerText = config.DataHash;

         if (config.DataFormat != null)
            rootElem.AppendChild(xmlDoc.CreateElement("dataformat")).InnerText = config.DataFormat;

         if (!string.IsNullOrEmpty(config.EditShapeName))
            rootElem.AppendChild(xmlDoc.CreateElement("editshapename")).InnerText = config.EditShapeName;

         SaveDocument(xmlDoc, stream);
      }
   }
}
