using System;
using System.IO;
using Glade;
using System.Xml;
using System.Xml.Serialization; 

namespace ad2usbgui.dynamic.modules 
{
	[Serializable]
	public class Configuration 
	{

		// The configuration settings for this module
		private string _start_url;

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor.
		/// </summary>
		public Configuration() 
 		{
		}
		
		public string start_url 
		{
			get 
			{
				return _start_url;
			}
			set 
			{
				_start_url = value;
			}
		}

		public static Configuration Deserialize(string file)
		{
		        System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(Configuration));
		        // File.OpenText throws if the settings file is missing, which stops init before
		        // the tab is added.
		        using StreamReader r = File.OpenText(file);
		        Configuration c = (Configuration)s.Deserialize(r);
		        r.Close();
		        return c;
		}	
	
		public static void Serialize(string file, Configuration c)
		{
		        System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(c.GetType());
	 	        // CreateText overwrites any existing file.
	 	        StreamWriter w = File.CreateText(file);
		        s.Serialize(w, c);
		        w.Flush();
		        w.Close();
		}
	
	
	}


	// Plugin to demostrate WebKit embedding
	public class webkit: ad2usbgui.dynamic.api.ad2usbModule 
	{
	        Configuration myConfig;
		System.DateTime m_LastTime;

		// Ref to the main widget container
		[Glade.Widget("MyWebkit")] Gtk.VBox layout = null;

		// Ref to the scroll window holding the webkit view
		[Glade.Widget("scrolledwindow1")] Gtk.ScrolledWindow scrollwindow = null;

		// straight forward accessors
		public string getName() {return "webkit";}
		public string getDescription() {return "Embedded web browser plugin";}
		public string getVersion() {return "V1.0";}

	        // Ref to quantum foam
        	cQuantumFoam QuantumFoam;

		public int init(object qf) {
			
			// Get our configuration file
			QuantumFoam = qf as cQuantumFoam;
			// The settings file is read from a modules subdirectory next to the running
			// executable.
			string location = Path.Combine(Path.GetDirectoryName(QuantumFoam.m_exe.Location), "modules" + Path.DirectorySeparatorChar);
		        myConfig = Configuration.Deserialize(location + "webkitplugin.config");

			QuantumFoam.m_MainWindow.InsertTextView(getName() + " " + getVersion() + " initialized (" + layout + ")", false, true, true);

		        // Add a tab
		        addnotebook();

			// Add the idle loop 
			QuantumFoam.IdleLoop += new IdleLoopHandler(myIdleLoop);

			return (1);
		}

		public int myIdleLoop()
		{
			System.DateTime my_Time;
			my_Time = System.DateTime.Now;
			
			if ((my_Time - m_LastTime).TotalSeconds > 10) 
			{

				// The timestamp is refreshed only once the gap passes the threshold.
				m_LastTime = my_Time;
			}
			return 1;
		}

		public void addnotebook()
		{
			string label = "Webkit";
			Gtk.HBox tabwidget = new Gtk.HBox();

			// Add the label to the panel
			Gtk.Label tmplabel;
			tmplabel = new Gtk.Label(label);
			// The label is rotated 45 degrees, and the size request gives the slanted text room on
			// the tab.
			tmplabel.Angle = 45;
			tmplabel.HeightRequest = 60;
			tmplabel.WidthRequest = 80;
			tabwidget.PackStart(tmplabel);
			tabwidget.ShowAll();

			// Load up our panel
			Glade.XML gtkui = new Glade.XML (null, "glade-webkit.glade", "MyWebkit", null);
			// Autoconnect fills the layout and scrollwindow fields from the loaded Glade tree, so
			// it must run before they are used below.
			gtkui.Autoconnect (this);

			// Create and Open the webkit page
			WebKit.WebView webview = new WebKit.WebView();
			// An empty start_url element in the settings file reaches Open unchecked.
			webview.Open(myConfig.start_url);
	                scrollwindow.Add(webview);

			// Add the main container to the notebook
			QuantumFoam.m_notebook.AppendPage(layout, tabwidget);

			// dispose of the remaining glade
			gtkui.Dispose();
			// The new page and the web view stay hidden until ShowAll runs.
			QuantumFoam.m_notebook.ShowAll();

		}
	}
}
