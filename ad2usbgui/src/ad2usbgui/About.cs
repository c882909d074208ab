using System;
using System.Reflection;
using Gtk;

namespace ad2usbgui
{
	/// <summary>
	/// The About dialog: the program's name and version and the version line the device gave at
	/// start, closed by its button.
	/// </summary>
	public class About : Gtk.Dialog
	{
		public About(cQuantumFoam qf)
		{
			Title = "About";
			Icon = Gdk.Pixbuf.LoadFromResource("BrileRel.ico");
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			Label label = new Label("AD2USB Virtual Keypad\nVersion " + version + "\n\nAD2USB: " +
				(qf.m_ad2usbVersionString ?? "not found"));
			label.Justify = Justification.Center;
			VBox.PackStart(label, true, true, 10);
			AddButton(Stock.Close, ResponseType.Close);
			Response += delegate { Destroy(); };
			ShowAll();
		}
	}
}
