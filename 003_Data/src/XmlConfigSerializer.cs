using System.Globalization;
using System.IO;
using System.Xml;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;

/// <summary>
/// Base of the XML config serializers: loading and saving the document, and cutting texts to length.
/// </summary>
internal abstract class XmlConfigSerializer<T> : IConfigRepository<T>
{
    public abstract T Load(Stream stream);

    public abstract void Save(T config, Stream stream);

    protected static XmlDocument LoadDocument(Stream stream)
    {
        XmlDocument document = new XmlDocument();
        document.Load(stream);
        return document;
    }

    /// <summary>
    /// Leaves the stream open, since the caller writes it on into the archive.
    /// </summary>
    protected static void SaveDocument(XmlDocument document, Stream stream)
    {
        using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true }))
        {
            document.Save(writer);
        }
    }

    /// <summary>
    /// Cuts after maxLength characters as the user sees them, so no surrogate pair or combining mark is split.
    /// </summary>
    protected static string TruncateText(string text, int maxLength)
    {
        StringInfo info = new StringInfo(text);
        return info.LengthInTextElements <= maxLength ? text : info.SubstringByTextElements(0, maxLength);
    }
}
