using Gdk;
using Gtk;

namespace ad2usbgui
{
	/// <summary>
	/// The steps of MainWindow's idle state machine; Start comes first, as nothing sets the state
	/// before the first idle pass.
	/// </summary>
	public enum SystemState
	{
		Start,
		Initialize,
		LoadModules,
		Splash1,
		Splash2,
		Ready,
		WaitComOpen,
		EscapeConifg,
		WaitVersion,
		WaitConfig,
		RunMode,
		UploadMode,
		UploadMode2,
		UploadMode3,
		WaitReady,
		Idle
	}

	public enum PanelState
	{
	}

	/// <summary>
	/// Column numbers of the Items list store built in Initialize.
	/// </summary>
	public static class TreeStoreColumns
	{
		public const int TYPE = 0;
		public const int NAME = 1;
		public const int DATESTRING = 2;
		public const int IMAGE_STRIP = 3;
		public const int SPACER = 4;
	}

	public delegate void InjectMessageDelegate(string buffer);
	public delegate void InsertTextViewDelegate(string strText, bool bClear, bool bConsole);
	public delegate void SendKeysDelegate(string strKeys);
	public delegate void UpdateConfigKeyDelegate(string strKey, string newValue);
	public delegate void ProcessRFXMessageDelegate(string Buffer, string Type);
	public delegate void ProcessRELMessageDelegate(string Buffer, string Type);
	public delegate void ProcessEXPMessageDelegate(string Buffer, string Type);
	public delegate void ProcessLRRMessageDelegate(string Buffer, string Type);
	public delegate void ProcessKPEMessageDelegate(string Buffer, string Type);
	public delegate void ReadConfigDelegate();
	public delegate Pixbuf GetImageFromCacheDeligate(string ImageFile, string DefaultImage);
	public delegate void MessageReceivedHandler(string message);
	public delegate void MessageAlphaParsedHandler(Message message);
	public delegate int IdleLoopHandler();
	public delegate void OnDestroyHandler();
	public delegate void ItemsListChangedHandler(TreeIter iter);
}
