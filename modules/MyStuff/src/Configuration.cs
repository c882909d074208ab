/*
 * Holds mail settings as plain string properties and moves them to and from an XML file with
 * XmlSerializer, so Deserialize reads back what Serialize wrote to the same path.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Xml;
using System.Xml.Serialization;
using System.Net.Mail;
using ad2usbgui.dynamic.api;
using ad2usbgui;

namespace ad2usbgui.dynamic.modules
{
	[Serializable]
	public class Configuration
	{
		private String _mail_from;
		private String _mail_host;
		private String _mail_pass;
		private String _mail_port;
		private String _mail_to;
		private String _mail_user;

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to create the instance before
		/// filling in its properties.
		/// </summary>
		public Configuration()
		{
		}

		public String mail_from
		{
			get { return _mail_from; }
			set { _mail_from = value; }
		}

		public String mail_host
		{
			get { return _mail_host; }
			set { _mail_host = value; }
		}

		public String mail_pass
		{
			get { return _mail_pass; }
			set { _mail_pass = value; }
		}

		/// <summary>
		/// Kept as text, so a non-numeric port still loads here without error.
		/// </summary>
		public String mail_port
		{
			get { return _mail_port; }
			set { _mail_port = value; }
		}

		public String mail_to
		{
			get { return _mail_to; }
			set { _mail_to = value; }
		}

		public String mail_user
		{
			get { return _mail_user; }
			set { _mail_user = value; }
		}

		public static Configuration Deserialize(String file)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
			using StreamReader reader = File.OpenText(file);
			XmlReaderSettings settings = new XmlReaderSettings();
			// A document that contains a DOCTYPE makes deserialization throw instead of being
			// processed.
			settings.DtdProcessing = DtdProcessing.Prohibit;
			settings.XmlResolver = null;
			using XmlReader xmlReader = XmlReader.Create(reader, settings);
			Configuration myconfig = (Configuration)serializer.Deserialize(xmlReader);
			reader.Close();
			return myconfig;
		}

		public static void Serialize(String file, Configuration c)
		{
			XmlSerializer serializer = new XmlSerializer(c.GetType());
			// CreateText replaces any existing file at this path rather than appending to it.
			StreamWriter writer = File.CreateText(file);
			serializer.Serialize(writer, c);
			writer.Flush();
			writer.Close();
		}
	}
}
