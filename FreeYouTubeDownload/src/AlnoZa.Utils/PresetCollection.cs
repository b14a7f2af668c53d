using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace AlnoZa.Utils
{
	/// <summary>
	/// The presets, read from and saved to an XML file: &lt;Presets&gt; holding one &lt;Preset&gt; element per preset,
	/// whose attributes are the preset's values (values left out are empty or 0).
	/// </summary>
	public class PresetCollection
	{
		public List<Preset> Presets = new List<Preset>();

		private string fileName;

		/// <summary>
		/// The categories of the presets, in the order of their first preset.
		/// </summary>
		public string[] Categories
		{
			get
			{
				List<string> categories = new List<string>();
				foreach (Preset preset in Presets)
				{
					// Each category is kept once, at the place of its first preset; null counts as
					// a category.
					if (!categories.Contains(preset.Category))
					{
						categories.Add(preset.Category);
					}
				}
				return categories.ToArray();
			}
		}

		public static PresetCollection Load(string fileName)
		{
			PresetCollection collection = new PresetCollection();
			collection.fileName = fileName;
			XmlDocument document = new XmlDocument();
			document.Load(fileName);
			foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("Preset"))
			{
				Preset preset = new Preset();
				foreach (PropertyInfo property in typeof(Preset).GetProperties())
				{
					if (element.HasAttribute(property.Name))
					{
						// Numbers are read with the invariant culture. A value that does not
						// convert throws, and the whole load fails.
						property.SetValue(preset, Convert.ChangeType(element.GetAttribute(property.Name), property.PropertyType, CultureInfo.InvariantCulture), null);
					}
				}
				collection.Presets.Add(preset);
			}
			return collection;
		}

		public void Save()
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// fileName is set only by Load, so a collection made with new cannot be saved.
			using (XmlWriter writer = XmlWriter.Create(fileName, settings))
			{
				writer.WriteStartElement("Presets");
				foreach (Preset preset in Presets)
				{
					writer.WriteStartElement("Preset");
					foreach (PropertyInfo property in typeof(Preset).GetProperties())
					{
						object value = property.GetValue(preset, null);
						// Values of 0 and empty strings are left out, so they load back as 0 and
						// null.
						if (value != null && !value.Equals(0) && !value.Equals(string.Empty))
						{
							writer.WriteAttributeString(property.Name, value.ToString());
						}
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}
	}
}
