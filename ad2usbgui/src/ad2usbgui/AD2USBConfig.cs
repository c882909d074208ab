/*
 * Maps a custom configuration section through System.Configuration attributes. The section holds
 * sensors keyed by their id and templates keyed by their name. Each template holds its own
 * collection of icons keyed by position. Each property reads its value back through the element's
 * string indexer, and missing optional attributes fall back to the declared defaults.
 */
using System;
using System.Configuration;

namespace ad2usbgui
{
	/// <summary>
	/// The AD2USBConfig section of the program's config: the sensors drawn on the floorplan and
	/// listed in the Items tab, and the templates that give their status icons.
	/// </summary>
	public class AD2USBConfig : ConfigurationSection
	{
		/// <summary>
		/// The property name must match the element name in the config XML, because the getter
		/// looks it up by the same string.
		/// </summary>
		[ConfigurationProperty("Sensors")]
		public SensorCollection Sensors
		{
			get { return (SensorCollection)this["Sensors"]; }
		}

		[ConfigurationProperty("Templates")]
		public TemplateCollection Templates
		{
			get { return (TemplateCollection)this["Templates"]; }
		}
	}

	public class SensorElement : ConfigurationElement
	{
		/// <summary>
		/// The id is the collection key, so GetElementKey in SensorCollection depends on it being
		/// present; IsRequired makes loading fail without it.
		/// </summary>
		[ConfigurationProperty("id", IsRequired = true, IsKey = true)]
		public string Id { get { return (string)this["id"]; } }

		[ConfigurationProperty("name", DefaultValue = "")]
		public string Name { get { return (string)this["name"]; } }

		[ConfigurationProperty("type", DefaultValue = "")]
		public string Type { get { return (string)this["type"]; } }

		[ConfigurationProperty("template", DefaultValue = "")]
		public string Template { get { return (string)this["template"]; } }

		[ConfigurationProperty("layout", DefaultValue = "radar")]
		public string Layout { get { return (string)this["layout"]; } }

		/// <summary>
		/// Coordinates stay an unparsed string here; the default "0,0" is used when the attribute
		/// is absent.
		/// </summary>
		[ConfigurationProperty("coords", DefaultValue = "0,0")]
		public string Coords { get { return (string)this["coords"]; } }
	}

	/// <summary>
	/// AddItemName makes each entry an XML element named Sensor rather than the default add.
	/// </summary>
	[ConfigurationCollection(typeof(SensorElement), AddItemName = "Sensor")]
	public class SensorCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new SensorElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((SensorElement)element).Id;
		}
	}

	public class IconElement : ConfigurationElement
	{
		[ConfigurationProperty("on", IsRequired = true)]
		public string On { get { return (string)this["on"]; } }

		[ConfigurationProperty("off", DefaultValue = "")]
		public string Off { get { return (string)this["off"]; } }

		/// <summary>
		/// The default is cast to short because a configuration default has to match the property's
		/// type.
		/// </summary>
		[ConfigurationProperty("mask", DefaultValue = (short)0)]
		public short Mask { get { return (short)this["mask"]; } }

		[ConfigurationProperty("bits", DefaultValue = "")]
		public string Bits { get { return (string)this["bits"]; } }

		/// <summary>
		/// Icons are keyed by position, so icons that leave position out all share the default key
		/// 1.
		/// </summary>
		[ConfigurationProperty("position", DefaultValue = 1, IsKey = true)]
		public int Position { get { return (int)this["position"]; } }
	}

	[ConfigurationCollection(typeof(IconElement), AddItemName = "Icon")]
	public class IconCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new IconElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			// Returns the int position boxed as the key, matching the IsKey property of
			// IconElement.
			return ((IconElement)element).Position;
		}
	}

	public class TemplateElement : ConfigurationElement
	{
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name { get { return (string)this["name"]; } }

		[ConfigurationProperty("image", DefaultValue = "")]
		public string Image { get { return (string)this["image"]; } }

		[ConfigurationProperty("Icons")]
		public IconCollection Icons { get { return (IconCollection)this["Icons"]; } }
	}

	[ConfigurationCollection(typeof(TemplateElement), AddItemName = "Template")]
	public class TemplateCollection : ConfigurationElementCollection
	{
		/// <summary>
		/// The template of that name, or null when there is none.
		/// </summary>
		public new TemplateElement this[string name]
		{
			// BaseGet looks the template up by the key GetElementKey produces, which is its name.
			get { return (TemplateElement)BaseGet(name); }
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new TemplateElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((TemplateElement)element).Name;
		}
	}
}
