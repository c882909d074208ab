// Stand-in for the Mac integration libraries (IgeMacIntegration and OSXIntegration.Framework).
// It holds only the members MainWindow calls; MainWindow calls them only on a Mac, so off a Mac
// none of this runs.
using System;

namespace IgeMacIntegration
{
	public class IgeMacMenuGroup
	{
		public void AddMenuItem(Gtk.MenuItem item, string label)
		{
		}
	}

	public static class IgeMacMenu
	{
		public static bool GlobalKeyHandlerEnabled { get; set; }
		public static Gtk.MenuItem QuitMenuItem { get; set; }

		public static IgeMacMenuGroup AddAppMenuGroup()
		{
			return new IgeMacMenuGroup();
		}
	}
}

namespace OSXIntegration.Framework
{
	public class ApplicationEventArgs : EventArgs
	{
		public bool Handled { get; set; }
	}

	public class ApplicationQuitEventArgs : ApplicationEventArgs
	{
	}

	public static class ApplicationEvents
	{
		public static event EventHandler<ApplicationQuitEventArgs> Quit;
		public static event EventHandler<ApplicationEventArgs> Reopen;
	}
}
