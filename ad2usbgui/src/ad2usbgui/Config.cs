/*
 * Holds plain settings fields with no logic. Values are filled in by whoever reads the
 * configuration and are read back when saving. Only the two string paths start non-null; the other
 * strings begin as null until set.
 */
using System;
using System.IO.Ports;

namespace ad2usbgui
{
	/// <summary>
	/// The settings ReadConfig loads from appSettings and the Configure dialog edits.
	/// </summary>
	public class Config
	{
		public string[] NormalFields;
		public string[] BasicZones;
		public string[] AdditionalZones;
		public string[] KeyfobZones;
		public int m_fontsize;
		public int m_log_history_length;
		public string m_log_file_name = String.Empty;
		/// <summary>
		/// Held as a uint, so every bit of a 32-bit mask fits without a sign.
		/// </summary>
		public uint m_keypad_address_mask;
		public bool m_ignore_unknown_rf;
		public bool m_show_bang;
		public int m_DefaultWidth;
		public int m_DefaultHeight;
		public bool m_MaxamizeWindow;
		public string m_szBGColor;
		public string m_szCFGColor;
		public string m_szCBGColor;
		public string m_floorplan_image = String.Empty;
		public bool m_SerialPortEnabled;
		public string CommPort_Name;
		public int CommPort_Baud;
		public int CommPort_DataBits;
		/// <summary>
		/// Parity and StopBits use the System.IO.Ports enums directly, ready to pass to a serial
		/// port.
		/// </summary>
		public Parity CommPort_Parity;
		public StopBits CommPort_StopBits;
		public bool m_SocketClientEnabled;
		public bool m_SocketClient_secure;
		public string m_SocketClient_host;
		/// <summary>
		/// Both socket ports are ushort, which limits them to 0 through 65535.
		/// </summary>
		public ushort m_SocketClient_port;
		public bool m_SocketServerEnabled;
		public bool m_SocketServer_secure;
		public string m_SocketServer_host;
		public ushort m_SocketServer_port;
	}
}
