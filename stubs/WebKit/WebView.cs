// Stand-in for WebKit's GTK 2 binding (a renderer, not rebuilt here): a text widget that fits a
// ScrolledWindow and shows the address it was asked to open.
namespace WebKit
{
	public class WebView : Gtk.TextView
	{
		public WebView()
		{
			Editable = false;
		}

		public void Open(string uri)
		{
			Buffer.Text = "WebKit stand-in: " + uri;
		}
	}
}
