namespace ad2usbgui
{
	/// <summary>
	/// One keypad message as ProcessBuffer decodes it: the status bits, the numeric field, the 32
	/// characters of text and the cursor position (-1 when the cursor is off).
	/// </summary>
	public class Message
	{
		public bool Ready;
		public bool Armed_Away;
		public bool Armed_Home;
		public bool Back_Light;
		public bool Programming_Mode;
		public int Beeps;
		public bool Bypass;
		public bool AC;
		public bool Chime_Mode;
		public bool AlarmEventOccured;
		public bool AlarmBell;
		public bool LowBattery;
		public bool EntryDelayOff;
		public bool FireAlarm;
		public bool CheckZone;
		public bool PerimeterOnly;
		public string Numeric;
		public string Text;
		public int Cursor = -1;
	}
}
