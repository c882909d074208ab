/*
 * Shared application context: one object holding the main window, configuration, serial and socket
 * connections, floorplan images and sensors, message buffers, and the delegates and events that
 * modules use to reach each other. Each Process method raises its matching event and does nothing
 * when no handler is subscribed.
 */
using Gdk;
using Gtk;
using Cairo;
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Net.Sockets;
using MyLCDDisplay;

namespace ad2usbgui
{
  public class cQuantumFoam
  {
    public SystemState m_System_State;
    public long m_System_State_Sleep_Time;
    public DateTime m_System_State_Sleep_Start = DateTime.Now;
    public bool m_System_State_First_Time = true;
    public MainWindow m_MainWindow;
    public AD2USBConfig m_configmanager;
    public Sensor m_Sensors;
    public Notebook m_notebook;
    public TreeView m_RFTreeView;
    /// <summary>
    /// Two-digit year, month and day, followed by 24-hour hours, minutes and seconds.
    /// </summary>
    public string rftab_date_format = "yy/MM/dd HH:mm:ss";
    public Assembly m_exe;
    public Message m_Message = new Message();
    public bool m_Buffer_Ready;
    public Pixbuf m_floorplanpixbuf;
    public Pixbuf m_prescaledfloorplanpixbuf;
    public List<Sensor> m_floorplansensors = new List<Sensor>();
    public string m_ad2usbVersionString;
    public string m_ad2usbConfigString;
    /// <summary>
    /// These start empty rather than null, so string operations on them work before a path is
    /// assigned.
    /// </summary>
    public string m_resourcePath = String.Empty;
    public string m_extra_resourcePath = String.Empty;
    /// <summary>
    /// Shared object for lock statements; every thread that touches shared state must lock this
    /// same instance for the lock to exclude the others.
    /// </summary>
    public object m_thread_lock = new object();
    public string m_Buffer = String.Empty;
    public string m_LastBuffer = String.Empty;
    public bool m_redraw;
    public Config m_Config = new Config();
    public Dictionary<string, Pixbuf> m_pixbufDict = new Dictionary<string, Pixbuf>();
    public SerialPort m_SerialPort;
    public bool m_CommunicationActive;
    public PanelState m_Panel_State;
    public long m_LastSendTime;
    public TcpServer m_socketserver;
    public SocketClient m_socketclient;
    public ArrayList modules = new ArrayList();
    /// <summary>
    /// Unlike the events below, these public delegate fields can be invoked or replaced by any code
    /// holding this object.
    /// </summary>
    public InjectMessageDelegate InjectMessage;
    public InsertTextViewDelegate InsertTextView;
    public SendKeysDelegate SendKeys;
    public UpdateConfigKeyDelegate UpdateConfigKey;
    public ProcessRFXMessageDelegate ProcessRFXMessage;
    public ProcessRELMessageDelegate ProcessRELMessage;
    public ProcessEXPMessageDelegate ProcessEXPMessage;
    public ProcessLRRMessageDelegate ProcessLRRMessage;
    public ProcessKPEMessageDelegate ProcessKPEMessage;
    public ReadConfigDelegate ReadConfig;
    public MyLCD LCDdisplay;
    public GetImageFromCacheDeligate GetImageFromCache;
    /// <summary>
    /// Events can only be raised from inside this class, which is why the Process methods below
    /// exist.
    /// </summary>
    public event MessageReceivedHandler MessageReceived;
    public event MessageAlphaParsedHandler AlphaMessageParsed;
    public event IdleLoopHandler IdleLoop;
    public event OnDestroyHandler OnDestroy;
    public event ItemsListChangedHandler ItemsListChanged;

    public void ProcessOnMessage(String message)
    {
      // The null check skips raising when no handler is subscribed, since invoking a null delegate
      // would throw NullReferenceException.
      if (MessageReceived != null)
        MessageReceived(message);
    }

    public void ProcessOnAlphaMessageParsed(Message message)
    {
      if (AlphaMessageParsed != null)
        AlphaMessageParsed(message);
    }

    public void ProcessIdleLoop()
    {
      if (IdleLoop != null)
        IdleLoop();
    }

    public void ProcessItemsListChanged(TreeIter iter)
    {
      if (ItemsListChanged != null)
        ItemsListChanged(iter);
    }
    public void ProcessOnDestroy()
    {
      if (OnDestroy != null)
        OnDestroy();
    }
  }
}
