/*
 * Initialises GTK, creates the main window and blocks in the GTK main loop until the application
 * quits.
 */
using System;
using Gtk;

namespace ad2usbgui
{
	class MainClass
	{
		public static void Main(string[] args)
		{
			Application.Init();
			new MainWindow();
			Application.Run();
		}
	}
}
