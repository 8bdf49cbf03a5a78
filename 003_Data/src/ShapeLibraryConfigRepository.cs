/*
 * Converts a shape library config to and from an XML document with a ShapeLibraryConfig root
 * carrying a ConfigVersion attribute. Load accepts documents whose version is at most the
 * supported one, turns malformed XML, version, Revision and Name problems into
 * InvalidDataException, and only logs bad IsPublic or AccessRights values. Save writes the
 * supported version and leaves out optional elements that hold no value, which Load in turn treats
 * as absent.
 */
using System;
using System.IO;
using System.Xml;
using Lantevex.QuataTor.Common.Model.ShapeLibrary;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

internal sealed class ShapeLibraryConfigRepository : XmlConfigSerializer<IShapeLibraryConfig>
{
    private static readonly Version supportedConfigVersion = new Version(ResourceStrings.sn(1128348167));

    public override IShapeLibraryConfig Load(Stream stream)
    {
        XmlDocument xmlDocument;
        try
        {
            xmlDocument = XmlConfigSerializer<IShapeLibraryConfig>.LoadDocument(stream);
        }
        catch (XmlException innerException)
        {
            throw new InvalidDataException("Can't load light API config stream.", innerException);
        }
        XmlElement xmlElement = xmlDocument["ShapeLibraryConfig"];
        if (xmlElement == null)
        {
            throw new InvalidDataException("Missing 'ShapeLibraryConfig' element in light API config stream.");
        }
        try
        {
            // A missing ConfigVersion attribute gives an empty string, which Version rejects with
            // an ArgumentException that the catch below turns into InvalidDataException.
            Version version = new Version(xmlElement.GetAttribute("ConfigVersion"));
            if (version > ShapeLibraryConfigRepository.supportedConfigVersion)
            {
                throw new InvalidDataException("Unsupported config version.");
            }
        }
        catch (Exception innerException2)
        {
            // The 'Unsupported config version' InvalidDataException is not among these types, so
            // it passes through the rethrow unchanged.
            if (innerException2 is ArgumentException || innerException2 is FormatException || innerException2 is OverflowException)
            {
                throw new InvalidDataException("Can't load light API config stream.", innerException2);
            }
            throw;
        }
        IShapeLibraryConfig shapeLibraryConfig = new ShapeLibraryConfig();
        XmlElement xmlElement2 = xmlElement["ID"];
        if (xmlElement2 != null)
        {
            // ID is optional and left unset when absent; its text is trimmed.
            shapeLibraryConfig.Id = xmlElement2.InnerText.Trim();
        }
        XmlElement xmlElement3 = xmlElement["Revision"];
        if (xmlElement3 != null)
        {
            try
            {
                // A non-numeric or out-of-range Revision fails the whole load, unlike IsPublic and
                // AccessRights below.
                shapeLibraryConfig.Revision = new int?(Convert.ToInt32(xmlElement3.InnerText));
            }
            catch (Exception innerException3)
            {
                if (innerException3 is FormatException || innerException3 is OverflowException)
                {
                    throw new InvalidDataException("Can't load light API config stream.", innerException3);
                }
                throw;
            }
        }
        XmlElement xmlElement4 = xmlElement["Name"];
        if (xmlElement4 == null)
        {
            throw new InvalidDataException("Missing 'Name' element in light API config stream.");
        }
        // The trimmed name is cut to 128 characters; a name of only whitespace ends up empty and
        // is rejected next.
        shapeLibraryConfig.Name = Utils.Truncate(xmlElement4.InnerText.Trim(), 128);
        if (shapeLibraryConfig.Name == string.Empty)
        {
            throw new InvalidDataException("Shape library name is empty in light API config stream.");
        }
        // SortKey becomes an empty string rather than null when the element is absent.
        string sortKey = string.Empty;
        XmlElement xmlElement5 = xmlElement["SortKey"];
        if (xmlElement5 != null)
        {
            sortKey = XmlConfigSerializer<IShapeLibraryConfig>.TruncateText(xmlElement5.InnerText.Trim(), 128);
        }
        shapeLibraryConfig.SortKey = sortKey;
        XmlElement xmlElement6 = xmlElement["IsPublic"];
        if (xmlElement6 != null)
        {
            // A value Convert.ToBoolean can't read is logged and skipped, leaving IsPublic as
            // ShapeLibraryConfig was constructed.
            try
            {
                shapeLibraryConfig.IsPublic = Convert.ToBoolean(xmlElement6.InnerText);
            }
            catch
            {
                Logger.Warn("Error reading 'IsPublic' element in shape library config. Ignored.");
            }
        }
        XmlElement xmlElement7 = xmlElement["AccessRights"];
        if (xmlElement7 != null)
        {
            try
            {
                // Enum.Parse is case-sensitive here and also accepts numeric text; failures are
                // logged and leave AccessRights as constructed.
                shapeLibraryConfig.AccessRights = new ShapeLibraryAccessRights?((ShapeLibraryAccessRights)Enum.Parse(typeof(ShapeLibraryAccessRights), xmlElement7.InnerText));
            }
            catch
            {
                Logger.Warn("Error reading 'AccessRights' element in shape library config. Ignored.");
            }
        }
        return shapeLibraryConfig;
    }

    public override void Save(IShapeLibraryConfig shapeLibraryConfig, Stream stream)
    {
        XmlDocument xmlDocument = new XmlDocument();
        XmlElement xmlElement = xmlDocument.AppendChild(xmlDocument.CreateElement("ShapeLibraryConfig")) as XmlElement;
        // Saved documents always carry the supported version, so Load accepts them.
        xmlElement.SetAttribute("ConfigVersion", ShapeLibraryConfigRepository.supportedConfigVersion.ToString());
        if (!string.IsNullOrEmpty(shapeLibraryConfig.Id))
        {
            xmlElement.AppendChild(xmlDocument.CreateElement("ID")).InnerText = shapeLibraryConfig.Id;
        }
        int? num = shapeLibraryConfig.Revision;
        if (num != null)
        {
            xmlElement.AppendChild(xmlDocument.CreateElement("Revision")).InnerText = shapeLibraryConfig.Revision.Value.ToString();
        }
        xmlElement.AppendChild(xmlDocument.CreateElement("Name")).InnerText = shapeLibraryConfig.Name;
        if (!string.IsNullOrEmpty(shapeLibraryConfig.SortKey))
        {
            xmlElement.AppendChild(xmlDocument.CreateElement("SortKey")).InnerText = shapeLibraryConfig.SortKey;
        }
        // False is not written, so Load leaves IsPublic at its constructed value for such
        // documents.
        if (shapeLibraryConfig.IsPublic)
        {
            xmlElement.AppendChild(xmlDocument.CreateElement("IsPublic")).InnerText = shapeLibraryConfig.IsPublic.ToString();
        }
        ShapeLibraryAccessRights? accessRights = shapeLibraryConfig.AccessRights;
        if (accessRights != null)
        {
            // The nullable's ToString gives the enum value's name, which Enum.Parse in Load reads
            // back.
            xmlElement.AppendChild(xmlDocument.CreateElement("AccessRights")).InnerText = shapeLibraryConfig.AccessRights.ToString();
        }
        XmlConfigSerializer<IShapeLibraryConfig>.SaveDocument(xmlDocument, stream);
    }
}
