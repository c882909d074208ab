/*
 * Runs the main window of a virtual alarm keypad. It builds the GTK widgets and then does all
 * device work from one GLib idle callback. That callback's state machine initializes, loads
 * plug-in modules, plays a boot splash, and then polls a serial port or socket client one byte at
 * a time. Bytes gather in the shared buffer on qf until a line ends. ProcessBuffer then routes
 * bang-prefixed lines to the RFX, EXP and REL handlers, which update the item tree and floor-plan
 * sensors, and parses other lines as keypad status for the LCD and LEDs. A threading timer only
 * flags floor-plan redraws, and the idle loop acts on the flag.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO.Ports;
using Gtk;
using Gdk;
using System.Security.Cryptography.X509Certificates;
using OSXIntegration.Framework;
using IgeMacIntegration;
using System.Xml;
using System.Xml.XPath;
using ad2usbgui.api;
using ad2usbgui.dynamic.api;

namespace ad2usbgui
{	
	public class MainWindow : Gtk.Window
	{
		/// <summary>
		/// Number of icon-width slots in the status image strip. RenderImageStrip makes a pixmap
		/// this many icons wide, so icon Positions 0 to 8 fit inside it.
		/// </summary>
		private int STRIP_WIDTH = 9; 

		/// <summary>
		/// Shared hub that carries configuration, system state, the receive buffer, the sensor
		/// list, the image cache and the callback delegates. It is handed to modules, the Configure
		/// dialog and the About dialog.
		/// </summary>
		public cQuantumFoam qf=new cQuantumFoam();
		
		/// <summary>
		/// Splash counter that BootSplash advances by 3 on each call. It doubles as the
		/// progress-bar percentage until it passes 100, and the splash ends once it reaches 110.
		/// </summary>
		private int scroll_timer;
		/// <summary>
		/// Start index into the scrolling splash text for the next frame. It wraps back to 0 when
		/// it reaches the text length.
		/// </summary>
		private int m_offsetsave;

		/// <summary>
		/// Holding the timer in a field keeps it referenced. A System.Threading.Timer with no live
		/// reference can be garbage-collected and stop firing.
		/// </summary>
		private System.Threading.Timer floorplantimer;

		/// <summary>
		/// Visible size of the floor-plan drawing area. It is captured on each expose event and
		/// reused by updatefloorplangraphic to scale coordinates, and it stays zero-sized until the
		/// first expose.
		/// </summary>
		private Gdk.Rectangle m_layout_rectangle;

		/// <summary>
		/// Tag applied to every log insert. It wraps at character boundaries and makes the inserted
		/// text non-editable.
		/// </summary>
		private TextTag tagWrap;

		// message queueing 
		bool m_queue_messages;
		/// <summary>
		/// Newline-terminated log lines held back by InsertTextView while m_queue_messages is set,
		/// that is, while a device line is being echoed character by character. They are flushed
		/// after the next unqueued insert.
		/// </summary>
		ArrayList m_szqueue_messages=new ArrayList();
		
		string m_SaveFile="ad2usb.save";
		FileStream m_SaveStream;

		/// <summary>
		/// Text waiting to be written to the log view. addstringtotextlog flushes it when it holds
		/// a newline or carriage return, grows past 20 characters, starts with a period, or when an
		/// empty string is passed in.
		/// </summary>
		private string logstringcache;
		
		string[] m_DownloadFields;
		int m_FieldIndex;
		
		/// <summary>
		/// Firmware file opened by the upload action. UploadFile reads it line by line while the
		/// state is UploadMode3 and closes it at end of file.
		/// </summary>
		StreamReader m_UploadStream;
		/// <summary>
		/// Optional log file named by the log_file_name setting. ReadConfig opens it with
		/// AutoFlush, and the Exit action closes it. It is null until ReadConfig runs.
		/// </summary>
		StreamWriter m_LogStream;
		
		/// <summary>
		/// Characters of record lines sent so far. UploadFile divides this by the file length to
		/// get the upload percentage.
		/// </summary>
		long m_UploadCount;

		/// <summary>
		/// While true, MyIdleHandler returns at once, so the whole state machine pauses but the
		/// idle callback stays registered.
		/// </summary>
		public bool b_halt ;

		/// <summary>
		/// Every widget and action field below is created in Build. The UIManager also owns the
		/// menu bar that Build creates from its UI string.
		/// </summary>
		private Gtk.UIManager UIManager;
		private Gtk.Action SystemAction;
		private Gtk.Action harddiskAction;
		private Gtk.Action HelpAction;
		private Gtk.Action infoAction;
		private Gtk.Action ExitAction;
		private Gtk.Action preferencesAction;
		private Gtk.Action asdfAction;
		private Gtk.VPaned vpaned;
		private Gtk.HBox hbox4;
		private Gtk.Table tablekeypad;
		private Gtk.Button button1;
		private Gtk.Button button2;
		private Gtk.Button button3;
		private Gtk.Button button4;
		private Gtk.Button button5;
		private Gtk.Button button6;
		private Gtk.Button button7;
		private Gtk.Button button8;
		private Gtk.Button button9;
		private Gtk.Button buttonStar;
		private Gtk.Button buttonZero;
		private Gtk.Button buttonPound;
		private Gtk.VBox vbox2;
		private Gtk.HBox hbox5;
		private Gtk.MenuBar menubar;
		private Gtk.Label lblStatus;
		private Gtk.Image imgLed1;
		private Gtk.Image imgLed2;
		private Gtk.HBox lcd_hbox;
		private Gtk.DrawingArea lcd_left_da;
		private MyLCDDisplay.MyLCD mylcd;
		private Gtk.DrawingArea lcd_right_da;
		private Gtk.Notebook notebook1;
		private Gtk.HPaned hpaned1;
		private Gtk.VButtonBox vbuttonbox1;
		private Gtk.Button buttonReset;
		private Gtk.Button buttonCustom;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		private Gtk.TextView txtLog;
		private Gtk.VBox vboxlogtab;
		private Gtk.Image imgLogIcon;
		private Gtk.Label labellogtab;
		private Gtk.HBox hbox3;
		private Gtk.HBox hpaned3;
		private Gtk.Fixed fixed2;
		private Gtk.VButtonBox vbuttonbox2;
		private Gtk.DrawingArea floorplandrawingarea;
		private Gtk.VBox vboxlayouttab;
		private Gtk.Image imgLayoutIcon;
		private Gtk.Label labellayouttab;
		private Gtk.ScrolledWindow GtkScrolledWindow1;
		private Gtk.TreeView RFTreeView;
		private Gtk.VBox vboxitemstab;
		private Gtk.Image imgItemsIcon;
		private Gtk.Label label4;

		public MainWindow() : base(Gtk.WindowType.Toplevel)
		{
			// Initialize logs text before ReadConfig has run, and addstringtotextlog trims the
			// view against this length, so the length needs a value from the start.
			qf.m_Config.m_log_history_length=500;
			// Hooked before Build so that exceptions thrown while the widgets are built are still
			// written to the exception file and shown in a dialog.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			Build();

			// On macOS the System menu items are moved into the application menu and the window's
			// own menu bar is hidden. The widget paths must match the UI string that Build loads.
			if(PlatformSupport.Platform==PlatformType.Mac)
			{
				// move the menu items into the mac application menu
				IgeMacMenu.GlobalKeyHandlerEnabled=true;
				IgeMacMenu.QuitMenuItem=UIManager.GetWidget("/menubar/SystemAction/ExitAction") as Gtk.MenuItem;
				Gtk.MenuItem aboutitem=UIManager.GetWidget("/menubar/SystemAction/infoAction") as Gtk.MenuItem;
				Gtk.MenuItem preferencesitem=UIManager.GetWidget("/menubar/SystemAction/preferencesAction") as Gtk.MenuItem;
				Gtk.MenuItem uploaditem=UIManager.GetWidget("/menubar/SystemAction/harddiskAction") as Gtk.MenuItem;
				IgeMacMenuGroup appgroup=IgeMacMenu.AddAppMenuGroup();
				appgroup.AddMenuItem(aboutitem,"About AD2USB MonoGUI");
				appgroup.AddMenuItem(preferencesitem,"Preferences");
				appgroup.AddMenuItem(uploaditem,"Upload Firmware");
				menubar.Hide();

				// Quitting from the application menu ends the GTK main loop. Handled marks the
				// event as dealt with.
				ApplicationEvents.Quit += delegate(object sender, ApplicationQuitEventArgs args)
				{
					Gtk.Application.Quit();
					args.Handled=true;
				};

				// Reopening the application restores the window from its minimized state and shows
				// it again.
				ApplicationEvents.Reopen += delegate(object sender, ApplicationEventArgs args)
				{
					Deiconify();
					Visible=true;
					args.Handled=true;
				};
			}

			// Initialize is not called in the constructor. It runs later from this idle callback's
			// state machine, once the main loop is running, and every later device step also runs
			// on this GTK thread.
			GLib.Idle.Add(new GLib.IdleHandler(MyIdleHandler));
		}

		/// <summary>
		/// Used by the catch blocks in this window. It writes the full exception chain to the
		/// exception log file and then shows the exception in an error dialog.
		/// </summary>
		void HandleException(string subject,Exception except)
		{
			MainWindow.log_exception(subject,except);
			ErrorDialog.Exception(except);
		}
		
		/// <summary>
		/// Registered in Initialize for exceptions that escape GLib callbacks. It tells GLib to
		/// exit the application, then logs and shows the error.
		/// </summary>
		static void HandleGlibException (GLib.UnhandledExceptionArgs args)
		{
			args.ExitApplication=true;
			System.Exception e=(Exception)args.ExceptionObject;
			MainWindow.log_exception("GLib.UnhandledExceptionHandler",e);
			ErrorDialog.Exception(e);
		}

		/// <summary>
		/// Logs and shows an exception delivered through ThreadExceptionEventArgs, under a fixed
		/// subject.
		/// </summary>
		public static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			MainWindow.log_exception("Application_ThreadException",e.Exception);
			ErrorDialog.Exception("Application_ThreadException",e.Exception);
		}

		/// <summary>
		/// Last-chance handler for the AppDomain. It echoes the message to the console before
		/// logging it and showing the dialog.
		/// </summary>
		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception ex=(Exception)e.ExceptionObject;
			string logmsg="Application Exception " + ex.Message + " ]";
			Console.WriteLine(logmsg);			
			MainWindow.log_exception("CurrentDomain_UnhandledException",ex);
			ErrorDialog.Exception(ex);			
        }
		
		/// <summary>
		/// Flattens the exception and each inner exception into one string: the quoted message,
		/// then the stack trace, then a Caused by separator whenever another inner exception
		/// follows. The result is appended to exception_error_log.txt in the working directory,
		/// after a timestamp line and a subject line.
		/// </summary>
		static void log_exception(string subject,Exception except)
		{
			string strLog=String.Empty;
			
			do
			{
				strLog = strLog + "\"" + except.Message + "\"\n";
				
				strLog = strLog + except.StackTrace;
				
				if(except.InnerException!=null)
				{
					strLog = strLog + "\n\n--Caused by--\n\n" ;
				}
				except=except.InnerException;
			}
			while(except!=null);

            // creates a file to write to
            StreamWriter sw;
            string FileName = "exception_error_log.txt";
            // The file is created on first use and appended to afterwards.
            if (!File.Exists(FileName))
            {
                sw = new StreamWriter(FileName);
            }
            else
            {
                sw = File.AppendText(FileName);
            }

			sw.WriteLine(DateTime.Now);
			sw.WriteLine("Subject: " + subject);
			// Splitting on both line-ending styles lets WriteLine rewrite every stack-trace line
			// with the platform newline.
			string[] arr = strLog.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
			foreach (string line in arr)
			{
				sw.WriteLine(line);
			}
			sw.Close();
        } 
            
		/// <summary>
		/// Appends one line to the same exception log file, with no timestamp or subject.
		/// </summary>
		static void log_something(string data)
		{
			StreamWriter sw;
			string FileName="exception_error_log.txt";
			if(!File.Exists(FileName))
			{
				sw = new StreamWriter(FileName);  
			}
			else
			{
    			sw = File.AppendText(FileName);
			}
			sw.WriteLine(data);
			sw.Close();			
		}
		
		
		/// <summary>
		/// Runs when the window is closed. It runs qf's destroy processing, closes the serial port
		/// if one exists, and quits the main loop. Setting RetVal to true stops GTK from destroying
		/// the window itself.
		/// </summary>
		protected void OnDeleteEvent (object sender, Gtk.DeleteEventArgs a)
		{

			qf.ProcessOnDestroy();
			if(qf.m_SerialPort!=null)
			{
				qf.m_SerialPort.Close();
			}
			Console.WriteLine("Calling quit");
			Gtk.Application.Quit ();
			a.RetVal = true;
		}

		/// <summary>
		/// Loads each DLL in the modules folder next to the entry assembly, adds it to qf.modules
		/// and calls its init with qf. A file that fails to load is reported and skipped. A module
		/// whose init throws stays in the list. A missing folder lands in the outer catch. qf.m_exe
		/// must already be set, and the state machine guarantees this by running Initialize first.
		/// </summary>
		void LoadModules()
		{
			try
			{			
				string modulepath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(qf.m_exe.Location), "modules" + System.IO.Path.DirectorySeparatorChar);
				
				DirectoryInfo d = new DirectoryInfo(modulepath);
				FileInfo[] Files = d.GetFiles("*.dll");
 				
				ad2usbModule m=null;
				foreach(FileInfo fi in Files) 
				{
					try
					{					
						m=ModuleManager.getInstance(fi.FullName);
						qf.modules.Add(m);
                        Console.WriteLine("Loaded Module File: {0} Name: {1} Version: {2}",fi.Name,m.getName(),m.getVersion());
					}
					catch(Exception ee)
					{
						InsertTextView("Error loading module '"+fi.Name+"'. Is this a real module?",false,true,true);
						logexecption(ee);
						continue;
					}
					
					try
					{					
						m.init(qf);
					}
					catch(Exception ex)
					{
						InsertTextView("Error running Init in module '"+fi.Name+" ",false,true,true);
						logexecption(ex);
					}
				}				
			}
			catch(Exception e)
			{
				HandleException("LoadModules",e);
				InsertTextView("Error loading modules. Is the module directory missing?",false,true,true);
			}
		}
		
		/// <summary>
		/// Writes each exception in the inner-exception chain into the log view as its message, its
		/// stack trace and a Caused by separator.
		/// </summary>
		void logexecption(Exception e)
		{
			InsertTextView(e.Message,false,true,true);			
										
			do
			{
				InsertTextView(e.Message,false,true,true);						
				InsertTextView(e.StackTrace,false,true,true);

				if(e.InnerException!=null)
				{
					InsertTextView("\n\n--Caused by--\n\n" ,false,true,true);	
				}
				e=e.InnerException;
			}
			while(e!=null);			
		}
		
		/// <summary>
		/// Runs once from the idle state machine. It points qf's delegates at this window, reads
		/// settings, sets the log font, starts either the socket server or the socket client,
		/// builds the item list columns, and loads the configured sensors into both
		/// qf.m_floorplansensors and the tree store. Any exception skips the remaining steps and is
		/// reported through HandleException.
		/// </summary>
		void Initialize()
		{
			try
			{	
				
				GLib.ExceptionManager.UnhandledException += new GLib.UnhandledExceptionHandler(HandleGlibException);
				qf.m_notebook=notebook1;
				qf.m_MainWindow=this;
				qf.m_RFTreeView=RFTreeView;
				
				// ProcessBuffer calls the typed message handlers through these qf delegates rather
				// than directly. Replacing a delegate on qf therefore changes how that message
				// type is handled.
				qf.InjectMessage=new InjectMessageDelegate(InjectBuffer);
				qf.InsertTextView=new InsertTextViewDelegate(InsertTextViewPrivate);
				qf.SendKeys=new SendKeysDelegate(SendKeys);
				qf.UpdateConfigKey=new UpdateConfigKeyDelegate(UpdateConfigKey);
				qf.ProcessRFXMessage=new ProcessRFXMessageDelegate(ProcessRFXMessage);
				qf.ProcessRELMessage=new ProcessRELMessageDelegate(ProcessRELMessage);
				qf.ProcessEXPMessage=new ProcessEXPMessageDelegate(ProcessEXPMessage);
				qf.ProcessLRRMessage=new ProcessLRRMessageDelegate(ProcessLRRMessage);
				qf.ProcessKPEMessage=new ProcessKPEMessageDelegate(ProcessKPEMessage);
				// Reads the AD2USBConfig section of the executable's configuration. Its Sensors
				// and Templates collections feed the item list and the icon strips below.
				qf.m_configmanager=System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).GetSection("AD2USBConfig") as AD2USBConfig;
				qf.ReadConfig=new ReadConfigDelegate(ReadConfig);
				qf.GetImageFromCache=new GetImageFromCacheDeligate(GetImageFromCache);
				
				
				qf.LCDdisplay=mylcd;
				
				tagWrap = new TextTag("wrap");
				tagWrap.WrapMode=Gtk.WrapMode.Char;
				tagWrap.Editable=false;
				
				txtLog.Buffer.TagTable.Add(tagWrap);
				
				// This first log line is written before ReadConfig runs, so m_LogStream is still
				// null and the line reaches only the view and the console.
				InsertTextView("Starting ad2usbgui build #" + Assembly.GetExecutingAssembly().GetName().Version,false,true,true);

				// Image paths resolve next to the entry assembly. GetPixbufFromFileAssured
				// searches myresources first, for local overrides, and then resources.
				qf.m_exe 					= 	Assembly.GetEntryAssembly();
				qf.m_resourcePath 			= 	System.IO.Path.Combine(System.IO.Path.GetDirectoryName(qf.m_exe.Location), "resources" + System.IO.Path.DirectorySeparatorChar);	
				qf.m_extra_resourcePath 	= 	System.IO.Path.Combine(System.IO.Path.GetDirectoryName(qf.m_exe.Location), "myresources" + System.IO.Path.DirectorySeparatorChar);
				
				ReadConfig();
				
				Pango.FontDescription fontdes = new Pango.FontDescription ();
				fontdes.Family="Monospace";
				// Pango font sizes are in scaled units, so the configured point size is multiplied
				// by PangoScale. For example, 10 points becomes 10240 with the usual scale of
				// 1024.
				fontdes.Size = (int)(Pango.Scale.PangoScale * qf.m_Config.m_fontsize);
				txtLog.ModifyFont(fontdes);
			
				// Fills the message text with 32 spaces, so UpdateDisplay and the splash can index
				// every character of both 16-character rows before any status line arrives.
				qf.m_Message.Text="                                ";

				UpdateDisplay();
				
				string servercertpath=System.IO.Path.Combine(System.IO.Path.GetDirectoryName(qf.m_exe.Location), "serverCert.p12");
				string clientcertpath=System.IO.Path.Combine(System.IO.Path.GetDirectoryName(qf.m_exe.Location), "clientCert.p12");
				System.Security.Cryptography.X509Certificates.X509Certificate2 servercert=null;				
				System.Security.Cryptography.X509Certificates.X509Certificate2 clientcert=null;				
				// Server and client are exclusive: when the socket server is enabled, the client
				// setting is ignored. A certificate that fails to load leaves it null, and the
				// server or client is still created with it.
				if(qf.m_Config.m_SocketServerEnabled)
				{				
					try
					{
						Console.WriteLine("Loading Server Cert From: {0}",servercertpath);
						// The .p12 file is opened with an empty password. If it fails to load,
						// servercert stays null.
						servercert = new System.Security.Cryptography.X509Certificates.X509Certificate2(servercertpath, string.Empty);
					}
					catch(Exception e)
					{						
						string msg="Error loading server cert : " + servercertpath;
						HandleException(msg,e);
					}
					
					try
					{
						// ReadThread echoes every received byte to the server's clients, and
						// MyIdleHandler calls Run on the server on each communication pass.
						qf.m_socketserver=new TcpServer(this,qf.m_Config.m_SocketServer_host, qf.m_Config.m_SocketServer_port,servercert,qf.m_Config.m_SocketServer_secure);						
						qf.m_socketserver.StartListening();
					}
					catch(Exception e)
					{
						string msg="Exception Error starting socket server";
						HandleException(msg,e);				
					}
				}
				else if (qf.m_Config.m_SocketClientEnabled)
				{
					try
					{ 
						clientcert = new System.Security.Cryptography.X509Certificates.X509Certificate2(clientcertpath, string.Empty);
					}
					catch(Exception e)
					{
						string msg="Error loading client cert : " + clientcertpath;
						HandleException(msg,e);						
					}
						
					try
					{
						// The client is a second byte source. ReadThread reads from it only when
						// no serial port is open, and SendKeys writes to it only in that same
						// case.
						qf.m_socketclient=new SocketClient(this,qf.m_Config.m_SocketClient_host, qf.m_Config.m_SocketClient_port,clientcert,qf.m_Config.m_SocketClient_secure);
						qf.m_socketclient.connect();
					}
					catch(Exception e)
					{
						string msg="Exception Error starting socket client.";
						HandleException(msg,e);

					}
				}
				
				// These requests use the configured size, which ReadConfig defaults to 640 by 480.
				this.WidthRequest=qf.m_Config.m_DefaultWidth;
				this.HeightRequest=qf.m_Config.m_DefaultHeight;
				if(qf.m_Config.m_MaxamizeWindow)
				{
					this.Maximize();
				}			
				
				// build the items list
				TreeStore store = new Gtk.TreeStore(typeof (string),typeof (string),typeof (string),typeof(Gdk.Pixbuf),typeof (string),typeof (string),typeof (string),typeof (string),typeof (UInt32),typeof (int));
				// Each row, in AppendValues order, holds type, name, date text, two null slots,
				// current status hex, previous status hex, tick count text, serial number, and the
				// index into qf.m_floorplansensors (-1 if none). The RFX, EXP and REL handlers and
				// RenderImageStrip use columns 5 to 9 by number.
				qf.m_RFTreeView.Model = store;
								
				TreeViewColumn typecolumn;				
				typecolumn=new TreeViewColumn("TYPE",new CellRendererText(), "text", TreeStoreColumns.TYPE);
				typecolumn.Clickable=true;
				typecolumn.SortIndicator=true;
			   typecolumn.SortColumnId=TreeStoreColumns.TYPE;
				qf.m_RFTreeView.AppendColumn(typecolumn);
				
				TreeViewColumn namecolumn;				
				namecolumn=new TreeViewColumn("ID",new CellRendererText(), "text", TreeStoreColumns.NAME);
				namecolumn.Clickable=true;
				namecolumn.SortIndicator=true;
			   namecolumn.SortColumnId=TreeStoreColumns.NAME;
				qf.m_RFTreeView.AppendColumn(namecolumn);
	
				TreeViewColumn datecolumn;				
				datecolumn=new TreeViewColumn("Date",new CellRendererText(), "text", TreeStoreColumns.DATESTRING);
				datecolumn.Clickable=true;
				datecolumn.SortIndicator=true;
				// Clicking the Date header sorts on column 7, the tick count text, rather than on
				// the displayed date string.
				datecolumn.SortColumnId=7;
				qf.m_RFTreeView.AppendColumn(datecolumn);
	
				store.SetSortColumnId(TreeStoreColumns.DATESTRING,SortType.Descending);

				CellRendererPixbuf CellPB = new CellRendererPixbuf();
				TreeViewColumn picturecolumn = new TreeViewColumn("STATUS ICONS", CellPB, "pixbuf", TreeStoreColumns.IMAGE_STRIP);
				// Each row's strip is built on demand by RenderImageStrip, so the model never
				// stores the composed pixbuf.
				picturecolumn.SetCellDataFunc (CellPB, new Gtk.TreeCellDataFunc ( this.RenderImageStrip) );
				picturecolumn.Alignment=0.5f;				
				qf.m_RFTreeView.AppendColumn(picturecolumn);
				qf.m_RFTreeView.AppendColumn(String.Empty,new CellRendererText (), "text", TreeStoreColumns.SPACER);

				// The LCD takes the background, character background and character foreground
				// colour strings from the configuration.
				mylcd.Colors(qf.m_Config.m_szBGColor,qf.m_Config.m_szCBGColor,qf.m_Config.m_szCFGColor);
				
				Color bg=new Color();
				// The first two characters of the configured background colour are dropped and a #
				// is prepended before Gdk parses it. The side padding areas then match the LCD
				// background.
				Gdk.Color.Parse("#"+qf.m_Config.m_szBGColor.Substring(2),ref bg);
				lcd_left_da.ModifyBg(StateType.Normal,bg);
				lcd_right_da.ModifyBg(StateType.Normal,bg);
				
				// The floor-plan image is loaded only when one is named. Otherwise
				// m_floorplanpixbuf stays null, and both the idle redraw and the expose handler
				// skip the floor plan.
				if(qf.m_Config.m_floorplan_image.Length > 0)
				{
					qf.m_floorplanpixbuf=qf.GetImageFromCache(qf.m_Config.m_floorplan_image,"unknown-icon.png");
				}
                
				// Fill sensor list and items list
				foreach(SensorElement se in qf.m_configmanager.Sensors)
				{									
					// Each configured sensor gets a Sensor record and a tree row. Coords is a
					// comma list of integers: two values for radar, two or three for binary, four
					// for outline. A non-integer entry throws and ends Initialize through the
					// outer catch. getSensor runs after the Add, so with duplicate ids every row
					// points at the first match.
					Sensor fsensor=new Sensor();
					fsensor.Layout=se.Layout.ToLower();

					List<int> coordlist = new List<int>();
					// For example, Coords '120,80' becomes the array {120, 80}.
					string[] arr = se.Coords.Split(new[]{','});
					foreach(string v2 in arr)
					{
						coordlist.Add(Convert.ToInt32(v2));
					}
					
					fsensor.Coords=coordlist.ToArray();
					fsensor.RADIUS=0;
					fsensor.AlertDuration=0;
					fsensor.Template=se.Template;
					// Id must parse as an unsigned 32-bit number. It is matched against the serial
					// numbers decoded from RFX, EXP and REL lines.
					fsensor.SerialNumber=Convert.ToUInt32(se.Id);
					fsensor.Name=se.Name;
					fsensor.Type=se.Type;					
					DateTime dt=DateTime.Now;					
					
					fsensor.Active=true;
					qf.m_floorplansensors.Add(fsensor);					
					int sensorindex=getSensor(fsensor.SerialNumber);
					// New rows start with both current and previous status at '00'.
					store.AppendValues(fsensor.Type.ToString(),fsensor.Name.ToString(),dt.ToString(),null,null,"00","00",Convert.ToString(dt.Ticks),fsensor.SerialNumber,sensorindex);
				}

				// flag a floorplan redraw every 100 milliseconds
				TimerCallback timercallback = new TimerCallback(floorplantimertick);			
				var autoEvent = new AutoResetEvent(false);			
				// The callback runs on a pool thread and only sets qf.m_redraw. All drawing
				// happens later on the GTK thread, in MyIdleHandler and the expose handler.
				floorplantimer = new System.Threading.Timer(timercallback, autoEvent, 100, 100);
				
				Version version=Assembly.GetExecutingAssembly().GetName().Version;
				// Replaces the title set in Build with major, minor and build numbers from the
				// running assembly.
				this.Title = String.Concat("AD2USB Virtual Keypad  V",version.Major,".",version.Minor,".",version.Build);
			}
			catch(Exception e)
			{
				HandleException("Initialize",e);
			}
		}
		
		void SetButtonImage(Gtk.Button b,string ImageFile)
		{
			Gtk.Image img = new Gtk.Image(GetImageFromCache(ImageFile,ImageFile));
			b.Image=img;
			img.Dispose();
		}
		
		/// <summary>
		/// Linear search of qf.m_floorplansensors by serial number. It returns the index of the
		/// first match, or -1 when no sensor matches.
		/// </summary>
		int getSensor(UInt32 sn)
		{
			for(int j=0;j < qf.m_floorplansensors.Count;j++)
			{				
				Sensor s=qf.m_floorplansensors[j];
				if(s.SerialNumber==sn)
				{
					return j;
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Resolves an image name through a chain of fallbacks. It tries a file in myresources,
		/// then a file in resources, then an embedded resource with exactly that name, then the alt
		/// name as a resources file or embedded resource, and finally the embedded
		/// unknown-icon.png. For example, a missing 'door.png' with alt 'unknown-icon.png' absent
		/// from the resources folder ends at the embedded icon.
		/// </summary>
		Pixbuf GetPixbufFromFileAssured(string ImageFile,string alt)
		{
			Pixbuf pb=null;
			
			string FilePath;
			bool found=false;
			string[] resnames=qf.m_exe.GetManifestResourceNames();
			
			// first try to load from the "myresources/" directory
			FilePath=System.IO.Path.Combine(qf.m_extra_resourcePath,ImageFile);
			// Loading goes through a temporary Gtk.Image. Only its Pixbuf is kept, and the wrapper
			// widget is disposed.
			if(File.Exists(FilePath))
			{
				Gtk.Image img=new Gtk.Image(FilePath);
				pb=img.Pixbuf;
				img.Dispose();
			}	
			else
			{
				// then try to load from the "resources/" directory
				FilePath=System.IO.Path.Combine(qf.m_resourcePath,ImageFile);
				if(File.Exists(FilePath))
				{
					Gtk.Image img=new Gtk.Image(FilePath);
					pb=img.Pixbuf;
					img.Dispose();
				}
				else
				{
					found=false;
					foreach(string s in resnames)
					{
						if(s==ImageFile)
						{
							pb=Gdk.Pixbuf.LoadFromResource(ImageFile) ;
							found=true;
						}
					}
					
					if(!found)
					{
						// use the alt file from the resources folder
						FilePath=System.IO.Path.Combine(qf.m_resourcePath,alt);
						if(File.Exists(FilePath))
						{
							Gtk.Image img=new Gtk.Image(FilePath);
							pb=img.Pixbuf;
							img.Dispose();
						}
						else
						{
							found=false;
							foreach(string s2 in resnames)
							{
								if(s2==alt)
								{
									pb=Gdk.Pixbuf.LoadFromResource(alt);
									found=true;
								}
							}
							
							if(!found)
							{
								// use the unknown icon embedded in the package
								pb=Gdk.Pixbuf.LoadFromResource("unknown-icon.png") ;
							}
						}
					}
				}								
			}
			return pb;
		}
		
		/// <summary>
		/// Returns one pixbuf per image name, loading it once and then serving it from
		/// qf.m_pixbufDict. The key is ImageFile alone, so the DefaultImage given on the first call
		/// decides the result for every later call with that name.
		/// </summary>
		Gdk.Pixbuf GetImageFromCache(string ImageFile,string DefaultImage)
		{
			Gdk.Pixbuf p=null;
			if(!qf.m_pixbufDict.ContainsKey(ImageFile))
			{			
				Pixbuf pbf=GetPixbufFromFileAssured(ImageFile,DefaultImage);
				// The loaded image is copied onto a new RGBA pixbuf of the same size, cleared to
				// fully transparent, so every cached image has an alpha channel.
				p=new Pixbuf(Colorspace.Rgb,true,8,pbf.Width,pbf.Height);
				p.Fill(0x00000000);  // full transparency

				pbf.CopyArea(0, 0, pbf.Width, pbf.Height, p, 0, 0);  // copy whole thing
				qf.m_pixbufDict.Add(ImageFile,p);
			}
			else
			{
				p=qf.m_pixbufDict[ImageFile];
			}
			return p;
		}
		
		/// <summary>
		/// Cell data function for the status icons column. It draws the template's main icon into
		/// slot 0 of a white pixmap STRIP_WIDTH icons wide. Then, for each icon element of the
		/// sensor's template, it draws the On image where the element's mask matches the row
		/// status, or else the Off image if one is set, at the element's Position slot.
		/// </summary>
		void RenderImageStrip (Gtk.TreeViewColumn column, Gtk.CellRenderer cell, TreeModel model, TreeIter iter)
		{
			
			int ImageIndex=0;
			
			// Column 9 holds the sensor index. Rows for devices not in the sensor list hold -1, so
			// they get the unknown icon and no status icons.
			int sensorindex=Convert.ToInt16(model.GetValue(iter,9));
			string templateid=String.Empty;
			TemplateElement te=null;
			String imagelocation=String.Empty;
			if(sensorindex >= 0)
			{
				Sensor s=qf.m_floorplansensors[sensorindex];
				templateid=s.Template;
				te=qf.m_configmanager.Templates[templateid];
				if(te!=null)
				{
					imagelocation=te.Image;
				}
			}			
			Gdk.Pixbuf pb=null;
			
			
			// main icon
			pb=GetImageFromCache(imagelocation,"unknown-icon.png");
			// The strip's width and height come from the main icon. Each later image is offset by
			// its Position times its own width.
			Gdk.Pixmap p = new Gdk.Pixmap (Gdk.Screen.Default.RootWindow, pb.Width * STRIP_WIDTH, pb.Height);
			Gdk.GC graph = new Gdk.GC(p);
			graph.RgbFgColor=new Gdk.Color(255,255,255);
			p.DrawRectangle(graph,true,0,0,pb.Width * STRIP_WIDTH,pb.Height);
			p.DrawPixbuf(graph, pb, 0, 0, ImageIndex * pb.Width, 0, pb.Width, pb.Height, Gdk.RgbDither.None, 0, 0);
			ImageIndex++;

			// Get part or all of the open status we are interested in
			Int16 cst=Int16.Parse(model.GetValue(iter,5).ToString(),System.Globalization.NumberStyles.HexNumber);			
			
			// The status used for the icons is column 5, parsed from hex; for example, '0C'
			// becomes 12.
			if(te!=null)
			{
				foreach(IconElement ie in te.Icons)
				{
					// An icon matches when its Mask, ORed with the positions listed in Bits,
					// shares any bit with the status. For example, Bits '3,4' adds 0x0C, so a
					// status of 0x04 lights that icon.
					Int16 mask=ie.Mask;
					if(ie.Bits.Length > 0)
					{
						mask|=makemask(ie.Bits);	
					}

					if((mask & cst) > 0)
					{							
						pb=GetImageFromCache(ie.On,"unknown-icon.png");
						p.DrawPixbuf(graph, pb, 0, 0, ie.Position * pb.Width, 0, pb.Width, pb.Height, Gdk.RgbDither.None, 0, 0);												
					}
					else if(ie.Off!=null && ie.Off.Length > 0)
					{
						pb=GetImageFromCache(ie.Off,"unknown-icon.png");
						p.DrawPixbuf(graph, pb, 0, 0, ie.Position * pb.Width, 0, pb.Width, pb.Height, Gdk.RgbDither.None, 0, 0);
					}
				}
			}
			(cell as Gtk.CellRendererPixbuf).Pixbuf = Gdk.Pixbuf.FromDrawable (p, p.Colormap, 0, 0, 0, 0, pb.Width * STRIP_WIDTH, pb.Height);		

		}
		
		/// <summary>
		/// Builds a mask from 1-based bit positions separated by spaces or commas. For example, '1
		/// 3' gives 1 | 4 = 5. Entries that are not numbers throw.
		/// </summary>
		Int16 makemask(string maskstring)
		{
			Int16 mask=0;			
			string[] bits = maskstring.Split(new char[]{' ',','},StringSplitOptions.RemoveEmptyEntries);
			foreach(string b in bits)
			{
				Int16 pos=Convert.ToInt16(b);
				mask |= (Int16)(1 << (pos-1));
			}
			return mask;
		}

		/// <summary>
		/// GLib calls this whenever the main loop is idle, and returning true keeps it registered.
		/// Each call advances startup by one state: Start, Initialize, LoadModules, then Splash
		/// until it finishes, then Ready. In the communication states it either waits out the pause
		/// set by SetState or reads one byte through ReadThread. The socket server and client run
		/// on every such pass.
		/// </summary>
		bool MyIdleHandler()
		{
			if(b_halt)
			{
				return true; /* Keep request */
			}

			switch(qf.m_System_State)
			{
				case SystemState.Idle:
					break;
				
				case SystemState.Start:
					qf.m_System_State=SystemState.Initialize;
					break;
					
				case SystemState.Initialize:
					Initialize();				
					qf.m_System_State=SystemState.LoadModules;
					break;
					
				case SystemState.LoadModules:
					LoadModules();			
					qf.m_System_State=SystemState.Splash1;
					break;
					
        		// BootSplash returns true 36 times and false on its 37th call, each call taking
        		// about 150 ms. Ready is entered after that.
        		case SystemState.Splash1:
				case SystemState.Splash2:
					if(!BootSplash())
					{
						qf.m_System_State=SystemState.Ready;
					}
					break;
					
				// Ready runs once. It shows the System menu, puts a waiting message on the LCD,
				// and moves to WaitComOpen with no pause.
				case SystemState.Ready:
					notebook1.GrabFocus();
					SystemAction.Visible=true;
					DrawLCDMessage("   Waiting For AD2USB   "," Communications To Open ");
					InsertTextView("Waiting for communication to AD2USB to open",false,true,true);
					SetState(SystemState.WaitComOpen,0);					
					break;
					
				case SystemState.RunMode:
				case SystemState.WaitReady:
				case SystemState.WaitVersion:
				case SystemState.UploadMode:
				case SystemState.UploadMode2:
				case SystemState.UploadMode3:
				case SystemState.WaitComOpen:
				case SystemState.WaitConfig:
				case SystemState.EscapeConifg:
					// A nonzero pause from SetState stops byte reading until that many
					// milliseconds have passed since the state began. For example,
					// SetState(EscapeConifg,1000) reads nothing for one second, but the socket Run
					// calls below continue.
					if(qf.m_System_State_Sleep_Time > 0)
					{
						TimeSpan ts=DateTime.Now - qf.m_System_State_Sleep_Start;
						if(ts.TotalMilliseconds > qf.m_System_State_Sleep_Time)
						{
							qf.m_System_State_Sleep_Time=0;	
						}
					}
					else
					{
						ReadThread();
					}
					
					if(qf.m_socketserver!=null)
					{
						qf.m_socketserver.Run();
					}
					
					if(qf.m_socketclient!=null)
					{
						qf.m_socketclient.Run();
					}					
					break;
			}
			if(qf.m_redraw && qf.m_floorplanpixbuf!=null)
			{
				// update floorplan only when needed
				updatefloorplangraphic();
			}

			return true; /* Keep request */
		}

		string ProgressBarString(int percent)
		{
			string pb;
			int fullchars=percent / 5;		
				
			pb=new string('\u0014',fullchars);

			int lastchar=percent % 5;
			if(lastchar > 0)
			{
				pb+=(char)(15 + lastchar);
			}
			
			pb=pb + new string(' ',24);
			
			return pb;
		}

		/// <summary>
		/// Clears the LCD and writes up to 24 characters of each line from column 0. Longer text is
		/// cut off, and shorter text leaves the rest of the row blank.
		/// </summary>
		void DrawLCDMessage(string Line1, string Line2)
		{
			mylcd.Clear();
			for(int i=0; i < 24; i++)
			{
				if(i < Line1.Length)
				{
					mylcd.DrawChar(i,0,Line1[i],false);
				}
			}
			for(int i=0; i < 24; i++)
			{
				if(i < Line2.Length)
				{
					mylcd.DrawChar(i,1,Line2[i],false);
				}
			}
			mylcd.Repaint();
		}

		/// <summary>
		/// Draws one splash frame per call. While the counter is below 100, the top row scrolls the
		/// splash text one character left, wrapping around. Up to 100, the bottom row shows a
		/// progress bar for the counter, starting at column 2. Each call blocks the GTK thread for
		/// 150 ms.
		/// </summary>
		bool BootSplash()
		{
			string pb;			
			if(scroll_timer < 100)
			{
				mylcd.Clear();				
				string ss="     www.brilerel.com         Loading Please Stand By";
				int si=m_offsetsave;
				for(int v=0;v<24;v++)
				{
					mylcd.DrawChar(v,0,ss[si],false);
					si++;
					if(si==ss.Length)
					{
						si=0;
					}
				}
				m_offsetsave++;				
				if(m_offsetsave==ss.Length)
				{
					m_offsetsave=0;
				}
			}
			
			if(scroll_timer < 101)
			{
				pb=ProgressBarString(scroll_timer);
				for(int v=0;v<24;v++)
				{
					mylcd.DrawChar(2 + v,1,pb[v],false);
				}
			}
			
			// The counter only takes multiples of 3, so this branch runs exactly once, at 102. It
			// redraws both rows from qf.m_Message.Text, which still holds the 32 spaces set in
			// Initialize.
			if(scroll_timer==102)
			{				
				// clear the screen				
				mylcd.Clear();				
				pb="     WWW.BRILEREL.COM     ";
				for(int v=0;v<24;v++)
				{
					mylcd.DrawChar(v,0,qf.m_Message.Text[v],false);
				}
				
				pb="         READY          ";
				for(int v=0;v<24;v++)
				{
					mylcd.DrawChar(v,1,qf.m_Message.Text[v],false);
				}
			}
			
			mylcd.Repaint();			
        	
			System.Threading.Thread.Sleep(150);
			
			scroll_timer+=3;	
			if(scroll_timer < 110)
			{
				return true;
			}
			return false;
		}
	
		
		/// <summary>
		/// Runs on the GTK thread from MyIdleHandler once per communication pass. It runs qf's idle
		/// processing, opens the serial port if that is enabled and no port object exists yet, and
		/// reads at most one byte. It appends the byte to qf.m_Buffer, runs the current state's
		/// protocol step, and processes a completed line. It sleeps 1 ms when no byte arrived.
		/// </summary>
		bool ReadThread()
		{			
			int b=-1;
			bool success=false;

			// put down the client idle loop
			qf.ProcessIdleLoop();			

			// OpenCom is called only while m_SerialPort is null.
			if(qf.m_Config.m_SerialPortEnabled & qf.m_SerialPort==null)
			{
				OpenCom();
			}
			
			if(qf.m_SerialPort!=null && qf.m_SerialPort.IsOpen)
			{
				success=true;
				try
				{
					// Checking BytesToRead first means ReadByte normally has a byte waiting. If it
					// does time out after the 10 ms set in OpenCom, that counts as no data.
					if(qf.m_SerialPort.BytesToRead > 0)
					{
						b=qf.m_SerialPort.ReadByte();
					}
				}
				catch(TimeoutException)
				{
				}
			}
			
			// The socket client is read only when no serial port is open, so an open serial port
			// takes precedence.
			if(!success && qf.m_socketclient!=null && qf.m_socketclient.DataReady())
			{
				b = qf.m_socketclient.GetData();
			}
			
			if(b != -1)
			{
				// echo to socket 
				if(qf.m_socketserver!=null)
				{
					// Every received byte, including line endings, is echoed to all socket server
					// clients before any parsing.
					qf.m_socketserver.SendToAll(null, (byte)b);
				}			
				
				// handle command prompt
				if(qf.m_Buffer.Length > 2 && b =='>' && qf.m_Buffer.Substring(0,2)=="!>") 
				{
					// Prompt lines start with '!>' and end at a '>' with no newline after it. When
					// at least three characters starting with '!>' are buffered, a '>' marks the
					// line as complete. Modules then see it through ProcessOnMessage, and
					// ProcessBuffer handles it later in this pass.
					char c=Convert.ToChar(b);
					qf.m_Buffer+=c;					
					qf.ProcessOnMessage(qf.m_Buffer);
					m_queue_messages=false;
					InsertTextView(string.Empty,false,true,true);
					qf.m_Buffer_Ready=true;										
				}
				
				// A newline completes the line. Clearing the queue flag and inserting an empty
				// line releases any held log lines, and modules see the raw line. Bang lines other
				// than prompts are kept in m_LastBuffer. The buffer itself is cleared only after
				// ProcessBuffer.
				if(b =='\n')
				{
					try
					{
						qf.m_Buffer_Ready=true;
						if(qf.m_Buffer.Length > 0)
						{
							m_queue_messages=false;
							InsertTextView(string.Empty,false,true,true);
							qf.ProcessOnMessage(qf.m_Buffer);						
							if(qf.m_Buffer.Length>1 && qf.m_Buffer.Substring(0,1)=="!" && qf.m_Buffer.Substring(0,2)!="!>")
							{
								qf.m_LastBuffer=qf.m_Buffer;
							}							
						}						
					}
					catch(Exception e)
					{
						HandleException("ReadThread->ProcessOnMessage",e);
					}
				}
				else if (b != '\r')
				{
					// anything but \r or \n adds the data to the buffer					
					
					char c=Convert.ToChar(b);
					// Carriage returns are dropped. Every other byte is appended and echoed to the
					// log without a newline, and m_queue_messages is set so status lines logged
					// meanwhile wait until this device line ends.
					qf.m_Buffer+=c;
					m_queue_messages=true;
					InsertTextView(c.ToString(),false,false,true);
					
					// If we are suppsoed to show bang answers decode the buffer
					if(qf.m_Config.m_show_bang && qf.m_Buffer.Substring(0,1)=="!")
					{
						// With ShowBang on, a bang line is mirrored live on the LCD's second row,
						// up to 24 characters. The LCD is cleared when the leading '!' arrives.
						if(qf.m_Buffer.Length==1)
						{
							mylcd.Clear();
						}						
						for(int i=0; i < 24; i++)
						{
							if(i==qf.m_Buffer.Length)
							{
								break;
							}

							mylcd.DrawChar(i,1,qf.m_Buffer[i],false);
						}
						mylcd.Repaint();
					}
				}
			}		
		
			// Process Sending and Receiving Commands Globally			
			switch(qf.m_System_State)
			{
				
				// These protocol steps run on every pass, whether or not a byte arrived, and
				// SetState re-arms the first-time flag so each state's opening command is sent
				// once. This state waits until the serial port is open or the socket client
				// connects. It then sends twelve CR LF pairs 200 ms apart, blocking the UI for
				// about 2.4 s, and enters EscapeConifg with a one-second pause.
				case SystemState.WaitComOpen:
					if(qf.m_System_State_First_Time)
					{
						qf.m_System_State_First_Time=false;
					}
					if((qf.m_SerialPort!=null && qf.m_SerialPort.IsOpen) || (qf.m_socketclient!=null && qf.m_socketclient.connected) )
					{
						qf.m_CommunicationActive=true;
						DrawLCDMessage("         AD2USB         ","Communications Now Open ");
						InsertTextView("Communicaiton to AD2USB established",false,true,true);					
						SetState(SystemState.EscapeConifg,1000);
						
						InsertTextView("Trying to make sure we are not in config mode sending \\r\\n A Bunch!",false,true,true);
						// The twelve sends happen after SetState, so they fall inside the
						// one-second read pause of EscapeConifg.
						for(int i=0;i<12;i++)
						{
							SendKeys("\r\n");
							System.Threading.Thread.Sleep(200);
						}
					}				
					break;
				
				// Sends CR LF once on entry, then again whenever the buffer starts with a '!>'
				// prompt, each time restarting the timer. Once 3 seconds pass from the last
				// restart with no prompt seen, it moves on to WaitVersion. Those 3 seconds include
				// the 1-second read pause.
				case SystemState.EscapeConifg:
					
					if(qf.m_System_State_First_Time)
					{
						InsertTextView("Sending '\\r\\n' to check if in config mode.",false,true,true);
						SendKeys("\r\n");
						qf.m_System_State_First_Time=false;
					}
					
					if(qf.m_Buffer.Length>2 && qf.m_Buffer.Substring(0,2)=="!>")
					{
						DrawLCDMessage("    Trying to Exit      ", "      Config Mode       ");						
						InsertTextView("Found config line clearing and wait again.",false,true,true);
						SendKeys("\r\n");
						qf.m_System_State_Sleep_Start=DateTime.Now;
					}
					else
					{
						if(LastEventTimeSpan() > 3000)
						{
							DrawLCDMessage("          AD2USB        ", "Not in config mode      ");								
							InsertTextView("The AD2USB not in config mode. Continuing to initialize.",false,true,true);
							SetState(SystemState.WaitVersion,1000);
						}
					}
					break;
				
				// Entered directly from the firmware upload action after it sends '='. When the
				// device reports '!boot', '=' is sent again. UploadMode2 then waits for '!load'
				// before UploadMode3 streams the file. These states are set without SetState, so
				// no read pause or first-time flag applies.
				case SystemState.UploadMode:
					
					// In the bootloader send = to go into the cpu bootloader so we can flash the AD2USB
					if(qf.m_Buffer.Contains("!boot"))
					{
						InsertTextView("Found boot sending '='",false,true,true);						
						qf.m_System_State=SystemState.UploadMode2;
						SendKeys("=\r\n"); 
					}
					break;
				
				case SystemState.UploadMode2:
					if(qf.m_Buffer.Contains("!load"))
					{
						InsertTextView("Found load setting state to UploadMode3",false,true,true);												
						qf.m_System_State=SystemState.UploadMode3;						
					}
					break;
					
				// Sends 'V' once, then waits for a completed line that contains '!VER:'. The text
				// between the first and second comma is shown as the version; for example,
				// '!VER:x,2.1' shows 'Version: 2.1'. A line with no comma shows ERROR. If nothing
				// arrives within 5 s of entering the state, it goes to RunMode without a version.
				case SystemState.WaitVersion:
					if(qf.m_System_State_First_Time)
					{
						InsertTextView("Sending 'V' command to the AD2USB",false,true,true);						
						SendKeys("V\r\n");
						qf.m_System_State_First_Time=false;
					}
					
					if(qf.m_Buffer_Ready && qf.m_Buffer.Contains("!VER:"))
					{
						string[] parts=qf.m_Buffer.Split(new char[] {','});
						InsertTextView("Found Version String",false,true,true);						
						string versionnumber = String.Empty;

						try 
						{
							versionnumber  = parts[1];  
						}
						catch
						{
							versionnumber="ERROR";
						}
						DrawLCDMessage("      Found AD2USB      ","Version: "+ versionnumber);
						qf.m_ad2usbVersionString=qf.m_Buffer;
						SetState(SystemState.WaitConfig,1000);
					}
					else
					{
						if(LastEventTimeSpan() > 5000)
						{
							DrawLCDMessage("Timeout waiting for !VER","message                 ");
							InsertTextView("Timeout waiting for !VER message from the AD2USB",false,true,true);
							SetState(SystemState.RunMode,1000);
						}
					}
					break;
					
				// Entered after a firmware upload finishes. When '!Ready.' appears, the saved
				// config line is sent back as a C command, and WaitVersion then runs again. If no
				// Ready message arrives within 10 s of entering the state, it goes to RunMode
				// without restoring anything.
				case SystemState.WaitReady:
					if(qf.m_System_State_First_Time)
					{
						InsertTextView("Restoring configuration to the AD2USB",false,true,true);						
						qf.m_System_State_First_Time=false;
					}
					if(qf.m_Buffer.Contains("!Ready."))
					{
						DrawLCDMessage("      Found AD2USB      "," Restoring Configuraiton");
						
						SetState(SystemState.WaitVersion,1000);
						// Only the text between the first and second '>' is sent. For example, a
						// saved '!CONFIG>A=1&B=2' sends 'CA=1&B=2'. A saved line with no '>' sends
						// FOO=BAR instead.
						string[] parts=qf.m_ad2usbConfigString.Split(new char[] {'>'});						
						string ss=String.Empty;
						try 
						{
							ss = parts[1];  
						}
						catch
						{
							ss="FOO=BAR";
						}
						InsertTextView("Send>" + ss,false,true,true);						
						SendKeys("C" + ss + "\r\n"); 
											}
					else
					{
						if(LastEventTimeSpan() > 10000)
						{
							DrawLCDMessage("Timeout waiting for     ","Ready message           ");
							InsertTextView("Timeout waiting for !Ready message. Config not restored.",false,true,true);
							SetState(SystemState.RunMode,1000);
						}
					}
					break;
					
				// Sends 'C' once and saves the first completed line that contains '!CONFIG>', for
				// WaitReady to restore after an upload.
				case SystemState.WaitConfig:
					if(qf.m_System_State_First_Time)
					{
						InsertTextView("Sending 'C' command to the AD2USB",false,true,true);						
						SendKeys("C\r\n");
						qf.m_System_State_First_Time=false;
					}
					
					if(qf.m_Buffer_Ready && qf.m_Buffer.Contains("!CONFIG>"))
					{
						InsertTextView("Found and saving Config String",false,true,true);						
						qf.m_ad2usbConfigString=qf.m_Buffer;
						SetState(SystemState.RunMode,1000);
					}
					// This timeout is checked even right after a match, but SetState on a match
					// resets the start time, so it fires only when no config arrives within 5 s.
					if(LastEventTimeSpan() > 5000)
					{
						DrawLCDMessage("  Timeout waiting for   ", "!CONFIG> message        ");
						InsertTextView("Timeout waiting for !CONFIG> message from the AD2USB",false,true,true);
						SetState(SystemState.RunMode,1000);
					}			
			
					break;
					
				// On entry it shows a waiting message and sends one CR LF. From then on, all line
				// handling is done by ProcessBuffer.
				case SystemState.RunMode:
					if(qf.m_System_State_First_Time)
					{
						DrawLCDMessage(" Entering Running Mode  "," Waiting first message  ");
						InsertTextView("Sending '\\r\\n' command to the AD2USB",false,true,true);						
						SendKeys("\r\n");
						qf.m_System_State_First_Time=false;
					}
					break;			
				}

				// A completed line is parsed and then the buffer is cleared, even when a state
				// above has already acted on it.
				if(qf.m_Buffer_Ready)
				{
					try
					{
						ProcessBuffer();						
						qf.m_Buffer=string.Empty;
						qf.m_Buffer_Ready=false;
					}
					catch(Exception e)
					{
						HandleException("RunThread->ProcessBuffer",e);						
					}
				}
				
				if (b == -1)
				{
					System.Threading.Thread.Sleep(1);
				}
			return true;
		}

		/// <summary>
		/// Lets modules feed in a line as if it had been received. It is ignored while a received
		/// line is still waiting, and it reaches ProcessBuffer on the next ReadThread pass without
		/// passing through ProcessOnMessage.
		/// </summary>
		public void InjectBuffer(string buffer)
		{
			if(!qf.m_Buffer_Ready)
			{
				qf.m_Buffer=buffer;				
				qf.m_Buffer_Ready=true;				
			}
		}
						
		/// <summary>
		/// Updates the item list for a wireless line. Every row with a matching serial number gets
		/// the new status, with the old status moved to column 6, and qf is told of the change. A
		/// matching floor-plan sensor gets AlertDuration 10 and its name and type. Unknown devices
		/// get a new row.
		/// </summary>
		public void ProcessRFXMessage(string Buffer,string Type)
		{
			TreeIter iter;
			string equipname=string.Empty;
			// Default name for unknown sensors.
			if(Type.Length==0)
			{
				Type="RF";
			}
			
			bool found=false;
			// Characters 5 to 11 are the serial number and characters 13 and 14 the hex status.
			// For example, '!RFX:0123456,80' gives serial 123456 and status '80'.
			UInt32 d=Convert.ToUInt32(Buffer.Substring(5,7));
			DateTime dt=DateTime.Now;
			
			TreeStore ts=(TreeStore)qf.m_RFTreeView.Model;
			if(ts.GetIterFirst(out iter))
			{
                do
                {
					UInt32 serialnumber=Convert.ToUInt32(ts.GetValue(iter,8));
                	if(serialnumber==d)
                	{
                		found=true;
						ts.SetValue(iter,TreeStoreColumns.DATESTRING,dt.ToString());
                		ts.SetValue(iter,6,ts.GetValue(iter,5));
                		ts.SetValue(iter,5,Buffer.Substring(13,2));
						ts.SetValue(iter,7,Convert.ToString(dt.Ticks));
					   	qf.ProcessItemsListChanged(iter);						
                	}	
				}
				while(ts.IterNext(ref iter));				
			}
			
			int sensorindex=getSensor(d);
			if(sensorindex >=0)
			{
				Sensor s=qf.m_floorplansensors[sensorindex];
				s.AlertDuration=10;
				s.Active=true;
				s.Data=Buffer.Substring(13,2);				
				qf.m_floorplansensors[sensorindex]=s;
				equipname=s.Name;
				if(s.Type!=string.Empty)
				{
					Type=s.Type;
				}
			}
			
			// With IgnoreUnknownRF set, a device whose type is still the default 'RF' is not added
			// as a new row. Rows that already exist were updated above.
			if(qf.m_Config.m_ignore_unknown_rf && Type=="RF")
			{
				return;
			}
			
			if(!found)
			{
				// if name is filled in from the sensor list give it, otherwise use the serial number for name.
				if(equipname.Length==0)
				{
					equipname=Buffer.Substring(5,7);
				}										
				string hexstatus=(Buffer.Substring(13,2));				
				// Column 6 of a new row gets the last two hex digits of the inverted status. For
				// example, status '80' inverts to FFFFFF7F and is stored as '7F'.
				UInt32 s=~Convert.ToUInt32(hexstatus,16);
				string hexorstatus=s.ToString("X");
				hexorstatus=hexorstatus.Substring(hexorstatus.Length-2);
				int sensorindex2=getSensor(d);
				ts.AppendValues(Type,equipname,DateTime.Now.ToString(),null,null,hexstatus,hexorstatus,Convert.ToString(dt.Ticks),d,sensorindex2);
			}	
		}
		
		/// <summary>
		/// Handles expander zone lines. Characters 5 and 6 are the address, 8 and 9 the channel,
		/// and 11 and 12 a decimal status. Channel n maps to bit n-1 of the row's status: a nonzero
		/// status sets the bit and zero clears it. Only the first matching row is updated.
		/// </summary>
		public void ProcessEXPMessage(string Buffer,string Type)
		{
			TreeIter iter;
			string equipname=string.Empty;
			// Default name for unknown sensors.
			if(Type.Length==0)
			{
				Type="EXP";
			}
			
			bool found=false;
			// The id is '4' placed before the two address digits. For example, address '07' gives
			// 407, which a configured sensor id must match.
			UInt32 d=Convert.ToUInt32("4" + Buffer.Substring(5,2));
			UInt32 channel=Convert.ToUInt32(Buffer.Substring(8,2));
			UInt32 status=Convert.ToUInt32(Buffer.Substring(11,2));
			UInt32 newstatus=1;
			
			// For example, channel 03 with status 01 on a row holding '1' gives 1 | 4 = 5, which
			// is stored as '5'.
			newstatus<<=((int)channel-1);
			if(status==0)
			{
				newstatus=~newstatus;
			}
			DateTime dt=DateTime.Now;
			TreeStore ts=(TreeStore)qf.m_RFTreeView.Model;
			if(ts.GetIterFirst(out iter))
			{				
			  do
			  {					
				UInt32 serialnumber=Convert.ToUInt32(ts.GetValue(iter,8));
				// if a serial number and we found it then modify the status with or and clear or depending on zone staus  
				if(serialnumber==d)
				{
					// The previous status is read back from column 5 as hex and combined with the
					// channel bit. The new value is written as lowercase hex, and the old value is
					// moved to column 6.
					found=true;	
					UInt16 old=UInt16.Parse(ts.GetValue(iter,5).ToString(),System.Globalization.NumberStyles.HexNumber);
					if(status >0)
					{							
						newstatus|=old;
					}
					else
					{
						newstatus&=old;
					}
					ts.SetValue(iter,TreeStoreColumns.DATESTRING,dt.ToString());
					ts.SetValue(iter,6,ts.GetValue(iter,5));
					ts.SetValue(iter,5,newstatus.ToString("x"));
					ts.SetValue(iter,7,Convert.ToString(dt.Ticks));					
					qf.ProcessItemsListChanged(iter);
					break;
				}										
			  } while (ts.IterNext(ref iter));
			}
			
			int sensorindex=getSensor(d);
			if(sensorindex >=0)
			{
				Sensor s=qf.m_floorplansensors[sensorindex];
				s.AlertDuration=10;
				s.Active=true;
				s.Data=newstatus.ToString("x");
				qf.m_floorplansensors[sensorindex]=s;
				equipname=s.Name;
				if(s.Type!=string.Empty)
				{
					Type=s.Type;
				}				
			}			
			
			if(!found)
			{
				// if name is filled in from the sensor list give it, otherwise use the serial number for name.
				if(equipname.Length==0)
				{
					equipname=d.ToString();
				}
				// A new row stores the channel bit when the status is nonzero, or 0 when it is
				// zero. Column 6 gets the last two hex digits of the inverted value.
				string hexstatus=(status>0 ? newstatus : 0).ToString("x");				
				UInt32 s=~newstatus;
				string hexorstatus=s.ToString("X");
				hexorstatus=hexorstatus.Substring(hexorstatus.Length-2);
				int sensorindex2=getSensor(d);
				ts.AppendValues(Type,equipname,DateTime.Now.ToString(),null,null,hexstatus,hexorstatus,Convert.ToString(dt.Ticks),d,sensorindex2);
			}
		}		
		
		/// <summary>
		/// LRR lines routed here by ProcessBuffer leave the item list and floor plan unchanged.
		/// </summary>
		public void ProcessLRRMessage(string Buffer,string Type)
		{
		}
		
		public void ProcessKPEMessage(string Buffer,string Type)
		{
		}				
		

		/// <summary>
		/// Handles relay lines the same way as expander lines, with two differences. The channel
		/// maps to bit 4-n: channel 01 sets bit 3 (value 8) and channel 04 sets bit 0 (value 1).
		/// Every matching row is updated, not only the first.
		/// </summary>
		public void ProcessRELMessage(string Buffer,string Type)
		{
			TreeIter iter;
			string equipname=string.Empty;
			// Default name for unknown sensors.
			if(Type.Length==0)
			{
				Type="REL";
			}				
			
			bool found=false;
			UInt32 d=Convert.ToUInt32("4" + Buffer.Substring(5,2));
			UInt32 channel=4 - Convert.ToUInt32(Buffer.Substring(8,2));
			UInt32 status=Convert.ToUInt32(Buffer.Substring(11,2));
			UInt32 newstatus=1;
			
			newstatus<<=((int)channel);
			if(status==0)
			{
				newstatus=~newstatus;
			}

			DateTime dt=DateTime.Now;
			TreeStore ts=(TreeStore)qf.m_RFTreeView.Model;
			if(ts.GetIterFirst(out iter))
			{
				do
				{					
					UInt32 serialnumber=Convert.ToUInt32(ts.GetValue(iter,8));
                	if(serialnumber==d)
                	{
                		found=true;	
						UInt16 old=UInt16.Parse(ts.GetValue(iter,5).ToString(),System.Globalization.NumberStyles.HexNumber);
						if(status >0)
						{							
							newstatus|=old;
						}
						else
						{
							newstatus&=old;
						}
						ts.SetValue(iter,TreeStoreColumns.DATESTRING,dt.ToString());
						ts.SetValue(iter,6,ts.GetValue(iter,5));
						ts.SetValue(iter,5,newstatus.ToString("x"));
						ts.SetValue(iter,7,Convert.ToString(dt.Ticks));					
						qf.ProcessItemsListChanged(iter);						
					}					
				}
				while(ts.IterNext(ref iter));					
			}
			
			int sensorindex=getSensor(d);
			if(sensorindex >=0)
			{
				Sensor s=qf.m_floorplansensors[sensorindex];
				s.AlertDuration=10;
				s.Active=true;
				s.Data=newstatus.ToString("x");
				qf.m_floorplansensors[sensorindex]=s;
				equipname=s.Name;
				if(s.Type!=string.Empty)
				{
					Type=s.Type;
				}				
			}			
			
			if(!found)
			{
				// if name is filled in from the sensor list give it, otherwise use the serial number for name.
				if(equipname.Length==0)
				{
					equipname=d.ToString();
				}
				string hexstatus=(status>0 ? newstatus : 0).ToString("x");				
				UInt32 s=~newstatus;
				string hexorstatus=s.ToString("X");
				hexorstatus=hexorstatus.Substring(hexorstatus.Length-2);
				int sensorindex2=getSensor(d);
				ts.AppendValues(Type,equipname,DateTime.Now.ToString(),null,null,hexstatus,hexorstatus,Convert.ToString(dt.Ticks),d,sensorindex2);
			}
		}

		/// <summary>
		/// Milliseconds since the current state began, or since EscapeConifg last reset its start
		/// time. The protocol timeouts in ReadThread are measured with this.
		/// </summary>
		private double LastEventTimeSpan()
		{
			TimeSpan ts=DateTime.Now - qf.m_System_State_Sleep_Start;
			return ts.TotalMilliseconds;
		}

		/// <summary>
		/// Records when the state began, re-arms its first-time flag, and sets a read pause in
		/// milliseconds, where 0 means no pause. MyIdleHandler honours the pause before calling
		/// ReadThread again.
		/// </summary>
		private void SetState(SystemState State,int timeout)
		{
			qf.m_System_State=State;
			qf.m_System_State_Sleep_Start=DateTime.Now;
			qf.m_System_State_First_Time=true;
			qf.m_System_State_Sleep_Time=timeout;
		}
		
		/// <summary>
		/// Parses one completed line. Lines starting with '!' go to the typed handlers on qf by
		/// their five-character prefix, and all other bang lines are ignored. Other lines are split
		/// into four status fields. When their address bits match the configured mask, the flags,
		/// numeric field, text and cursor are copied into qf.m_Message, passed to modules and
		/// drawn.
		/// </summary>
		private void ProcessBuffer()
		{
			try
			{
				// ReadThread calls this once per completed device line, and UploadFile is reached
				// only from here, so each reply line from the device releases the next firmware
				// record.
				if(qf.m_System_State==SystemState.UploadMode3)
				{
					UploadFile();
				}
				
				if(qf.m_Buffer.Length==0)
				{
					return;
				}
				if(qf.m_Buffer.Substring(0,1)=="!")
				{
					// send all RF, EXP and Relay packets to their handlers so they can be displayed in the devices list.
					
					if(qf.m_Buffer.Length > 5) // discriminate id & !>
					{
						switch(qf.m_Buffer.Substring(0,5))
		                {
		                    case "!RFX:":
		                        qf.ProcessRFXMessage(qf.m_Buffer,"RF");
		                        break;
		                    case "!REL:":
		                        qf.ProcessRELMessage(qf.m_Buffer,"REL");
		                        break;
		                    case "!EXP:":
		                        qf.ProcessEXPMessage(qf.m_Buffer,"EXP");
		                        break;
		                    case "!LRR:":
		                        qf.ProcessLRRMessage(qf.m_Buffer,"LRR");
		                        break;
		                    case "!KPE:":
		                        qf.ProcessKPEMessage(qf.m_Buffer,"KPE");
		                        break;
			            }
					}
					qf.m_Buffer=string.Empty;
					return;
				}
			// Decode the Fields	
			string[] fields=System.Text.RegularExpressions.Regex.Split(qf.m_Buffer,"(\"(?:[^\"]|\"\")*\"|[^,]*),(\"(?:[^\"]|\"\")*\"|[^,]*),(\"(?:[^\"]|\"\")*\"|[^,]*),(\"(?:[^\"]|\"\")*\"|[^,]*)");
			
			// With four capturing groups, Regex.Split returns the text before the match, the four
			// captured fields and the text after it. A line matched exactly once therefore yields
			// six entries, with fields[1] to fields[4] being the comma-separated fields, each
			// quoted or plain. Any other count is skipped.
			if(fields.Length!=6)
			{
				return;
			}
			UInt32 result=0;
			try
			{
				// Characters 3 to 10 of the third field are parsed as a 32-bit hex address bitmap.
				// A parse failure leaves 0, which fails the mask test below.
				result=Convert.ToUInt32(fields[3].Substring(3,8),16);
			}
			catch
			{
            	Console.WriteLine("Bad Packet or parse error: '{0}'", qf.m_Buffer);
			}

			// only handle keypad messages sent to the addresses we watch
			if((qf.m_Config.m_keypad_address_mask & result )>0)
			{				
				// Each flag is one digit of the first field, at positions 1 to 16, and position 6
				// is a beep count from 0 to 9. If any parse fails, the catch stops filling the
				// message, and the finally block still copies the partly filled message into
				// qf.m_Message and redraws.
				Message messages=new Message();
				messages.Text=string.Empty;
				
				try
				{
					messages.Ready=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(1,1)));
					messages.Armed_Away=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(2,1)));
					messages.Armed_Home=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(3,1)));
					messages.Back_Light=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(4,1)));
					messages.Programming_Mode=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(5,1)));
					messages.Beeps=Convert.ToInt16(fields[1].Substring(6,1));
					messages.Bypass=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(7,1)));
					messages.AC=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(8,1)));
					messages.Chime_Mode=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(9,1)));
					messages.AlarmEventOccured=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(10,1)));
					messages.AlarmBell=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(11,1)));
					messages.LowBattery=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(12,1)));
					messages.EntryDelayOff=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(13,1)));
					messages.FireAlarm=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(14,1)));
					messages.CheckZone=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(15,1)));
					messages.PerimeterOnly=Convert.ToBoolean(Convert.ToInt16(fields[1].Substring(16,1)));
					
					messages.Numeric=fields[2];
					// The text is the 32 characters that follow the first character of the fourth
					// field.
					messages.Text=fields[4].Substring(1,32);
					// If bit 0 of the hex byte at characters 19 and 20 of the third field is set,
					// the cursor position is taken from characters 21 and 22. Otherwise the cursor
					// is -1, which hides it.
					int cursone=Convert.ToInt16(fields[3].Substring(19,2),16);
					if(( cursone & 1) > 0)
					{
						messages.Cursor=Convert.ToInt16(fields[3].Substring(21,2),16);
					}
					else
					{
						messages.Cursor=-1;
					}
				}
				catch
				{
					Console.WriteLine("Bad Packet or parse error: '{0}'", qf.m_Buffer);
				}
				finally
				{
					qf.m_Message.Ready=messages.Ready;
					qf.m_Message.Armed_Away=messages.Armed_Away;
					qf.m_Message.Armed_Home=messages.Armed_Home;
					qf.m_Message.Back_Light=messages.Back_Light;
					qf.m_Message.Programming_Mode=messages.Programming_Mode;
					qf.m_Message.Beeps=messages.Beeps;
					qf.m_Message.Bypass=messages.Bypass;
					qf.m_Message.AC=messages.AC;
					qf.m_Message.Chime_Mode=messages.Chime_Mode;
					qf.m_Message.AlarmEventOccured=messages.AlarmEventOccured;
					qf.m_Message.AlarmBell=messages.AlarmBell;
					qf.m_Message.LowBattery=messages.LowBattery;
					qf.m_Message.EntryDelayOff=messages.EntryDelayOff;
					qf.m_Message.FireAlarm=messages.FireAlarm;
					qf.m_Message.CheckZone=messages.CheckZone;
					qf.m_Message.PerimeterOnly=messages.PerimeterOnly;
					qf.m_Message.Numeric=messages.Numeric;
					qf.m_Message.Text=messages.Text;
					qf.m_Message.Cursor=messages.Cursor;			
							
					qf.ProcessOnAlphaMessageParsed(qf.m_Message);
					UpdateDisplay();
				}
			}
			}
			catch(Exception e)
			{
				HandleException("ProcessBuffer",e);
				Console.WriteLine("Bad Packet or parse error: '{0}'", qf.m_Buffer);
			}
		}
		
		/// <summary>
		/// Sends the next line of the firmware file when it starts with ':'. Other lines are
		/// skipped without sending but still use up one reply. At end of file the stream is closed
		/// and WaitReady waits for the device to restart.
		/// </summary>
		private void UploadFile()
		{
			if(!m_UploadStream.EndOfStream)
			{
				mylcd.Clear();
				string ss=m_UploadStream.ReadLine();
				if(ss.Length > 0 && ss[0]==':')
				{
					m_UploadCount+=ss.Length;
					InsertTextView("Sending " + ss,false,true,true);
					SendKeys(ss + '\r');
					string msg1="       UPLOADING        ";					
					for(int i=0; i < 24; i++)
					{							
						mylcd.DrawChar(i,0,msg1[i],false);							
					}
				

					// The percentage is characters sent divided by file size in bytes. For
					// example, 3,000 of 12,000 gives 25 percent.
					int percent=(int)((float)m_UploadCount/(float) m_UploadStream.BaseStream.Length*100);
					string progb=ProgressBarString(percent);
					for(int i=0;i<24;i++)
					{
						mylcd.DrawChar(2 + i,1,progb[i],false);	
					}				
					mylcd.Repaint();
				}
				System.Threading.Thread.Sleep(10);	
			}
			else
			{
				InsertTextView("Uploading done resetting the AD2USB and waiting for Ready.",false,true,true);
				m_UploadStream.Close();
				mylcd.Clear();
				// The one-second pause lets the device restart before Ready lines are read.
				SetState(SystemState.WaitReady,1000);
			}
		} 

		/// <summary>
		/// Redraws the status label, both LEDs and the LCD from qf.m_Message. LED 1 follows Ready,
		/// and LED 2 uses the red image when either armed flag is set.
		/// </summary>
		private void UpdateDisplay()
		{						
			if(qf.m_Message.Programming_Mode)
			{
				lblStatus.Text="Panel Progamming Mode";
			}
			else
			{
				lblStatus.Text=string.Empty;
			}
			
			ToggleLED(imgLed1,qf.m_Message.Ready,false);
			ToggleLED(imgLed2,(qf.m_Message.Armed_Away|| qf.m_Message.Armed_Home),true);

			if(qf.m_Message.Beeps > 0)
			{
				for(int i=qf.m_Message.Beeps; i > 0; i--)
				{
				}
			}
			
			// The 32-character text is drawn as two rows of 16 starting at LCD column 4, with the
			// character at index Cursor highlighted. For example, Cursor 17 highlights the second
			// row's second character, at LCD column 5. Shorter text leaves the previous LCD
			// content in place.
			if(qf.m_Message.Text!=null && qf.m_Message.Text.Length >= 32)
			{
				mylcd.Clear();					
				for(int i2=0; i2 < 2; i2++)
				{
					for(int j=0; j < 16; j++)
					{
						if(j + i2*16 + 1== qf.m_Message.Cursor+1)
						{							
							mylcd.DrawChar(j+4,i2,qf.m_Message.Text[j+(i2*16)],true);
						}
						else
						{
							mylcd.DrawChar(j+4,i2,qf.m_Message.Text[j+(i2*16)],false);							
						}
					}
				}
			}
			
			mylcd.Repaint();
		}

		/// <summary>
		/// Adapter behind qf.InsertTextView. Module log calls always end with a newline, so they
		/// are queued while a device line is being echoed.
		/// </summary>
		public void InsertTextViewPrivate(string strText,bool bClear, bool bConsole)
		{
			InsertTextView(strText,bClear,true,bConsole);
		}
		
		/// <summary>
		/// Appends text to the log view and optionally writes it to the console. Newline-terminated
		/// text is held in m_szqueue_messages while m_queue_messages is set, so it does not split a
		/// device line arriving one character at a time. The first insert after the flag clears is
		/// written first, followed by the whole queue.
		/// </summary>
		public void InsertTextView(string strText,bool bClear,bool bNewLine,bool bConsole)
		{
			// If messages are queued and we got called with a new line using InsertTextView then we need
			// to buffer the message away to insert later.
			if(m_queue_messages && bNewLine)
			{
				m_szqueue_messages.Add(strText);	
				return;
			}
			
				// The same lock is taken by SendKeys.
				lock(qf.m_thread_lock)
				{
					string strTextFixed=strText;
					if(bNewLine)
					{
						strTextFixed+="\n";
					}
					
					if(bConsole)
					{
						Console.Write(strTextFixed);
					}
					
					if(bClear)
					{
						txtLog.Buffer.Clear();
					}
					
					txtLog.ScrollToIter(txtLog.Buffer.EndIter,0.0,false,0.0,0.0);
						
					addstringtotextlog(strTextFixed);

					// if there are queued messages now then insert them into the text buffer so we are caught up on what was happening.
					// (prcess buffered away requests suchs as messages coming in at the same time.
					if(!m_queue_messages)
					{
						// Queued lines ignore the bClear and bConsole values of their original
						// calls. Each one is always written to the console with a newline.
						foreach(string sss in m_szqueue_messages)
						{
							string sss2Fixed=sss + "\n";							
							Console.Write(sss2Fixed);
							addstringtotextlog(sss2Fixed);
						}
						m_szqueue_messages.Clear();						
					}
			}
		}
		
		/// <summary>
		/// Collects small pieces in logstringcache and writes them to the view in batches,
		/// following the rules on that field. After each write the view scrolls to the end and
		/// trims old lines. When the batch contained a line end, the last complete line is also
		/// written to the log file.
		/// </summary>
		void addstringtotextlog(string myString)
		{
			bool process=false;
			bool insert=false;
			logstringcache+=myString;
			if(myString.Length==0)
			{
				process=true;
			}
			
			if(logstringcache.Length > 20)
			{
				process=true;
			}
			
			if(logstringcache.Contains("\n"))
			{
				insert=true;
				process=true;
			}

			if(logstringcache.Contains("\r"))
			{
				insert=true;
				process=true;
			}

			if(logstringcache.StartsWith("."))
			{
				process=true;
			}
			
			if(!process)
			{
				return;
			}
			
			myString=logstringcache;			
			logstringcache=String.Empty;
			
			// Because the cache is written whole, a device line echoed character by character
			// reaches the view in chunks of about 20 characters.
			TextIter im = txtLog.Buffer.EndIter;
			txtLog.Buffer.InsertWithTags(ref im,myString,tagWrap);
			
			txtLog.ScrollToIter(txtLog.Buffer.EndIter,0.0,true,0.0,0.0);
			// At most one line is removed per write. The view therefore shrinks back to the
			// history length only as fast as new batches arrive.
			if(txtLog.Buffer.LineCount > qf.m_Config.m_log_history_length)
			{
				txtLog.Buffer.Delete(txtLog.Buffer.StartIter,txtLog.Buffer.GetIterAtLine(1));
			}
			
			if(m_LogStream!=null)
			{
				// Seems like we get text before we actually have the log stream up... catch it.
				try
				{					
					if(insert)
					{
						TextIter start;
						TextIter end;
						
						// The text ends with a line end, so the view's last line is empty.
						// LineCount-2 is the line that was just completed, and it is written after
						// a timestamp and a space.
						start=end=txtLog.Buffer.GetIterAtLine(txtLog.Buffer.LineCount-2);
						end.LineOffset=start.CharsInLine;
						m_LogStream.Write(DateTime.Now);						
						m_LogStream.Write(" ");
						m_LogStream.Write(txtLog.Buffer.GetText(start,end,false));
					}
				}
				catch
				{				
				}
			}	

		}
		
		/// <summary>
		/// Shows led-off.png when status is false. Otherwise it shows led-on-red.png or led-on.png,
		/// depending on red. The images come from the cache, so each file loads only once.
		/// </summary>
		void ToggleLED(Gtk.Image img,bool status,bool red)
		{
			string imagefile;			
			if(status)
			{
				if(red)
				{
					imagefile="led-on-red.png";
				}
				else
				{
					imagefile="led-on.png";
				}				
			}
			else
			{
				imagefile="led-off.png";
			}
			img.Pixbuf=GetImageFromCache(imagefile,imagefile);
			img.QueueDraw();							
		}
		
		/// <summary>
		/// Writes the text to the serial port when one is open. Otherwise it writes to the socket
		/// client if one exists, and with neither the text is dropped. The send time is recorded in
		/// every case.
		/// </summary>
		public void SendKeys(string strKeys)
		{
				lock(qf.m_thread_lock)
				{
					bool success=false;
					if(qf.m_SerialPort!=null && qf.m_SerialPort.IsOpen)
					{
						qf.m_SerialPort.Write(strKeys);
						qf.m_LastSendTime=DateTime.Now.Ticks;
						success=true;
					}
					
					if(!success && qf.m_socketclient!=null)
					{
						qf.m_socketclient.SendText(strKeys);
					}
					qf.m_LastSendTime=DateTime.Now.Ticks;
				}						
		}
		
		/// <summary>
		/// Loads appSettings into qf.m_Config. Boolean settings are on only for the exact text
		/// 'true'. Missing numeric keys convert to 0, and the font size and history length then
		/// fall back to 10 and 500. A missing boolean, colour, field-list or parity/stop-bit key
		/// throws on its null value, and Initialize reports the error and stops.
		/// </summary>
		public void ReadConfig()
		{			
			qf.m_Config.m_log_file_name=Convert.ToString(ConfigurationSettings.AppSettings["log_file_name"]);
			if(qf.m_Config.m_log_file_name==String.Empty)
			{
				qf.m_Config.m_log_file_name=String.Empty;
			}
			
			// Opens the named log file, appending if it already exists. Any error opening it is
			// ignored and leaves logging to the view only.
			try
			{
				// Opens the log file the config names.
				if(qf.m_Config.m_log_file_name.Length > 0)
				{
					if(!File.Exists(qf.m_Config.m_log_file_name))
					{
						m_LogStream=new StreamWriter(qf.m_Config.m_log_file_name);
					}
					else
					{
						m_LogStream = File.AppendText(qf.m_Config.m_log_file_name);
					}
					m_LogStream.AutoFlush=true;
				}
			}catch{}

			qf.m_Config.NormalFields=ConfigurationSettings.AppSettings["NormalFields"].Split(new char[]{','});
			qf.m_Config.BasicZones=ConfigurationSettings.AppSettings["BasicZones"].Split(new char[]{','});
			qf.m_Config.AdditionalZones=ConfigurationSettings.AppSettings["AdditionalZones"].Split(new char[]{','});
			qf.m_Config.KeyfobZones=ConfigurationSettings.AppSettings["KeyfobZones"].Split(new char[]{','});
			qf.m_Config.m_fontsize=Convert.ToInt16(ConfigurationSettings.AppSettings["log_font_size"]);
			if(qf.m_Config.m_fontsize==0)
			{
				qf.m_Config.m_fontsize=10;
			}
			
			qf.m_Config.m_log_history_length=Convert.ToInt16(ConfigurationSettings.AppSettings["log_history_length"]);
			if(qf.m_Config.m_log_history_length==0)
			{
				qf.m_Config.m_log_history_length=500;   // 500 lines default
			}
			
			// Hex bitmap of the keypad addresses whose status lines are shown. ProcessBuffer ANDs
			// it with each line's address bits, so a mask of 0 hides every status line.
			qf.m_Config.m_keypad_address_mask=Convert.ToUInt32(ConfigurationSettings.AppSettings["keypad_address_mask"],16);
			if(ConfigurationSettings.AppSettings["IgnoreUnknownRF"].Equals("true"))
			{
				qf.m_Config.m_ignore_unknown_rf=true;      
			}
			else
			{
				qf.m_Config.m_ignore_unknown_rf=false;
			}
			if(ConfigurationSettings.AppSettings["ShowBang"].Equals("true"))
			{
				qf.m_Config.m_show_bang=true;      
			}
			else
			{
				qf.m_Config.m_show_bang=false;
			}
			
			// The window size and maximize settings are optional. Without them the window defaults
			// to 640 by 480 and is not maximized.
			if(ConfigurationSettings.AppSettings["DefaultWidth"]!=null)
			{
				qf.m_Config.m_DefaultWidth=Convert.ToInt16(ConfigurationSettings.AppSettings["DefaultWidth"]);
			}
			else
			{
				qf.m_Config.m_DefaultWidth=640;
			}
			
			if(ConfigurationSettings.AppSettings["DefaultHeight"]!=null)
			{
				qf.m_Config.m_DefaultHeight=Convert.ToInt16(ConfigurationSettings.AppSettings["DefaultHeight"]);
			}
			else
			{
				qf.m_Config.m_DefaultHeight=480;
			}
			
			if(ConfigurationSettings.AppSettings["MaxamizeWindow"]!=null)
			{
				if(ConfigurationSettings.AppSettings["MaxamizeWindow"].Equals("true"))
				{
					qf.m_Config.m_MaxamizeWindow=true;
				}
				else
				{
					qf.m_Config.m_MaxamizeWindow=false;	
				}
			}
			else
			{
				qf.m_Config.m_MaxamizeWindow=false;
			}
			
			qf.m_Config.m_szBGColor=ConfigurationSettings.AppSettings["lcd_background_color"].ToString();
			qf.m_Config.m_szCFGColor=ConfigurationSettings.AppSettings["lcd_char_forground_color"].ToString();
			qf.m_Config.m_szCBGColor=ConfigurationSettings.AppSettings["lcd_char_background_color"].ToString();
			qf.m_Config.m_floorplan_image=ConfigurationSettings.AppSettings["floorplan_image"];
			
						
			if(ConfigurationSettings.AppSettings["CommPort"].Equals("true"))
			{
				qf.m_Config.m_SerialPortEnabled=true;
			}
			else
			{
				qf.m_Config.m_SerialPortEnabled=false;
			}
			qf.m_Config.CommPort_Name=ConfigurationSettings.AppSettings["CommPort_Name"];
			qf.m_Config.CommPort_Baud=Convert.ToInt32(ConfigurationSettings.AppSettings["CommPort_Baud"]);
			qf.m_Config.CommPort_DataBits=Convert.ToInt32(ConfigurationSettings.AppSettings["CommPort_DataBits"]); 
			// Parity and stop bits must be enum member names; for example, 'None' and 'One'.
			qf.m_Config.CommPort_Parity=(Parity)Enum.Parse(typeof(Parity),ConfigurationSettings.AppSettings["CommPort_Parity"]);
			qf.m_Config.CommPort_StopBits=(StopBits)Enum.Parse(typeof(StopBits),ConfigurationSettings.AppSettings["CommPort_StopBits"]);
			
			if(ConfigurationSettings.AppSettings["SocketClient"].Equals("true"))
			{
				qf.m_Config.m_SocketClientEnabled=true;
			}
			else
			{
				qf.m_Config.m_SocketClientEnabled=false;
			}

			if(ConfigurationSettings.AppSettings["SocketClient_secure"].Equals("true"))
			{
				qf.m_Config.m_SocketClient_secure=true;
			}
			else
			{
				qf.m_Config.m_SocketClient_secure=false;
			}

			
			qf.m_Config.m_SocketClient_host=ConfigurationSettings.AppSettings["SocketClient_host"];
			qf.m_Config.m_SocketClient_port=Convert.ToUInt16(ConfigurationSettings.AppSettings["SocketClient_port"]);

			if(ConfigurationSettings.AppSettings["SocketServer"].Equals("true"))
			{
				qf.m_Config.m_SocketServerEnabled=true;
			}
			else
			{
				qf.m_Config.m_SocketServerEnabled=false;
			}
			if(ConfigurationSettings.AppSettings["SocketServer_secure"].Equals("true"))
			{
				qf.m_Config.m_SocketServer_secure=true;
			}
			else
			{
				qf.m_Config.m_SocketServer_secure=false;
			}

			qf.m_Config.m_SocketServer_host=ConfigurationSettings.AppSettings["SocketServer_host"];
			qf.m_Config.m_SocketServer_port=Convert.ToUInt16(ConfigurationSettings.AppSettings["SocketServer_port"]);						
		}
		
		/// <summary>
		/// Creates and opens the serial port from the configuration, with no handshake, a 10 ms
		/// read timeout and a 500 ms write timeout. The port object is assigned before Open, so
		/// when Open throws, qf.m_SerialPort remains set but not open.
		/// </summary>
		void OpenCom()
		{
			
			string logmsg="Opening com port: '"+qf.m_Config.CommPort_Name + "'";
			Console.WriteLine(logmsg);
			try
			{
				qf.m_SerialPort = new SerialPort(qf.m_Config.CommPort_Name, qf.m_Config.CommPort_Baud, qf.m_Config.CommPort_Parity, qf.m_Config.CommPort_DataBits,qf.m_Config.CommPort_StopBits);
				qf.m_SerialPort.Handshake=System.IO.Ports.Handshake.None;
				qf.m_SerialPort.WriteBufferSize=1;
				qf.m_SerialPort.ReadTimeout=10;
				qf.m_SerialPort.WriteTimeout=500;
				qf.m_SerialPort.Open();
				
			}
			catch(Exception)
			{
				Console.WriteLine("Failed to open com port: '{0}'",qf.m_Config.CommPort_Name );
				InsertTextView(logmsg,false,true,true);
			}
		}
        
		
		protected virtual void OnRealized (object sender, System.EventArgs e)
		{
			System.Console.WriteLine("OnRealized");
		}

		/// <summary>
		/// Shows a modal OK/Cancel question with a text entry. It returns the entered text on OK,
		/// and an empty string on Cancel or when the dialog is closed. Pressing Enter in the entry
		/// activates OK.
		/// </summary>
		protected String GetText (String question, string secondary, string prompt)
		{
			MessageDialog md = new MessageDialog (this, DialogFlags.Modal | DialogFlags.DestroyWithParent,
							MessageType.Question, 
							ButtonsType.OkCancel, null);
			md.Text = question;
			md.DefaultResponse = ResponseType.Ok;

			Entry ent = new Entry ();
			ent.ActivatesDefault = true;
			
			HBox box = new HBox ();					
			box.PackStart (new Label (prompt), false, false, 5);
			box.PackEnd (ent);
			
			md.SecondaryText = secondary;
			
			md.VBox.PackEnd (box, true, true, 0);

			md.ShowAll ();			

			int result = md.Run ();
			
			String val = String.Empty;
			
			if (result == (int)ResponseType.Ok) 
			{
				val = ent.Text;
			}

			md.Destroy();
			return val;
		}
		
		/// <summary>
		/// Sends a single '=' with no line ending. The firmware upload sequence also begins with
		/// this character.
		/// </summary>
		protected virtual void OnButtonResetClicked (object sender, System.EventArgs e)
		{
			SendKeys("=");
		}
		
		/// <summary>
		/// Asks for a line and sends it followed by CR LF; an empty entry or Cancel sends nothing.
		/// The prompt text is stored in qf.m_LastBuffer, replacing the last bang line that
		/// ReadThread kept there.
		/// </summary>
		protected virtual void OnButtonCustomClicked (object sender, System.EventArgs e)
		{			
			qf.m_LastBuffer="Enter a custom message to send";
			string s=GetText (qf.m_LastBuffer, "Enter a string", String.Empty);
			if(s.Length > 0)
			{
				SendKeys(s + "\r\n");
			}
		}
		
		/// <summary>
		/// Each keypad button sends its single character with no line ending.
		/// </summary>
		protected virtual void OnButton1Clicked (object sender, System.EventArgs e)
		{
			SendKeys("1");
		}
		
		protected virtual void OnButton2Clicked (object sender, System.EventArgs e)
		{
			SendKeys("2");
		}
		
		protected virtual void OnButton3Clicked (object sender, System.EventArgs e)
		{
			SendKeys("3");
		}
		
		protected virtual void OnButton4Clicked (object sender, System.EventArgs e)
		{
			SendKeys("4");
		}
		
		protected virtual void OnButton5Clicked (object sender, System.EventArgs e)
		{
			SendKeys("5");
		}
		
		protected virtual void OnButton6Clicked (object sender, System.EventArgs e)
		{
			SendKeys("6");
		}
		
		protected virtual void OnButton7Clicked (object sender, System.EventArgs e)
		{
			SendKeys("7");
		}
		
		protected virtual void OnButton8Clicked (object sender, System.EventArgs e)
		{
			SendKeys("8");
		}
		
		protected virtual void OnButton9Clicked (object sender, System.EventArgs e)
		{
			SendKeys("9");
		}
		
		protected virtual void OnButtonStarClicked (object sender, System.EventArgs e)
		{
			SendKeys("*");
		}
		
		protected virtual void OnButtonZeroClicked (object sender, System.EventArgs e)
		{
			SendKeys("0");
		}
		
		protected virtual void OnButtonPoundClicked (object sender, System.EventArgs e)
		{
			SendKeys("#");
		}
		
		protected virtual void OnButtonF1Clicked (object sender, System.EventArgs e)
		{
		}
		
		protected virtual void OnButtonF2Clicked (object sender, System.EventArgs e)
		{
		}
		
		protected virtual void OnButtonF3Clicked (object sender, System.EventArgs e)
		{
		}
		
		protected virtual void OnButtonF4Clicked (object sender, System.EventArgs e)
		{
		}
		
		/// <summary>
		/// Opens the chosen file, resets the character count, enters UploadMode directly and sends
		/// '=' with CR LF, after which the upload states in ReadThread take over. The stream stays
		/// open until UploadFile reaches its end. Cancel leaves the state unchanged.
		/// </summary>
		protected virtual void OnFirmwareUploadActionActivated (object sender, System.EventArgs e)
		{
            FileChooserDialog fc=
                new FileChooserDialog("Select the file to upload", this, FileChooserAction.Open, 
                                      "Cancel", ResponseType.Cancel, "Open", ResponseType.Accept);
            
            if (fc.Run() == (int)ResponseType.Accept)
            {
                m_UploadStream = new StreamReader(fc.Filename);
                m_UploadCount = 0;
                qf.m_System_State = SystemState.UploadMode;
                SendKeys("=\r\n");
            }
            fc.Destroy();
		}
		
		
		
		/// <summary>
		/// Runs on a thread-pool thread every 100 ms and only sets the flag. MyIdleHandler does the
		/// actual redraw on the GTK thread.
		/// </summary>
		public void floorplantimertick (object stateInfo)
	 	{
			qf.m_redraw=true;
		}
		
		/// <summary>
		/// Advances each sensor's animation and queues redraws of the areas it affects, leaving the
		/// painting to the expose handler. A radar or outline sensor with no alert and RADIUS 0
		/// that is still Active is marked inactive and redrawn once. Since the expose handler skips
		/// inactive sensors, that redraw leaves only the background.
		/// </summary>
		protected void updatefloorplangraphic()
		{
			// Queue redraws of the floorplan regions belonging to active sensors

			int origheight=qf.m_floorplanpixbuf.Height;
			// Configured coordinates are in floor-plan image pixels, and these factors scale them
			// to the drawing area. m_layout_rectangle is set only by the expose handler, so both
			// factors are 0 until the first expose.
			int origwidth=qf.m_floorplanpixbuf.Width;
			
			int currwidth=0;
			int currheight=0;
			double scalex=2.0;
			double scaley=2.0;
			
			currheight=m_layout_rectangle.Height;
			currwidth=m_layout_rectangle.Width;			
			
			scalex=(double)currwidth / origwidth;
			scaley=(double)currheight / origheight;
			
			int height;
			bool redraw=false;
			int width;
			for(int i=0;i < qf.m_floorplansensors.Count;i++)
			{
				Sensor s=qf.m_floorplansensors[i];
				int duration=s.AlertDuration;
				// Radar RADIUS grows by 5 per tick up to 50, then wraps to 0, so one sweep takes
				// 11 ticks.
				if(s.Layout=="radar")
				{
					if(duration > 0 | s.RADIUS > 0)
					{						
						s.RADIUS+=5;
						if(s.RADIUS > 50)
						{
							s.RADIUS=0;
						}							
					}
					else
					{
						if(s.Active)
						{
							redraw=true;
							s.Active=false;
						}
					}
		            // For example, at scale 0.5 on both axes, size is 25 + 10 = 35, and a 70 by 70
		            // area centred on the sensor is queued.
		            width =(int) (50 * scalex);
		            height =(int) (50 * scaley);
		            int size=Math.Max(width , height) + 10;
		            int x = (int)(s.Coords[0] * scalex);
		            int y2 = (int)(s.Coords[1] * scaley);
	                if(duration > 0 | redraw | s.RADIUS > 0)
	                {
	                	floorplandrawingarea.QueueDrawArea(x - size, y2 - size,size* 2, size* 2);
		            }
		            qf.m_floorplansensors[i]=s;
				}
				
				// Binary sensors queue a 94 by 9 strip at their scaled point on every tick,
				// whatever their alert state.
				if(s.Layout=="binary")
				{
					width=94;
					height=9;
					int x = (int)(s.Coords[0] * scalex);
					int y2 = (int)(s.Coords[1] * scaley);
					floorplandrawingarea.QueueDrawArea(x,y2,width,height);
		            qf.m_floorplansensors[i]=s;
				}
				
				// Outline RADIUS steps through 1 to 5 and then back to 0. Each redraw of an
				// outline invalidates the whole area.
				if(s.Layout=="outline")
				{
					if(duration > 0 | s.RADIUS > 0)
					{						
						s.RADIUS++;
						if(s.RADIUS > 5)
						{
							s.RADIUS=0;
						}							
					}
					else
					{
						if(s.Active)
						{
							redraw=true;
							s.Active=false;
						}
					}
					
					if(duration > 0 | redraw | s.RADIUS > 0)
	                {						
						floorplandrawingarea.QueueDrawArea(0,0,currwidth,currheight);
		            }
				}
			}
			// Clearing the flag means the next redraw waits for the next timer tick.
			qf.m_redraw=false;
		}
		
		/// <summary>
		/// Paints the floor plan. It copies the background of the invalidated area from a cached
		/// copy scaled to the current size, then draws each active sensor with a nonzero alert in
		/// red: an outline rectangle, concentric radar rings, or a row of binary squares.
		/// </summary>
		protected virtual void OnFloorplandrawingareaExposeEvent (object o, Gtk.ExposeEventArgs args)
		{
			// if we have nothing to draw then get out
			if(qf.m_floorplanpixbuf==null)
			{
				return;
			}
			
			int origheight=qf.m_floorplanpixbuf.Height;
			int origwidth=qf.m_floorplanpixbuf.Width;
			int currwidth=0;
			int currheight=0;
			double scalex=2.0;
			double scaley=2.0;
			
			// The first rectangle of the visible region is taken as the area size, and it is saved
			// so updatefloorplangraphic scales to the same size.
			m_layout_rectangle=floorplandrawingarea.GdkWindow.VisibleRegion.GetRectangles()[0];
			currheight=m_layout_rectangle.Height;
			currwidth=m_layout_rectangle.Width;
			scalex=(double)currwidth / origwidth;
			scaley=(double)currheight / origheight;
			Gdk.Rectangle invalidateregion=args.Event.Area;			
			
			// Save prescaled version if we don't have one to copy from.
			if(qf.m_prescaledfloorplanpixbuf==null)
			{
				qf.m_prescaledfloorplanpixbuf=qf.m_floorplanpixbuf.ScaleSimple(currwidth,currheight,Gdk.InterpType.Bilinear);
			}
			
			if(qf.m_prescaledfloorplanpixbuf!=null)
			{				
				// recreate the prescaled image if the size is different
				if(!(qf.m_prescaledfloorplanpixbuf.Width==currwidth) || !(qf.m_prescaledfloorplanpixbuf.Height==currheight))
				{
					// The background is rescaled from the original image only when the area size
					// changes, so ordinary exposes just copy pixels.
					qf.m_prescaledfloorplanpixbuf=qf.m_floorplanpixbuf.ScaleSimple(currwidth,currheight,Gdk.InterpType.Bilinear);
				}				
				// Copy the prescaled background of the invalidated area to the window
				qf.m_prescaledfloorplanpixbuf.RenderToDrawable(floorplandrawingarea.GdkWindow, Style.WhiteGC, invalidateregion.X,invalidateregion.Y,invalidateregion.X,invalidateregion.Y, invalidateregion.Width,invalidateregion.Height, Gdk.RgbDither.None, 0, 0);			

	            // Only the invalidated part of the background is copied, but the sensors are drawn
	            // in full, and the window clips them to the exposed area.
	            Gdk.Window win= args.Event.Window;
	            Gdk.GC gc = new Gdk.GC (win);
	            gc.RgbFgColor=new Gdk.Color(255,0,0); // red

	            // draw over it
				for(int i=0;i < qf.m_floorplansensors.Count;i++)
				{
					Sensor s=qf.m_floorplansensors[i];
					// Sensors with no alert, or already marked inactive, are skipped, so only the
					// background shows in their place.
					if(s.AlertDuration==0)
					{
						continue;
					}
					if(!s.Active)
					{
						continue;
					}
					
					if(s.Layout=="outline")
					{
						if(s.RADIUS > 0)
						{							
							gc.SetLineAttributes(3,Gdk.LineStyle.Solid,Gdk.CapStyle.Round,Gdk.JoinStyle.Round);
							
							// Coords 0 to 3 are left, top, right and bottom, and the rectangle is
							// traced clockwise from the top-left corner.
							win.DrawLine(gc,(int)(s.Coords[0] * scalex),(int)(s.Coords[1] * scaley),(int)(s.Coords[2] * scalex),(int)(s.Coords[1] * scaley));
							win.DrawLine(gc,(int)(s.Coords[2] * scalex),(int)(s.Coords[1] *scaley),(int)(s.Coords[2] * scalex),(int)(s.Coords[3] * scaley));
							win.DrawLine(gc,(int)(s.Coords[2] * scalex),(int)(s.Coords[3] *scaley),(int)(s.Coords[0] * scalex),(int)(s.Coords[3] * scaley));
							win.DrawLine(gc,(int)(s.Coords[0] * scalex),(int)(s.Coords[3] *scaley),(int)(s.Coords[0] * scalex),(int)(s.Coords[1] * scaley));								
						}
					}
		            else if(s.Layout=="radar")
		            {
						if(s.RADIUS > 0)
						{
				            gc.SetLineAttributes(2, LineStyle.Solid, CapStyle.Butt, JoinStyle.Round);
				
				            // Rings are drawn every 10 units up to RADIUS; for example, RADIUS 30
				            // draws diameters of 10, 20 and 30. Both axes use scalex, so the rings
				            // stay circular when the area is stretched.
				            for(int j = 10; j <= s.RADIUS; j += 10)
				            {				            	
				                win.DrawArc(gc, false,(int)(s.Coords[0] * scalex) - (int)(j * scalex / 2),(int)(s.Coords[1] * scaley) - (int)(j * scalex / 2),(int)(j * scalex), (int)(j * scalex),0,360 * 64);
				            }
						}
		            }
					else if(s.Layout=="binary")
		            {
						gc.SetLineAttributes(1, LineStyle.Solid, CapStyle.Round, JoinStyle.Round);
		            	// Data is the hex status set by the RFX, EXP and REL handlers. Bit j,
		            	// counted from the low end, fills square j, and squares are 8 pixels wide
		            	// and 11 pixels apart. For example, Data '5' with four squares fills
		            	// squares 0 and 2.
		            	UInt16 BinState=Convert.ToUInt16(s.Data,16);		            	
						int z;					
						int max=8;
						try
						{					
							if(s.Coords.Length > 2)
							{
								// A third coordinate, when present, replaces the default count of
								// 8 squares.
								max = Convert.ToUInt16(s.Coords[2]);
							}
						}
						catch
						{
						}						
						UInt16 n=1;
						for(int j=0; j < max; j++)
						{
							z=BinState & n;
							win.DrawRectangle(gc, z > 0, (int)(s.Coords[0] * scalex) + j * 11,(int)(s.Coords[1] *scaley), 8,8);																						
		                    BinState >>= 1;							
						}
					}
				}
			}
			        

        	args.RetVal = true;
		}

		/// <summary>
		/// Loads ad2usbgui.exe.config from beside the entry assembly and reports whether its
		/// appSettings holds an add element with this key. Every key it passes is printed to the
		/// console.
		/// </summary>
		public bool KeyExists(string strKey)
		{
			XmlDocument myDoc = new XmlDocument();
			// A null resolver stops the loader from fetching external DTDs or entities.
			myDoc.XmlResolver = null;
			string myPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(qf.m_exe.Location), "ad2usbgui.exe.config");				
			myDoc.Load(myPath);
			XmlNode node = myDoc.SelectSingleNode("configuration/appSettings");
			foreach (XmlNode childNode in node)
			{
				if (childNode.Name == "add")
				{
				    Console.WriteLine(childNode.Attributes["key"].Value);
					if (childNode.Attributes["key"].Value == strKey)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Writes one setting to mysettings.config beside the executable, creating that file with
		/// an appSettings root if it is missing. If creating it fails, the executable's own config
		/// file is edited instead. Every add element with the key gets the new value; if none
		/// exists, one is appended to the document's root element.
		/// </summary>
		public void UpdateConfigKey(string strKey, string newValue)
		{
			// Assume we need to update this value until we are pretty sure we are wrong.
			bool found=false;
			XmlDocument myDoc = new XmlDocument();
			myDoc.XmlResolver = null;
			string myPath;
			string mysetxPath=string.Empty;
			string myxPath;
			myPath=System.IO.Path.Combine(System.IO.Path.GetDirectoryName(qf.m_exe.Location), "mysettings.config");			
			myxPath=System.IO.Path.Combine(System.IO.Path.GetDirectoryName(qf.m_exe.Location), "ad2usbgui.exe.config");				
			
			// Load an exsiting config file.			
			if(File.Exists(myPath))
			{
				mysetxPath=myPath;
				myxPath="appSettings";				
			}
			else
			{
				// otherwise create a new one from scratch with appSettings as a root item and fall through normal processing
				try
				{				
					// The new file holds only the XML declaration and an empty appSettings
					// element, so the node lookup below finds it.
					XmlTextWriter xmlWriter = new XmlTextWriter(myPath,Encoding.UTF8);
					xmlWriter.Formatting=Formatting.Indented;
					xmlWriter.WriteProcessingInstruction("xml","version='1.0' encoding='UTF-8'");
					xmlWriter.WriteStartElement("appSettings");
					xmlWriter.Close();					
					mysetxPath=myPath;
					myxPath="appSettings";
				}
				catch
				{
					// We got an error so fall back onto working on the app.config file and fall through normal processing
					mysetxPath=myxPath;
					myxPath="configuration/appSettings";
				}
			}
			
			// open xml for updating
			myDoc.Load(mysetxPath);			
			XmlNode node = myDoc.SelectSingleNode(myxPath);
			foreach (XmlNode childNode in node)
			{
				if (childNode.Name == "add")
				{
					if (childNode.Attributes["key"].Value == strKey)
					{
						childNode.Attributes["value"].Value = newValue;
						found=true;
					}
				}
			}
			
			if(!found)
			{
				XmlElement elem=myDoc.CreateElement("add");
				XmlAttribute keyattribute= myDoc.CreateAttribute("key");
				XmlAttribute valueattribute=myDoc.CreateAttribute("value");
				keyattribute.Value=strKey;
				valueattribute.Value=newValue;
				elem.Attributes.Append(keyattribute);
				elem.Attributes.Append(valueattribute);
				myDoc.DocumentElement.AppendChild(elem);
			}

			myDoc.Save(mysetxPath);	
		}

		/// <summary>
		/// Closes the log file, ignoring any errors, and then quits the main loop. This path does
		/// not close the serial port or run qf's destroy processing, both of which the window close
		/// handler does.
		/// </summary>
		protected virtual void OnExitActionActivated (object sender, System.EventArgs e)
		{
			// Flush log file prior to exit.
			if(m_LogStream!=null)
			{
				try
				{
					m_LogStream.Close();
				}
				catch
				{
				}
			}
			
			Gtk.Application.Quit();
		}
		
		/// <summary>
		/// Runs the Configure dialog modally with the shared qf.
		/// </summary>
		protected virtual void OnConfigureActionActivated (object sender, System.EventArgs e)
		{
			Configure cw=new Configure(qf);
			cw.Modal=true;
			cw.Run();
		}

		protected virtual void OnInfoActionActivated (object sender, System.EventArgs e)
		{
			About about=new About(qf);
			about.Modal=true;
			about.Run();
		}

		/// <summary>
		/// Creates one keypad key and attaches it to its cell of tablekeypad.
		/// </summary>
		Gtk.Button AddKeypadButton(string name, string label, uint row, uint column)
		{
			Gtk.Button button = new Gtk.Button();
			button.WidthRequest = 40;
			button.CanFocus = true;
			button.Name = name;
			button.Label = label;
			this.tablekeypad.Add(button);
			// The table child properties place the button in one cell, counting rows and columns
			// from 0. For example, row 3 column 1 is the zero key.
			Gtk.Table.TableChild child = ((Gtk.Table.TableChild)(this.tablekeypad[button]));
			child.TopAttach = row;
			child.BottomAttach = row + 1;
			child.LeftAttach = column;
			child.RightAttach = column + 1;
			return button;
		}

		/// <summary>
		/// Creates every widget and action, lays them out, shows the window and connects the event
		/// handlers. Images here are loaded straight from embedded resources rather than through
		/// the image cache. Initialize later replaces the title and size.
		/// </summary>
		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			// Actions
			this.UIManager = new Gtk.UIManager();
			Gtk.ActionGroup w1 = new Gtk.ActionGroup("Default");
			this.SystemAction = new Gtk.Action("SystemAction", Mono.Unix.Catalog.GetString("_System"), null, null);
			this.SystemAction.ShortLabel = Mono.Unix.Catalog.GetString("System");
			// The System menu stays hidden until the Ready state makes it visible, so the menu
			// cannot be used during startup.
			this.SystemAction.Visible = false;
			w1.Add(this.SystemAction, null);
			this.harddiskAction = new Gtk.Action("harddiskAction", Mono.Unix.Catalog.GetString("Firmware Upload"), null, "gtk-harddisk");
			this.harddiskAction.ShortLabel = Mono.Unix.Catalog.GetString("Firmware _Upload");
			w1.Add(this.harddiskAction, null);
			this.HelpAction = new Gtk.Action("HelpAction", Mono.Unix.Catalog.GetString("_Help"), null, null);
			this.HelpAction.ShortLabel = Mono.Unix.Catalog.GetString("Help");
			w1.Add(this.HelpAction, null);
			this.infoAction = new Gtk.Action("infoAction", Mono.Unix.Catalog.GetString("About"), null, "gtk-info");
			this.infoAction.ShortLabel = Mono.Unix.Catalog.GetString("About");
			w1.Add(this.infoAction, null);
			this.ExitAction = new Gtk.Action("ExitAction", Mono.Unix.Catalog.GetString("_Exit"), null, "gtk-close");
			this.ExitAction.ShortLabel = Mono.Unix.Catalog.GetString("_Exit");
			w1.Add(this.ExitAction, null);
			this.preferencesAction = new Gtk.Action("preferencesAction", Mono.Unix.Catalog.GetString("Configure"), null, "gtk-preferences");
			this.preferencesAction.ShortLabel = Mono.Unix.Catalog.GetString("Configure");
			w1.Add(this.preferencesAction, null);
			this.asdfAction = new Gtk.Action("asdfAction", Mono.Unix.Catalog.GetString("asdf"), null, null);
			this.asdfAction.ShortLabel = Mono.Unix.Catalog.GetString("asdf");
			w1.Add(this.asdfAction, null);
			this.UIManager.InsertActionGroup(w1, 0);
			this.AddAccelGroup(this.UIManager.AccelGroup);
			this.Name = "ad2usbgui.MainWindow";
			this.Title = Mono.Unix.Catalog.GetString("AD2USB Virtual Keypad  V2.1");
			this.Icon = Gdk.Pixbuf.LoadFromResource("BrileRel.ico");
			this.WindowPosition = Gtk.WindowPosition.Center;
			this.BorderWidth = ((uint)(1));
			// Container child ad2usbgui.MainWindow
			this.vpaned = new Gtk.VPaned();
			this.vpaned.Name = "vpaned";
			this.vpaned.Position = 123;
			// Container child vpaned
			this.hbox4 = new Gtk.HBox();
			this.hbox4.Name = "hbox4";
			this.hbox4.Spacing = 6;
			// Container child hbox4
			this.vbox2 = new Gtk.VBox();
			this.vbox2.HeightRequest = 1;
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			// Container child vbox2
			this.hbox5 = new Gtk.HBox();
			this.hbox5.Name = "hbox5";
			this.hbox5.Spacing = 6;
			// Container child hbox5
			this.UIManager.AddUiFromString("<ui><menubar name='menubar'><menu name='SystemAction' action='SystemAction'><menuitem name='infoAction' action='infoAction'/><menuitem name='harddiskAction' action='harddiskAction'/><menuitem name='preferencesAction' action='preferencesAction'/><menuitem name='ExitAction' action='ExitAction'/></menu></menubar></ui>");
			// The constructor's macOS branch looks up menu items by the paths in this UI string,
			// so the names used there must stay in step with it.
			this.menubar = ((Gtk.MenuBar)(this.UIManager.GetWidget("/menubar")));
			this.menubar.Name = "menubar";
			this.hbox5.Add(this.menubar);
			Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.hbox5[this.menubar]));
			w2.Position = 0;
			w2.Expand = false;
			w2.Fill = false;
			// Container child hbox5
			this.lblStatus = new Gtk.Label();
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.LabelProp = Mono.Unix.Catalog.GetString("Initializing");
			this.lblStatus.Justify = Gtk.Justification.Right;
			this.hbox5.Add(this.lblStatus);
			Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.hbox5[this.lblStatus]));
			w3.Position = 1;
			// Container child hbox5
			this.imgLed1 = new Gtk.Image();
			this.imgLed1.TooltipMarkup = "Ready Indicator";
			this.imgLed1.Name = "imgLed1";
			this.imgLed1.Pixbuf = Gdk.Pixbuf.LoadFromResource("led-off.png");
			this.hbox5.Add(this.imgLed1);
			Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.hbox5[this.imgLed1]));
			w4.Position = 2;
			w4.Expand = false;
			w4.Fill = false;
			// Container child hbox5
			this.imgLed2 = new Gtk.Image();
			this.imgLed2.TooltipMarkup = "Armed Indicator";
			this.imgLed2.Name = "imgLed2";
			this.imgLed2.Xpad = 5;
			this.imgLed2.Ypad = 5;
			this.imgLed2.Pixbuf = Gdk.Pixbuf.LoadFromResource("led-off.png");
			this.hbox5.Add(this.imgLed2);
			Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(this.hbox5[this.imgLed2]));
			w5.Position = 3;
			w5.Expand = false;
			w5.Fill = false;
			this.vbox2.Add(this.hbox5);
			Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.vbox2[this.hbox5]));
			w6.Position = 0;
			w6.Expand = false;
			w6.Fill = false;
			// Container child vbox2
			this.lcd_hbox = new Gtk.HBox();
			this.lcd_hbox.Name = "lcd_hbox";
			// Container child lcd_hbox
			this.lcd_left_da = new Gtk.DrawingArea();
			this.lcd_left_da.Name = "lcd_left_da";
			this.lcd_hbox.Add(this.lcd_left_da);
			Gtk.Box.BoxChild w7 = ((Gtk.Box.BoxChild)(this.lcd_hbox[this.lcd_left_da]));
			w7.Position = 0;
			// Container child lcd_hbox
			this.mylcd = new MyLCDDisplay.MyLCD();
			this.mylcd.Events = Gdk.EventMask.ButtonPressMask;
			this.mylcd.Name = "mylcd";
			this.lcd_hbox.Add(this.mylcd);
			Gtk.Box.BoxChild w8 = ((Gtk.Box.BoxChild)(this.lcd_hbox[this.mylcd]));
			w8.Position = 1;
			// Container child lcd_hbox
			this.lcd_right_da = new Gtk.DrawingArea();
			this.lcd_right_da.Name = "lcd_right_da";
			this.lcd_hbox.Add(this.lcd_right_da);
			Gtk.Box.BoxChild w9 = ((Gtk.Box.BoxChild)(this.lcd_hbox[this.lcd_right_da]));
			w9.Position = 2;
			this.vbox2.Add(this.lcd_hbox);
			Gtk.Box.BoxChild w10 = ((Gtk.Box.BoxChild)(this.vbox2[this.lcd_hbox]));
			w10.Position = 1;
			this.hbox4.Add(this.vbox2);
			Gtk.Box.BoxChild w11 = ((Gtk.Box.BoxChild)(this.hbox4[this.vbox2]));
			w11.Position = 0;
			// Container child hbox4
			this.tablekeypad = new Gtk.Table(((uint)(4)), ((uint)(3)), true);
			this.tablekeypad.Name = "tablekeypad";
			this.button1 = this.AddKeypadButton("button1", "1", 0, 0);
			this.button2 = this.AddKeypadButton("button2", "2", 0, 1);
			this.button3 = this.AddKeypadButton("button3", "3", 0, 2);
			this.button4 = this.AddKeypadButton("button4", "4", 1, 0);
			this.button5 = this.AddKeypadButton("button5", "5", 1, 1);
			this.button6 = this.AddKeypadButton("button6", "6", 1, 2);
			this.button7 = this.AddKeypadButton("button7", "7", 2, 0);
			this.button8 = this.AddKeypadButton("button8", "8", 2, 1);
			this.button9 = this.AddKeypadButton("button9", "9", 2, 2);
			this.buttonStar = this.AddKeypadButton("buttonStar", "*", 3, 0);
			this.buttonZero = this.AddKeypadButton("buttonZero", "0", 3, 1);
			this.buttonPound = this.AddKeypadButton("buttonPound", "#", 3, 2);
			this.hbox4.Add(this.tablekeypad);
			Gtk.Box.BoxChild wk = ((Gtk.Box.BoxChild)(this.hbox4[this.tablekeypad]));
			wk.Position = 1;
			wk.Expand = false;
			wk.Fill = false;
			this.vpaned.Add(this.hbox4);
			Gtk.Paned.PanedChild w12 = ((Gtk.Paned.PanedChild)(this.vpaned[this.hbox4]));
			w12.Resize = false;
			// Container child vpaned
			this.notebook1 = new Gtk.Notebook();
			this.notebook1.CanFocus = true;
			this.notebook1.Name = "notebook1";
			this.notebook1.CurrentPage = 0;
			this.notebook1.ShowBorder = false;
			// Container child notebook1
			this.hpaned1 = new Gtk.HPaned();
			this.hpaned1.CanFocus = true;
			this.hpaned1.Name = "hpaned1";
			this.hpaned1.Position = 62;
			// Container child hpaned1
			this.vbuttonbox1 = new Gtk.VButtonBox();
			this.vbuttonbox1.Name = "vbuttonbox1";
			this.vbuttonbox1.LayoutStyle = Gtk.ButtonBoxStyle.Start;
			// Container child vbuttonbox1
			this.buttonReset = new Gtk.Button();
			this.buttonReset.TooltipMarkup = "Restart the AD2USB device.";
			this.buttonReset.HeightRequest = 40;
			this.buttonReset.CanFocus = true;
			this.buttonReset.Name = "buttonReset";
			this.buttonReset.UseUnderline = true;
			this.buttonReset.Label = Mono.Unix.Catalog.GetString("Restart\nAd2usb");
			this.vbuttonbox1.Add(this.buttonReset);
			Gtk.ButtonBox.ButtonBoxChild w13 = ((Gtk.ButtonBox.ButtonBoxChild)(this.vbuttonbox1[this.buttonReset]));
			w13.Expand = false;
			w13.Fill = false;
			// Container child vbuttonbox1
			this.buttonCustom = new Gtk.Button();
			this.buttonCustom.TooltipMarkup = "Send a custom message to the AD2USB device. Example L171 to fault zone 17 on a zone expander we are emulating.";
			this.buttonCustom.CanFocus = true;
			this.buttonCustom.Name = "buttonCustom";
			this.buttonCustom.UseUnderline = true;
			this.buttonCustom.Label = Mono.Unix.Catalog.GetString("Custom\nCommand");
			this.vbuttonbox1.Add(this.buttonCustom);
			Gtk.ButtonBox.ButtonBoxChild w14 = ((Gtk.ButtonBox.ButtonBoxChild)(this.vbuttonbox1[this.buttonCustom]));
			w14.Position = 1;
			w14.Expand = false;
			w14.Fill = false;
			this.hpaned1.Add(this.vbuttonbox1);
			Gtk.Paned.PanedChild w15 = ((Gtk.Paned.PanedChild)(this.hpaned1[this.vbuttonbox1]));
			w15.Resize = false;
			// Container child hpaned1
			this.GtkScrolledWindow = new Gtk.ScrolledWindow();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
			// Container child GtkScrolledWindow
			this.txtLog = new Gtk.TextView();
			this.txtLog.CanFocus = true;
			this.txtLog.Name = "txtLog";
			this.GtkScrolledWindow.Add(this.txtLog);
			this.hpaned1.Add(this.GtkScrolledWindow);
			this.notebook1.Add(this.hpaned1);
			// Notebook tab
			this.vboxlogtab = new Gtk.VBox();
			this.vboxlogtab.Name = "vboxlogtab";
			// Container child vboxlogtab
			this.imgLogIcon = new Gtk.Image();
			this.imgLogIcon.Name = "imgLogIcon";
			this.imgLogIcon.Pixbuf = Gdk.Pixbuf.LoadFromResource("ad2usbgui.resources.log-icon.png");
			this.vboxlogtab.Add(this.imgLogIcon);
			Gtk.Box.BoxChild w18 = ((Gtk.Box.BoxChild)(this.vboxlogtab[this.imgLogIcon]));
			w18.Position = 0;
			// Container child vboxlogtab
			this.labellogtab = new Gtk.Label();
			this.labellogtab.TooltipMarkup = "Log Window";
			this.labellogtab.WidthRequest = 80;
			this.labellogtab.Name = "labellogtab";
			this.labellogtab.LabelProp = Mono.Unix.Catalog.GetString("Log");
			this.vboxlogtab.Add(this.labellogtab);
			Gtk.Box.BoxChild w19 = ((Gtk.Box.BoxChild)(this.vboxlogtab[this.labellogtab]));
			w19.Position = 1;
			this.notebook1.SetTabLabel(this.hpaned1, this.vboxlogtab);
			this.vboxlogtab.ShowAll();
			// Container child notebook1
			this.hbox3 = new Gtk.HBox();
			this.hbox3.Name = "hbox3";
			this.hbox3.Spacing = 6;
			// Container child hbox3
			this.hpaned3 = new Gtk.HBox();
			this.hpaned3.Name = "hpaned3";
			this.hpaned3.Spacing = 6;
			// Container child hpaned3
			this.fixed2 = new Gtk.Fixed();
			this.fixed2.WidthRequest = 50;
			this.fixed2.Name = "fixed2";
			this.fixed2.HasWindow = false;
			// Container child fixed2
			this.vbuttonbox2 = new Gtk.VButtonBox();
			this.vbuttonbox2.Name = "vbuttonbox2";
			this.fixed2.Add(this.vbuttonbox2);
			Gtk.Fixed.FixedChild w20 = ((Gtk.Fixed.FixedChild)(this.fixed2[this.vbuttonbox2]));
			w20.X = -36;
			w20.Y = 73;
			this.hpaned3.Add(this.fixed2);
			Gtk.Box.BoxChild w21 = ((Gtk.Box.BoxChild)(this.hpaned3[this.fixed2]));
			w21.Position = 0;
			w21.Expand = false;
			// Container child hpaned3
			this.floorplandrawingarea = new Gtk.DrawingArea();
			this.floorplandrawingarea.Name = "floorplandrawingarea";
			this.hpaned3.Add(this.floorplandrawingarea);
			Gtk.Box.BoxChild w22 = ((Gtk.Box.BoxChild)(this.hpaned3[this.floorplandrawingarea]));
			w22.Position = 1;
			this.hbox3.Add(this.hpaned3);
			Gtk.Box.BoxChild w23 = ((Gtk.Box.BoxChild)(this.hbox3[this.hpaned3]));
			w23.Position = 0;
			this.notebook1.Add(this.hbox3);
			Gtk.Notebook.NotebookChild w24 = ((Gtk.Notebook.NotebookChild)(this.notebook1[this.hbox3]));
			w24.Position = 1;
			// Notebook tab
			this.vboxlayouttab = new Gtk.VBox();
			this.vboxlayouttab.Name = "vboxlayouttab";
			// Container child vboxlayouttab
			this.imgLayoutIcon = new Gtk.Image();
			this.imgLayoutIcon.Name = "imgLayoutIcon";
			this.imgLayoutIcon.Pixbuf = Gdk.Pixbuf.LoadFromResource("ad2usbgui.resources.layout-icon.png");
			this.vboxlayouttab.Add(this.imgLayoutIcon);
			Gtk.Box.BoxChild w25 = ((Gtk.Box.BoxChild)(this.vboxlayouttab[this.imgLayoutIcon]));
			w25.Position = 0;
			// Container child vboxlayouttab
			this.labellayouttab = new Gtk.Label();
			this.labellayouttab.TooltipMarkup = "Visual floorplan view of the system.";
			this.labellayouttab.WidthRequest = 80;
			this.labellayouttab.Name = "labellayouttab";
			this.labellayouttab.LabelProp = Mono.Unix.Catalog.GetString("Layout");
			this.vboxlayouttab.Add(this.labellayouttab);
			Gtk.Box.BoxChild w26 = ((Gtk.Box.BoxChild)(this.vboxlayouttab[this.labellayouttab]));
			w26.Position = 1;
			this.notebook1.SetTabLabel(this.hbox3, this.vboxlayouttab);
			this.vboxlayouttab.ShowAll();
			// Container child notebook1
			this.GtkScrolledWindow1 = new Gtk.ScrolledWindow();
			this.GtkScrolledWindow1.Name = "GtkScrolledWindow1";
			this.GtkScrolledWindow1.ShadowType = Gtk.ShadowType.In;
			// Container child GtkScrolledWindow1
			this.RFTreeView = new Gtk.TreeView();
			this.RFTreeView.CanFocus = true;
			this.RFTreeView.Name = "RFTreeView";
			this.GtkScrolledWindow1.Add(this.RFTreeView);
			this.notebook1.Add(this.GtkScrolledWindow1);
			Gtk.Notebook.NotebookChild w27 = ((Gtk.Notebook.NotebookChild)(this.notebook1[this.GtkScrolledWindow1]));
			w27.Position = 2;
			// Notebook tab
			this.vboxitemstab = new Gtk.VBox();
			this.vboxitemstab.Name = "vboxitemstab";
			// Container child vboxitemstab
			this.imgItemsIcon = new Gtk.Image();
			this.imgItemsIcon.Name = "imgItemsIcon";
			this.imgItemsIcon.Pixbuf = Gdk.Pixbuf.LoadFromResource("ad2usbgui.resources.items-icon.png");
			this.vboxitemstab.Add(this.imgItemsIcon);
			Gtk.Box.BoxChild w28 = ((Gtk.Box.BoxChild)(this.vboxitemstab[this.imgItemsIcon]));
			w28.Position = 0;
			// Container child vboxitemstab
			this.label4 = new Gtk.Label();
			this.label4.TooltipMarkup = "System Sensors and Devices";
			this.label4.WidthRequest = 80;
			this.label4.Name = "label4";
			this.label4.LabelProp = Mono.Unix.Catalog.GetString("Items");
			this.vboxitemstab.Add(this.label4);
			Gtk.Box.BoxChild w29 = ((Gtk.Box.BoxChild)(this.vboxitemstab[this.label4]));
			w29.Position = 1;
			this.notebook1.SetTabLabel(this.GtkScrolledWindow1, this.vboxitemstab);
			this.vboxitemstab.ShowAll();
			this.vpaned.Add(this.notebook1);
			this.Add(this.vpaned);
			if ((this.Child != null))
			{
				this.Child.ShowAll();
			}
			// These defaults apply first. Initialize later sets a size request from the
			// configuration and may maximize the window.
			this.DefaultWidth = 612;
			this.DefaultHeight = 537;
			this.Show();
			// The delete handler is connected here, so closing the window always runs
			// OnDeleteEvent's shutdown steps.
			this.DeleteEvent += new Gtk.DeleteEventHandler(this.OnDeleteEvent);
			this.Realized += new System.EventHandler(this.OnRealized);
			this.harddiskAction.Activated += new System.EventHandler(this.OnFirmwareUploadActionActivated);
			this.infoAction.Activated += new System.EventHandler(this.OnInfoActionActivated);
			this.ExitAction.Activated += new System.EventHandler(this.OnExitActionActivated);
			this.preferencesAction.Activated += new System.EventHandler(this.OnConfigureActionActivated);
			this.buttonReset.Clicked += new System.EventHandler(this.OnButtonResetClicked);
			this.buttonCustom.Clicked += new System.EventHandler(this.OnButtonCustomClicked);
			this.button1.Clicked += new System.EventHandler(this.OnButton1Clicked);
			this.button2.Clicked += new System.EventHandler(this.OnButton2Clicked);
			this.button3.Clicked += new System.EventHandler(this.OnButton3Clicked);
			this.button4.Clicked += new System.EventHandler(this.OnButton4Clicked);
			this.button5.Clicked += new System.EventHandler(this.OnButton5Clicked);
			this.button6.Clicked += new System.EventHandler(this.OnButton6Clicked);
			this.button7.Clicked += new System.EventHandler(this.OnButton7Clicked);
			this.button8.Clicked += new System.EventHandler(this.OnButton8Clicked);
			this.button9.Clicked += new System.EventHandler(this.OnButton9Clicked);
			this.buttonStar.Clicked += new System.EventHandler(this.OnButtonStarClicked);
			this.buttonZero.Clicked += new System.EventHandler(this.OnButtonZeroClicked);
			this.buttonPound.Clicked += new System.EventHandler(this.OnButtonPoundClicked);
			this.floorplandrawingarea.ExposeEvent += new Gtk.ExposeEventHandler(this.OnFloorplandrawingareaExposeEvent);
		}
	}
}
