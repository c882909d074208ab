using System;
using Gtk;

namespace ad2usbgui
{
	/// <summary>
	/// Shows an exception in a modal message dialog.
	/// </summary>
	public static class ErrorDialog
	{
		public static void Exception(Exception e)
		{
			Exception("Error", e);
		}

		public static void Exception(string subject, Exception e)
		{
			MessageDialog md = new MessageDialog(null, DialogFlags.Modal, MessageType.Error, ButtonsType.Ok, false, "{0}", subject);
			md.SecondaryText = e.Message;
			md.Run();
			md.Destroy();
		}
	}
}
