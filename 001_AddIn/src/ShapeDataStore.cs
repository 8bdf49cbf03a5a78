/*
 * Base class for data stored on a PowerPoint shape as a key and a value, kept as XML in the
 * shape's alternative text. Older data in two shape tags, or as XML elements in the alternative
 * text, is also read. `ReadFromShape` loads through the virtual `ReadData`, which tries the XML
 * document, then the tags, then a parsed dictionary. A match in an older form sets `convert`, so
 * the data is saved back at once in the XML form. `SaveToShape` removes the old tags, adds this
 * object's data to any XML already in the alternative text, writes it back and raises the changed
 * event. Subclasses change the format through the virtual members.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Microsoft.Office.Interop.PowerPoint;
using System.Runtime.InteropServices;

abstract class ShapeDataStore
{
	/// <summary>
	/// Name of the shape tag that holds the id of the shape's cached data.
	/// </summary>
	public const string ShapeControlIdKey = "ShapeControlId";

	#region Private Declarations

	/// <summary>
	/// Combined delegate of subscribers, changed without a lock through compare-exchange loops.
	/// </summary>
	private EventHandler changedHandler;
	private String key;
	private String value;

	#endregion

	#region Constructor

	protected ShapeDataStore()
	{
	}

	#endregion

	#region Public Methods

	public string GetKey()
	{
		return key;
	}

	public void SetKey(string key)
	{
		this.key = key;
	}

	public string GetValue()
	{
		return value;
	}

	public void SetValue(string value)
	{
		this.value = value;
	}

	/// <summary>
	/// If another thread replaced the delegate between the read and the swap, `CompareExchange`
	/// returns that newer delegate and the combine is retried on it. Adding the same handler twice
	/// makes it run twice.
	/// </summary>
	public void AddChangedHandler(EventHandler handler)
	{
		EventHandler previous;
		EventHandler current = changedHandler;

		do
		{
			previous = current;
			EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange<EventHandler>(ref changedHandler, combined, previous);
		}
		while (object.ReferenceEquals(current, previous) == false);
	}

	/// <summary>
	/// Removes the last occurrence of the handler; removing a handler that is not present leaves
	/// the delegate as it was.
	/// </summary>
	public void RemoveChangedHandler(EventHandler handler)
	{
		EventHandler previous;
		EventHandler current = changedHandler;

		do
		{
			previous = current;
			EventHandler combined = (EventHandler)Delegate.Remove(previous, handler);
			current = Interlocked.CompareExchange<EventHandler>(ref changedHandler, combined, previous);
		}
		while (object.ReferenceEquals(current, previous) == false);
	}

	public void SaveToShape(Shape shape)
	{
		Tags oTags = shape.Tags;
		try
		{
			// The tag cleanup is skipped when the shape has no tags at all.
			if (oTags.Count > 0)
			{
				DeleteLegacyTags(oTags);
				oTags.Delete(StringResolver.ResolveString(-1104245567));
			}
		}
		finally
		{
			ComHelper.ReleaseComObject(oTags);
		}

		if (IsEmptyData() == false)
		{
			// Reuses the XML already in the alternative text so that elements written by other
			// code survive; a new document is used only when none can be read.
			XmlDocument oXmlGeneric = ReadXmlDocument(shape);
			if (oXmlGeneric == null)
			{
				oXmlGeneric = new XmlDocument();
			}
			WriteXmlData(oXmlGeneric);
			SaveXmlDocument(oXmlGeneric, shape);
		}
		else
		{
			// Empty data replaces the whole alternative text, so any other XML stored there is
			// dropped as well.
			shape.AlternativeText = string.Empty;
		}


		RaiseChanged();
	}

	#endregion

	#region Protected Methods

	virtual protected bool IsEmptyData()
	{
		// Data counts as empty only when both the key and the value are null or empty.
		return (string.IsNullOrEmpty(GetKey()) && string.IsNullOrEmpty(GetValue()));
	}

	/// <summary>
	/// Keys are compared without regard to case, and a repeated element name keeps its last value.
	/// Malformed XML is logged and yields an empty dictionary, as does a missing root element.
	/// `XmlResolver` is null so no external resources are loaded.
	/// </summary>
	protected static IDictionary<string, string> ParseXmlToDictionary(string xmlText)
	{
		Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

		XmlDocument document = new XmlDocument();
		document.XmlResolver = null;
		try
		{
			document.LoadXml(xmlText);
		}
		catch (Exception ex)
		{
			Lantevex.QuataTor.Common.Utilities.Logging.Logger.Error(StringResolver.ResolveString(-1104245543), ex);
			return result;
		}

		XmlElement root = document[StringResolver.ResolveString(-1104245625)];
		if (object.ReferenceEquals(root, null) == false)
		{
			foreach (XmlNode node in root.ChildNodes)
			{
				if (!result.ContainsKey(node.Name))
				{
					result.Add(node.Name, node.InnerText);
				}
				else
				{
					result[node.Name] = node.InnerText;
				}
			}
		}

		return result;
	}

	virtual protected void WriteXmlData(XmlDocument document)
	{
		XmlElement root = document[StringResolver.ResolveString(-1104245184)];
		if (object.ReferenceEquals(root, null))
		{
			root = document.CreateElement(StringResolver.ResolveString(-1104245184));
			document.AppendChild(root);
		}

		// With a key, the data element is emptied and refilled with a key child and a value child.
		// Without a key, the element is removed even if a value is set.
		XmlElement dataElement = root[StringResolver.ResolveString(-1104245614)];
		if (string.IsNullOrEmpty(GetKey()) == false)
		{
			if (object.ReferenceEquals(dataElement, null))
			{
				dataElement = document.CreateElement(StringResolver.ResolveString(-1104245614));
				root.AppendChild(dataElement);
			}
			dataElement.RemoveAll();
			XmlElement oEXTERNAL_ID = document.CreateElement(StringResolver.ResolveString(-1104245407));
			oEXTERNAL_ID.InnerText = GetKey();
			dataElement.AppendChild(oEXTERNAL_ID);

			XmlElement oEXTERNAL_SITE = document.CreateElement(StringResolver.ResolveString(-1104245396));
			oEXTERNAL_SITE.InnerText = GetValue();
			dataElement.AppendChild(oEXTERNAL_SITE);
		}
		else
		{
			if (object.ReferenceEquals(dataElement, null) == false)
			{
				root.RemoveChild(dataElement);
			}
		}
	}

	virtual protected void DeleteLegacyTags(Tags oTags)
	{
		// Removes the two legacy tags that `ReadData` falls back to.
		oTags.Delete(StringResolver.ResolveString(-1104245440));
		oTags.Delete(StringResolver.ResolveString(-1104245472));
	}

	protected bool ReadFromShape(Shape shape)
	{
		String alternativeText = shape.AlternativeText;
		// Fast exit: alternative text without the XML prefix and a shape with no tags means there
		// is nothing to read, so false is returned.
		if (alternativeText.StartsWith(StringResolver.ResolveString(-1104245445)) == false)
		{
			Tags tags = shape.Tags;
			try
			{
				if (tags.Count == 0)
				{
					return false;
				}
			}
			finally
			{
				ComHelper.ReleaseComObject(tags);
			}
		}

		XmlDocument xml = ReadXmlDocument(shape);

		IDictionary<string, string> dict = null;
		bool convert;
		bool flag = ReadData(shape, xml, ref dict, out convert);
		// Saving migrates legacy data to the XML form at once, which also raises the changed
		// event.
		if (convert)
		{
			SaveToShape(shape);
		}
		return flag;
	}

	virtual protected bool ReadData(Shape shape, XmlDocument xml, ref IDictionary<String, String> dict, out Boolean convert)
	{
		bool result = false;
		convert = false;
		//--- Load from XML ---

		if (xml != null)
		{
			XmlNode xmlNode = xml.SelectSingleNode(StringResolver.ResolveString(-1104245501));
			if (xmlNode != null)
			{
				XmlElement oEXTERNAL_ID = xmlNode[StringResolver.ResolveString(-1104245407)];
				// The value element is looked up only when the key element exists. Both are
				// required, and both are trimmed.
				XmlElement oEXTERNAL_SITE = oEXTERNAL_ID == null ? null : xmlNode[StringResolver.ResolveString(-1104245396)];
				if (oEXTERNAL_ID != null && oEXTERNAL_SITE != null)
				{
					SetKey(oEXTERNAL_ID.InnerText.Trim());
					SetValue(oEXTERNAL_SITE.InnerText.Trim());
					result = true;
				}
			}
		}

		//--- load from tags ----
		if (!result)
		{
			Tags tags = shape.Tags;
			try
			{
				string oEXTERNAL_SITE = tags[StringResolver.ResolveString(-1104245440)];
				string oEXTERNAL_ID = String.IsNullOrEmpty(oEXTERNAL_SITE) ? null : tags[StringResolver.ResolveString(-1104245472)];

				// Both tags must be non-empty; tag values are not trimmed.
				if (!string.IsNullOrEmpty(oEXTERNAL_SITE) && !string.IsNullOrEmpty(oEXTERNAL_ID))
				{
					SetValue(oEXTERNAL_SITE);
					SetKey(oEXTERNAL_ID);
					result = true;
					convert = true;
				}
			}
			finally
			{
				ComHelper.ReleaseComObject(tags);
			}
		}

		//--- load from alternative text ---
		if (!result)
		{
			// `dict` is passed by reference, so a caller that already parsed the alternative text
			// can pass it in; it is built here only when null.
			if (dict == null)
			{
				String data = shape.AlternativeText;
				if (data.StartsWith(StringResolver.ResolveString(-1104244912)))
				{
					dict = ParseXmlToDictionary(data);
				}
				else
				{
					dict = new Dictionary<String, String>();
				}
			}

			string oEXTERNAL_SITE;
			string oEXTERNAL_ID;
			if (dict.TryGetValue(StringResolver.ResolveString(-1104245440), out oEXTERNAL_SITE) && dict.TryGetValue(StringResolver.ResolveString(-1104245472), out oEXTERNAL_ID))
			{
				SetValue(oEXTERNAL_SITE);
				SetKey(oEXTERNAL_ID);
				result = true;
				convert = true;
			}
		}

		return result;
	}

	protected void RaiseChanged()
	{
		// Copying to a local means a handler removed on another thread cannot null the delegate
		// between the check and the call.
		EventHandler oHandler = changedHandler;
		if (oHandler != null)
		{
			oHandler(this, EventArgs.Empty);
		}
	}

	#endregion Protected Methods

	#region Private Methods

	/// <summary>
	/// Returns null when the alternative text lacks the XML prefix, fails to parse or lacks the
	/// expected root element; callers then start a new document or use an older form.
	/// </summary>
	private static XmlDocument ReadXmlDocument(Shape oShape)
	{
		XmlDocument result = null;

		string oAlternativeText = oShape.AlternativeText;
		if (oAlternativeText.StartsWith(StringResolver.ResolveString(-1104245279)))
		{
			// Уже сохранение в XML
			result = new XmlDocument();
			result.XmlResolver = null;
			try
			{
				result.LoadXml(oAlternativeText);
			}
			catch (Exception ex)
			{
				Lantevex.QuataTor.Common.Utilities.Logging.Logger.Error(StringResolver.ResolveString(-1104245253), ex);
				result = null;
			}

			if (result != null && result[StringResolver.ResolveString(-1104245184)] == null)
			{
				result = null;
			}
		}
		return result;
	}

	private static void SaveXmlDocument(XmlDocument oXmlGeneric, Shape oShape)
	{
		using (System.IO.StringWriter sw = new System.IO.StringWriter())
		using (XmlTextWriter xw = new XmlTextWriter(sw))
		{
			oXmlGeneric.WriteTo(xw);

			//--- Save as XML ---
			oShape.AlternativeText = sw.ToString();

			Tags oTags = oShape.Tags;
			try
			{
				// With the data now in the alternative text, this tag is deleted again after the
				// write.
				oTags.Delete(StringResolver.ResolveString(-1104245567));
			}
			finally
			{
				ComHelper.ReleaseComObject(oTags);
			}
		}
	}

	#endregion
}
