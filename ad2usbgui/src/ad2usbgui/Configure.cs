/*
 * Builds and runs the modal configuration dialog: it fills the widgets from the shared
 * cQuantumFoam settings, and on OK writes every setting back both to the in-memory m_Config object
 * and through UpdateConfigKey. A third page talks to the attached AD2USB through SendKeys, with
 * device replies arriving at myMessageRecieved by way of the MessageReceived event. Those replies
 * either carry a complete "!CONFIG>" line that is parsed as ampersand-separated name=value pairs,
 * or are "!>" prompts. A prompt is answered from the widgets when uploading and copied into the
 * widgets when reading. The m_SavingAD2USBConfig flag chooses between those two modes; the upload
 * button sets it and a "Reading configuration" message clears it. Build must run before anything
 * touches a widget field, because Build creates every one of them.
 */
using System;
using Gtk; 
using ad2usbgui.api;

namespace ad2usbgui {

    /// <summary>
    /// A Gtk.Dialog whose widget fields are all created in Build and laid out by the static
    /// Create*, AttachToTable and PackInBox helpers at the end of the class.
    /// </summary>
    public class Configure : Gtk.Dialog {
        
        /// <summary>
        /// Shared application object. The dialog reads configuration from it, writes configuration
        /// back through it, sends keystrokes to the device with it, and inspects its m_Buffer when
        /// device messages arrive.
        /// </summary>
        cQuantumFoam myqf;
        /// <summary>
        /// Holds the most recent message that was neither a "!&gt;" prompt; it is only assigned in
        /// myMessageRecieved.
        /// </summary>
        string m_note;
        /// <summary>
        /// Selects how myMessageRecieved treats "!&gt;" prompts: true answers each prompt from the
        /// current widget states, false copies the value shown in the prompt into the widgets. It
        /// starts false, is set by the upload button, and is cleared when a message contains
        /// "Reading configuration".
        /// </summary>
        bool m_SavingAD2USBConfig;

        /// <summary>
        /// Widget fields in page order: the serial and socket page, the general settings page, the
        /// AD2USB setup page, then the dialog buttons. All of them are null until Build assigns
        /// them.
        /// </summary>
        Gtk.Notebook notebook2;
        Gtk.VBox vbox3;
        Gtk.Table table1;
        Gtk.HSeparator hseparator1;
        Gtk.HSeparator hseparator2;
        Gtk.HSeparator hseparator3;
        Gtk.HSeparator hseparator4;
        Gtk.Label label10;
        Gtk.Label label11;
        Gtk.Label label12;
        Gtk.Label label3;
        Gtk.Label label4;
        Gtk.Label label41;
        Gtk.Label label5;
        Gtk.Label label6;
        Gtk.Label label7;
        Gtk.Label label8;
        Gtk.Label label9;
        /// <summary>
        /// A text combo box whose index carries meaning: 0 is 115200, 1 is 19200, and 2 is an extra
        /// rate appended by the constructor when the configured rate is neither of those.
        /// </summary>
        Gtk.ComboBox SerialPortBaud;
        Gtk.CheckButton SerialPortEnable;
        Gtk.ComboBoxEntry SerialPortName;
        Gtk.CheckButton SocketClientEnabled;
        Gtk.ComboBoxEntry SocketClientHost;
        Gtk.SpinButton SocketClientPort;
        Gtk.CheckButton SocketClientSecure;
        Gtk.CheckButton SocketServerEnabled;
        Gtk.ComboBoxEntry SocketServerHost;
        Gtk.SpinButton SocketServerPort;
        Gtk.CheckButton SocketServerSecure;
        Gtk.Label ConfigSerial;
        Gtk.VBox vbox4;
        Gtk.Table table2;
        Gtk.CheckButton ConfirmFunctionKeys;
        Gtk.SpinButton DefaultWindowHeight;
        Gtk.SpinButton DefaultWindowWidth;
        Gtk.HBox hbox2;
        Gtk.SpinButton KeypadAddressMask;
        Gtk.Button BuildMask;
        Gtk.HSeparator hseparator5;
        Gtk.HSeparator hseparator6;
        Gtk.CheckButton IgnoreUnknownRF;
        Gtk.Label label14;
        Gtk.Label label15;
        Gtk.Label label17;
        Gtk.Label label18;
        Gtk.Label label19;
        Gtk.Label label20;
        Gtk.Label label24;
        Gtk.Label label25;
        Gtk.Label label26;
        Gtk.Label label27;
        Gtk.Label label34;
        Gtk.Label label38;
        Gtk.ColorButton LCDBackgroundColor;
        Gtk.ColorButton LCDCharBackgroundColor;
        Gtk.ColorButton LCDCharForgroundColor;
        Gtk.Entry LogFileName;
        Gtk.SpinButton LogFontSize;
        Gtk.SpinButton LogHistoryLength;
        Gtk.CheckButton MaxamizeWindow;
        Gtk.Button RestoreDefaultButton;
        Gtk.Label label13;
        Gtk.VBox vbox5;
        Gtk.VBox vbox2;
        Gtk.Label label23;
        Gtk.Button buttonreadad2usbsettings;
        Gtk.VBox vbox6;
        Gtk.HSeparator hseparator10;
        Gtk.Label label21;
        Gtk.Table table4;
        Gtk.SpinButton AD2USBAddress;
        Gtk.Label label16;
        Gtk.HSeparator hseparator9;
        Gtk.Label label22;
        Gtk.HBox hbox3;
        Gtk.VBox vbox7;
        Gtk.Table table3;
        Gtk.Label label28;
        Gtk.Label label29;
        Gtk.Label label30;
        Gtk.Label label31;
        Gtk.Label label32;
        Gtk.CheckButton module1;
        Gtk.CheckButton module2;
        Gtk.CheckButton module3;
        Gtk.CheckButton module4;
        Gtk.CheckButton module5;
        Gtk.VSeparator vseparator1;
        Gtk.VBox vbox8;
        Gtk.Table table5;
        Gtk.Label label33;
        Gtk.Label label35;
        Gtk.Label label36;
        Gtk.Label label37;
        Gtk.CheckButton relay1;
        Gtk.CheckButton relay2;
        Gtk.CheckButton relay3;
        Gtk.CheckButton relay4;
        Gtk.HSeparator hseparator11;
        Gtk.HBox hbox4;
        Gtk.CheckButton longrangeradio;
        Gtk.HSeparator hseparator12;
        Gtk.HBox hbox5;
        Gtk.CheckButton Deduplicate;
        Gtk.HSeparator hseparator13;
        Gtk.HBox hbox6;
        Gtk.Label label39;
        Gtk.SpinButton AD2USBFilterMask;
        Gtk.HBox hbox7;
        Gtk.Button filtermask;
        Gtk.HSeparator hseparator14;
        Gtk.HBox hbox8;
        Gtk.Label label40;
        Gtk.SpinButton ConfigBits;
        Gtk.HBox hbox9;
        Gtk.Button uploadad2usbbutton;
        Gtk.Label label1;
        Gtk.Button buttonCancel;
        Gtk.Button buttonOk;

        /// <summary>
        /// The constructor creates the layout, subscribes to device messages, and copies each
        /// setting from myqf.m_Config into its widget. It then fills the serial port and listen
        /// address lists from the system and, if a connection is already active, asks the device
        /// for its configuration.
        /// </summary>
        public Configure(cQuantumFoam qf )
        {
            myqf = qf;
            // Must come first, because every widget field used below is null until Build has
            // assigned it.
            Build ();


            // Subscribed before the device request at the end of the constructor, so that a reply
            // arriving right away is still handled. OnResponse removes this same handler when the
            // dialog closes.
            myqf.MessageReceived += new MessageReceivedHandler(myMessageRecieved);
            IgnoreUnknownRF.Active = myqf.m_Config.m_ignore_unknown_rf;
            LogFontSize.Value = myqf.m_Config.m_fontsize;
            LogFileName.Text = myqf.m_Config.m_log_file_name;
            LogHistoryLength.Value = myqf.m_Config.m_log_history_length;
            DefaultWindowWidth.Value = myqf.m_Config.m_DefaultWidth;
            DefaultWindowHeight.Value = myqf.m_Config.m_DefaultHeight;
            // The spin button accepts 0 to 4294967295, so any uint mask fits without clamping.
            KeypadAddressMask.Value = myqf.m_Config.m_keypad_address_mask;
            MaxamizeWindow.Active =  myqf.m_Config.m_MaxamizeWindow;
            // GetColorFromHexString expects the stored strings in the "0xRRGGBB" form that
            // GetStringFromColor writes on save.
            LCDBackgroundColor.Color =  GetColorFromHexString(myqf.m_Config.m_szBGColor);
            LCDCharForgroundColor.Color = GetColorFromHexString(myqf.m_Config.m_szCFGColor);
            LCDCharBackgroundColor.Color = GetColorFromHexString(myqf.m_Config.m_szCBGColor);

            // Serial port settings
            if (myqf.m_Config.CommPort_Baud == 115200)
            {
                // Index 0 is the first entry Build appends, "115200", and index 1 is "19200", so
                // these indices must stay in step with the AppendText order in Build.
                SerialPortBaud.Active = 0;
            }
            else if (myqf.m_Config.CommPort_Baud == 19200)
            {
                SerialPortBaud.Active = 1;
            }
            else
            {
                // Any other stored rate, for example 57600, becomes a third entry and is selected
                // at index 2, so the saved value is shown rather than lost.
                SerialPortBaud.AppendText(myqf.m_Config.CommPort_Baud.ToString());
                SerialPortBaud.Active = 2;
            }
            SerialPortEnable.Active = myqf.m_Config.m_SerialPortEnabled;

            // iterate over all available com ports setting up the combo box from an array.
            string[] arrPortNames = System.IO.Ports.SerialPort.GetPortNames();

            // The scan writes progress to the console only. With no ports found the combo simply
            // stays empty apart from the configured name added below.
            Console.WriteLine("Scanning for com ports on this system");
            int found_ports = 0;
            foreach (string portname in arrPortNames)
            {
                Console.WriteLine("Found comport {0}", portname);
                this.SerialPortName.AppendText(portname);
                found_ports++;
            }
            Console.WriteLine("Scan done");
            if (found_ports == 0)
            {
                Console.WriteLine("no ports found.");
            }

            // A configured port that is not present now, such as an unplugged USB adapter, is
            // still appended. That keeps the selection below from being -1 and the saved name from
            // being lost on OK.
            if (existsincombo(SerialPortName, myqf.m_Config.CommPort_Name) == -1)
            {
                SerialPortName.AppendText(myqf.m_Config.CommPort_Name);
            }

            // Looked up again because AppendText may have just added the name. The result is the
            // first row whose text matches exactly, including case.
            SerialPortName.Active = existsincombo(SerialPortName, myqf.m_Config.CommPort_Name);

            // Socket client settings

            SocketClientEnabled.Active = myqf.m_Config.m_SocketClientEnabled;
            // The client host list holds only the single configured host, which is why index 0 is
            // selected just below.
            SocketClientHost.AppendText(myqf.m_Config.m_SocketClient_host);
            SocketClientPort.Value = myqf.m_Config.m_SocketClient_port;
            SocketClientSecure.Active = myqf.m_Config.m_SocketClient_secure;

            SocketClientHost.Active = 0;

            // socket server settings

            SocketServerEnabled.Active = myqf.m_Config.m_SocketServerEnabled;
            // "ANY" is appended first, so it always sits at index 0, ahead of the local addresses.
            SocketServerHost.AppendText("ANY");
            
            // iterate over all available ip addresses setting up the combo box from an array.
            try
            {
                // Lists every address the local host name resolves to. If resolution throws, the
                // empty catch leaves only "ANY" (plus the configured host added below) in the
                // list.
                System.Net.IPAddress[] arrAddress = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());

                foreach (System.Net.IPAddress address in arrAddress)
                {
                    SocketServerHost.AppendText(address.ToString());
                }
            }
            catch
            {
            }

            // A configured listen address that is not in the resolved list is appended, so it is
            // both shown and selected. An empty setting falls back to the "ANY" row.
            if( myqf.m_Config.m_SocketServer_host.Length > 0 )
            {
                
                int foundin = existsincombo(SocketServerHost, myqf.m_Config.m_SocketServer_host);
                if (foundin < 0)
                {
                    SocketServerHost.AppendText(myqf.m_Config.m_SocketServer_host);
                }
                SocketServerHost.Active = existsincombo(SocketServerHost, myqf.m_Config.m_SocketServer_host);
            }
            else
            {
                // if this is blank the ANY should be in position 0
                SocketServerHost.Active = existsincombo(SocketServerHost, "ANY");   
            }
            
            SocketServerPort.Value = myqf.m_Config.m_SocketServer_port;
            SocketServerSecure.Active = myqf.m_Config.m_SocketServer_secure;

            // Only when a connection is already up is "C" plus CRLF sent to the device. A
            // "!CONFIG>" reply is then parsed by myMessageRecieved into the setup page widgets.
            if (qf.m_CommunicationActive)
            {
               myqf.SendKeys("C\r\n"); 
            }
            
        }
        
        /// <summary>
        /// Handles every dialog response, OK, Cancel and window close alike. Only OK saves. The
        /// event handler is always removed, the dialog is always destroyed, and b_halt is always
        /// cleared.
        /// </summary>
        protected virtual void OnResponse(object o, Gtk.ResponseArgs args)
        {
            // A freshly created delegate removes the earlier subscription because delegates
            // compare equal by target and method. This stops later device messages from touching
            // widgets that are about to be destroyed.
            myqf.MessageReceived -= new MessageReceivedHandler(myMessageRecieved);
            if(args.ResponseId == Gtk.ResponseType.Ok)
            {
                // b_halt on the main window is held true for the whole save, from here until the
                // line after Destroy.
                myqf.m_MainWindow.b_halt = true;
                Console.WriteLine("Saving settings");

                // Each setting follows the same pair of steps: assign the field in myqf.m_Config
                // for the running program, then persist it with UpdateConfigKey under a fixed key
                // name, with booleans written as "true" or "false".
                if( SerialPortEnable.Active )
                {
                    myqf.UpdateConfigKey("CommPort", "true");
                    myqf.m_Config.m_SerialPortEnabled = true;
                }
                else
                {
                    myqf.UpdateConfigKey("CommPort", "false");
                    myqf.m_Config.m_SerialPortEnabled = false;
                }

                // Trace of the rate: at index 0 the rate is set to 115200, and because 0 is not 1
                // the else branch then parses ActiveText "115200" to the same value. At index 2
                // with "57600" the text is parsed to 57600. Text that fails to parse falls back to
                // 115200.
                if( SerialPortBaud.Active == 0)
                {
                    myqf.m_Config.CommPort_Baud = 115200;
                }

                if( SerialPortBaud.Active ==  1)
                {
                    myqf.m_Config.CommPort_Baud = 19200;
                }
                else
                {
                    try
                    {
                        myqf.m_Config.CommPort_Baud = Convert.ToInt32(SerialPortBaud.ActiveText);
                    }
                    catch
                    {
                        myqf.m_Config.CommPort_Baud = 115200; // if we can't convert the string to an int use the default
                    }
                }
               
                myqf.UpdateConfigKey("CommPort_Baud", myqf.m_Config.CommPort_Baud.ToString());

                // ActiveText is the text typed or picked in the entry, so a path that is not in
                // the list is saved as typed.
                myqf.UpdateConfigKey("CommPort_Name", SerialPortName.ActiveText );
                myqf.m_Config.CommPort_Name = SerialPortName.ActiveText;

                // An open serial port is closed and its reference set to null here, whether or not
                // its name or rate changed.
                if( myqf.m_SerialPort != null)
                {
                    myqf.m_SerialPort.Close();
                    myqf.m_SerialPort = null;
                }

                myqf.m_Config.m_SocketClientEnabled = SocketClientEnabled.Active;

                if (SocketClientEnabled.Active == true)
                {
                    myqf.UpdateConfigKey("SocketClient", "true");
                }
                else
                {
                    myqf.UpdateConfigKey("SocketClient", "false");
                }

                myqf.m_Config.m_SocketClient_host = SocketClientHost.ActiveText; 
                myqf.UpdateConfigKey("SocketClient_host", myqf.m_Config.m_SocketClient_host);

                // The spin range is 0 to 65535, so the conversion to UInt16 cannot overflow. The
                // value is stored and then written back out as a decimal string.
                myqf.m_Config.m_SocketClient_port = Convert.ToUInt16(SocketClientPort.Value);
                myqf.UpdateConfigKey("SocketClient_port", Convert.ToString(myqf.m_Config.m_SocketClient_port));
                // Only when a socket client object already exists does it receive the new host and
                // port; otherwise the call is skipped by the null-conditional operator.
                myqf.m_socketclient?.sethostport(myqf.m_Config.m_SocketClient_host, myqf.m_Config.m_SocketClient_port);
                
                myqf.m_Config.m_SocketClient_secure = SocketClientSecure.Active;
                if (SocketClientSecure.Active == true)
                {
                    myqf.UpdateConfigKey("SocketClient_secure", "true");
                }
                else
                {
                    myqf.UpdateConfigKey("SocketClient_secure", "false");
                }

                // Socket Server Settings...

                myqf.m_Config.m_SocketServerEnabled = SocketServerEnabled.Active;
                if (SocketServerEnabled.Active == true)
                {
                    myqf.UpdateConfigKey("SocketServer", "true");
                }
                else
                {
                    myqf.UpdateConfigKey("SocketServer", "false");
                }

                // Choosing "ANY" saves the literal text "ANY", not an empty string. A blank entry
                // saves an empty host, which the constructor later maps back to the "ANY" row.
                myqf.m_Config.m_SocketServer_host = SocketServerHost.ActiveText;
                myqf.UpdateConfigKey("SocketServer_host", myqf.m_Config.m_SocketServer_host);

                myqf.m_Config.m_SocketServer_port = Convert.ToUInt16(SocketServerPort.Value);
                myqf.UpdateConfigKey("SocketServer_port", Convert.ToString(myqf.m_Config.m_SocketServer_port));

                myqf.m_Config.m_SocketServer_secure = SocketServerSecure.Active;
                if (SocketServerSecure.Active == true)
                {
                    myqf.UpdateConfigKey("SocketServer_secure", "true");
                }
                else
                {
                    myqf.UpdateConfigKey("SocketServer_secure", "false");
                }

                // general settings

                myqf.m_Config.m_ignore_unknown_rf = IgnoreUnknownRF.Active;
                if (IgnoreUnknownRF.Active == true)
                {
                    myqf.UpdateConfigKey("IgnoreUnknownRF", "true");
                }
                else
                {
                    myqf.UpdateConfigKey("IgnoreUnknownRF", "false");
                }

                // Font size 0 to 25 and history length 0 to 5000 both fit in UInt16. The config
                // keys get the double's string form, for example "8" for 8.0.
                myqf.m_Config.m_fontsize = Convert.ToUInt16(LogFontSize.Value);
                myqf.UpdateConfigKey("log_font_size", Convert.ToString(LogFontSize.Value));

                myqf.m_Config.m_log_history_length = Convert.ToUInt16(LogHistoryLength.Value);
                myqf.UpdateConfigKey("log_history_length", Convert.ToString(LogHistoryLength.Value));

                myqf.m_Config.m_log_file_name = LogFileName.Text;
                myqf.UpdateConfigKey("log_file_name", LogFileName.Text);

                // Width and height are limited to 0 to 2000 by their spin buttons, well inside
                // Int16.
                myqf.m_Config.m_DefaultWidth = Convert.ToInt16(DefaultWindowWidth.Value);
                myqf.UpdateConfigKey("DefaultWidth", Convert.ToString(DefaultWindowWidth.Value));

                myqf.m_Config.m_MaxamizeWindow = MaxamizeWindow.Active;
                if (MaxamizeWindow.Active == true)
                {
                    myqf.UpdateConfigKey("MaxamizeWindow", "true");
                }
                else
                {
                    myqf.UpdateConfigKey("MaxamizeWindow", "false");
                }

                myqf.m_Config.m_DefaultHeight = Convert.ToInt16(DefaultWindowHeight.Value);
                myqf.UpdateConfigKey("DefaultHeight", Convert.ToString(DefaultWindowHeight.Value));

                try
                {
                    // If the conversion throws, the mask falls back to 0xFF80, the same value
                    // Restore Defaults puts in the spin button.
                    myqf.m_Config.m_keypad_address_mask = Convert.ToUInt32(KeypadAddressMask.Value);
                }
                catch
                {
                     myqf.m_Config.m_keypad_address_mask = 0xFF80;
                }
                // The mask is stored as hexadecimal with a "0x" prefix, for example 65408 becomes
                // "0xFF80". m_Config keeps the numeric value.
                myqf.UpdateConfigKey("keypad_address_mask", "0x" + myqf.m_Config.m_keypad_address_mask.ToString("X"));

                // Each colour goes through GetStringFromColor into "0xRRGGBB". The three strings
                // are then passed to the LCD display in the order background, character
                // background, character foreground.
                myqf.m_Config.m_szBGColor = GetStringFromColor(LCDBackgroundColor.Color);
                myqf.UpdateConfigKey("lcd_background_color", myqf.m_Config.m_szBGColor);

                myqf.m_Config.m_szCFGColor = GetStringFromColor(LCDCharForgroundColor.Color);

                myqf.UpdateConfigKey("lcd_char_forground_color", myqf.m_Config.m_szCFGColor);

                myqf.m_Config.m_szCBGColor = GetStringFromColor(LCDCharBackgroundColor.Color);

                myqf.UpdateConfigKey("lcd_char_background_color", myqf.m_Config.m_szCBGColor);

                // lets tell the LCD control the new colors
                myqf.LCDdisplay.Colors( myqf.m_Config.m_szBGColor, myqf.m_Config.m_szCBGColor, myqf.m_Config.m_szCFGColor);
                
            }

            // Reached on every response. b_halt is cleared after Destroy even when nothing was
            // saved.
            this.Destroy();
            myqf.m_MainWindow.b_halt = false;
        }

        /// <summary>
        /// Shows a modal warning with a single OK button. Run blocks until the user dismisses it,
        /// and the dialog is destroyed right after.
        /// </summary>
        protected void Alert(string message) {

            MessageDialog md = new MessageDialog (this, DialogFlags.DestroyWithParent,
                    MessageType.Warning, ButtonsType.Ok, message);
            md.Run ();
            md.Destroy();
        }

        /// <summary>
        /// Returns the zero-based row index of the first entry in column 0 of the combo's model
        /// whose string exactly equals item (ordinal and case-sensitive), or -1 when the model is
        /// empty or holds no such entry.
        /// </summary>
        private int existsincombo(Gtk.ComboBoxEntry cbe, string item)
        {
            int position = 0;
            Gtk.TreeIter iter;

            // An empty model has no first iterator, so the method returns -1 before the do/while
            // reads any row.
            if (!cbe.Model.GetIterFirst(out iter))
                return -1;

            do
            {
                GLib.Value thisRow = new GLib.Value();
                cbe.Model.GetValue(iter, 0, ref thisRow);
                if ((thisRow.Val as string).Equals(item))
                    return position;

                position++;
            } 
            while (cbe.Model.IterNext(ref iter));

            return -1;
        }

        /// <summary>
        /// Parses a "0xRRGGBB" string by skipping the two-character prefix and reading three
        /// hexadecimal pairs. For example "0x102030" gives red 16, green 32 and blue 48, which
        /// become the byte components of the returned Gdk.Color.
        /// </summary>
        private Gdk.Color GetColorFromHexString(string szHexColor)
        {
            int Red = Convert.ToInt16(szHexColor.Substring(2, 2),16);
            int Green= Convert.ToInt16(szHexColor.Substring(4, 2),16);
            int Blue= Convert.ToInt16(szHexColor.Substring(6, 2), 16);
            // Each pair is at most FF, so the conversion to byte cannot overflow. A string shorter
            // than eight characters makes Substring throw.
            return new Gdk.Color(Convert.ToByte( Red ), Convert.ToByte(Green), Convert.ToByte(Blue));
        }

        /// <summary>
        /// Converts a Gdk.Color, whose channels are 16-bit (0 to 65535), into the "0xRRGGBB" form
        /// that GetColorFromHexString reads.
        /// </summary>
        private string GetStringFromColor(Gdk.Color gc)
        {
            // Dividing by 256 keeps the high byte, for example 65535 / 256 = 255 and 12336 / 256 =
            // 48.
            int Red = gc.Red / 256;
            int Green = gc.Green / 256;
            int Blue = gc.Blue / 256;
            string R= Red.ToString("X").PadLeft(2, '0');
            string G = Green.ToString("X").PadLeft(2, '0');
            string B = Blue.ToString("X").PadLeft(2, '0');

            // PadLeft keeps every channel at two digits, so 10 becomes "0A" and the result is
            // always eight characters, for example "0x5DFC0A".
            return "0x" + R + G + B;
        }

        // construct the AD2USB config string
        private string BuildConfigLine()
        {
            // The device configuration line is a sequence of NAME=value pairs joined by "&", in
            // the same shape myMessageRecieved parses after "!CONFIG>", so a line written here can
            // be read back field for field.
            const string KAD_PARM = "ADDRESS=";
            const string KLRR_PARM = "LRR=";
            const string KRELAY_PARM = "REL=";
            const string KEXPANDER_PARM = "EXP=";
            const string KMASK_PARM = "MASK=";
            const string KDEDUP_PARM = "DEDUPLICATE=";
            const string KCONFIG_PARM = "CONFIGBITS=";
            const string PARM_DELIMITER = "&";

            // The address spin value is a double, and concatenation writes a whole number without
            // decimals, for example "ADDRESS=18".
            string sConfigLine = KAD_PARM + AD2USBAddress.Value;
            sConfigLine += PARM_DELIMITER + KLRR_PARM + (longrangeradio.Active ? "Y" : "N"); 
            sConfigLine += PARM_DELIMITER;
            // One Y or N per virtual zone expander, module1 through module5 in that order.
            // myMessageRecieved expects exactly five characters here and four for REL.
            sConfigLine += KEXPANDER_PARM + (module1.Active ? "Y" : "N") +
                                            (module2.Active ? "Y" : "N") +
                                            (module3.Active ? "Y" : "N") +
                                            (module4.Active ? "Y" : "N") +
                                            (module5.Active ? "Y" : "N");
            sConfigLine += PARM_DELIMITER;
            sConfigLine += KRELAY_PARM + (relay1.Active ? "Y" : "N") +
                                         (relay2.Active ? "Y" : "N") +
                                         (relay3.Active ? "Y" : "N") +
                                         (relay4.Active ? "Y" : "N");

            sConfigLine += PARM_DELIMITER;

            // Both spin ranges fit their target types: the mask goes up to 4294967295 and
            // ConfigBits up to 65535.
            UInt32 mask = Convert.ToUInt32(AD2USBFilterMask.Value);
            // The ConfigBits spin stops at 65535, the four hex digits the device takes.
            UInt16 configbits = Convert.ToUInt16(ConfigBits.Value);

            // The mask is written as exactly eight uppercase hexadecimal digits, for example 65408
            // becomes "0000FF80".
            sConfigLine += KMASK_PARM + mask.ToString("X8") ;
            sConfigLine += PARM_DELIMITER;
            sConfigLine += KDEDUP_PARM + (Deduplicate.Active ? "Y" : "N");
            sConfigLine += PARM_DELIMITER;
            // Worked example: address 18, LRR off, modules 1 and 3 on, no relays, mask 65408,
            // deduplicate on, config bits 255 gives
            // "ADDRESS=18&LRR=N&EXP=YNYNN&REL=NNNN&MASK=0000FF80&DEDUPLICATE=Y&CONFIGBITS=00FF".
            sConfigLine += KCONFIG_PARM + configbits.ToString("X4");

            return sConfigLine;
        }

        /// <summary>
        /// Runs for each MessageReceived event while the dialog is open. The "!CONFIG&gt;" and
        /// "!&gt;" checks read myqf.m_Buffer rather than the message argument; only the final else
        /// branch uses message.
        /// </summary>
        public void myMessageRecieved(string message)
        {
            // A full configuration report. Its contents are stored in myqf.m_ad2usbConfigString
            // and then spread across the setup page widgets.
            if (myqf.m_Buffer.Contains("!CONFIG>"))
            {
                // The text after the first '>' is parsed as ampersand-separated name=value pairs.
                // For "!CONFIG>ADDRESS=18&LRR=N", split[1] is "ADDRESS=18&LRR=N", so
                // nvc["ADDRESS"] is "18" and nvc["LRR"] is "N".
                myqf.m_ad2usbConfigString = myqf.m_Buffer;

                // extract just the name/value pairs of the config string
                string[] split = myqf.m_ad2usbConfigString.Split(new char[] { '>' });

                // we should have only 2 results from the split, 0 should be '!CONFIG' and 1 should be the config name/value pairs
                System.Collections.Specialized.NameValueCollection nvc = System.Web.HttpUtility.ParseQueryString(split[1]);

                // ADDRESS is read as decimal, while CONFIGBITS and MASK are read as hexadecimal,
                // matching the X4 and X8 formats BuildConfigLine writes. A key missing from the
                // line returns null from the collection.
                AD2USBAddress.Value = Convert.ToInt16(nvc["ADDRESS"]);
                // Only the first character is checked, so any value starting with "Y" switches the
                // box on and anything else switches it off.
                longrangeradio.Active = (nvc["LRR"].Substring(0, 1) == "Y") ? true : false;
                Deduplicate.Active = (nvc["DEDUPLICATE"].Substring(0, 1) == "Y") ? true : false;
                ConfigBits.Value = Convert.ToUInt16(nvc["CONFIGBITS"], 16);
                AD2USBFilterMask.Value = Convert.ToUInt32(nvc["MASK"], 16);
                // The expander flags are applied only when there are exactly five of them and the
                // relay flags only when there are exactly four; other lengths leave those
                // checkboxes unchanged.
                if (nvc["EXP"].Length == 5)
                {
                    module1.Active = (nvc["EXP"].Substring(0, 1) == "Y") ? true : false;
                    module2.Active = (nvc["EXP"].Substring(1, 1) == "Y") ? true : false;
                    module3.Active = (nvc["EXP"].Substring(2, 1) == "Y") ? true : false;
                    module4.Active = (nvc["EXP"].Substring(3, 1) == "Y") ? true : false;
                    module5.Active = (nvc["EXP"].Substring(4, 1) == "Y") ? true : false;
                }
                if( nvc["REL"].Length == 4)
                {
                    relay1.Active = (nvc["REL"].Substring(0, 1) == "Y") ? true : false;
                    relay2.Active = (nvc["REL"].Substring(1, 1) == "Y") ? true : false;
                    relay3.Active = (nvc["REL"].Substring(2, 1) == "Y") ? true : false;
                    relay4.Active = (nvc["REL"].Substring(3, 1) == "Y") ? true : false;
                }
            }
            // A line starting with "!>" is a single interactive prompt from the device. Every
            // prompt, recognised or not, is answered with a line ending at the end of this block.
            if (myqf.m_Buffer.Length > 2 && myqf.m_Buffer.Substring(0, 2) == "!>")
            {
                // The regex captures everything before the first '(' as name (group 1) and
                // everything up to the next ')' as value (group 2). For "Emulate Long Range Radio
                // (N)" the name is "Emulate Long Range Radio " and the value is "N". With no match
                // both groups are empty, so no branch below fires.
                string send_to_device = myqf.m_Buffer.Substring(2);

                System.Text.RegularExpressions.Regex regexObj = new System.Text.RegularExpressions.Regex(@"(?<name>[^\(]+)\((?<value>[^\)]+)");
                System.Text.RegularExpressions.Match matchResults = regexObj.Match(send_to_device);
   
                // Every prompt below is handled in the same way: while saving, the matching
                // widget's state is sent as "Y" or "N"; otherwise the box is set from whether the
                // value in parentheses contains "Y". The match is a substring test on the prompt
                // name.
                if ( matchResults.Groups[1].Value.Contains("relay module #01") )
                {
                    if (m_SavingAD2USBConfig)
                    {
                        if (relay1.Active)
                        {
                            myqf.SendKeys("Y");
                        }
                        else
                        {
                            myqf.SendKeys("N");
                        }
                    }
                    else
                    {
                        if (matchResults.Groups[2].Value.Contains("Y"))
                        {
                            relay1.Active = true;
                        }
                        else
                        {
                            relay1.Active = false;
                        }
                    }
                }

                if ( matchResults.Groups[1].Value.Contains("relay module #02") )
                {
                    if (m_SavingAD2USBConfig)
                    {
                        if (relay2.Active)
                        {
                            myqf.SendKeys("Y");
                        }
                        else
                        {
                            myqf.SendKeys("N");
                        }
                    }
                    else
                    {
                        if (matchResults.Groups[2].Value.Contains("Y"))
                        {
                            relay2.Active = true;
                        }
                        else
                        {
                            relay2.Active = false;
                        }
                    }
                }
                if ( matchResults.Groups[1].Value.Contains("relay module #03") )
                {
                    if (m_SavingAD2USBConfig)
                    {
                        if (relay3.Active)
                        {
                            myqf.SendKeys("Y");
                        }
                        else
                        {
                            myqf.SendKeys("N");
                        }
                    }
                    else
                    {
                        if (matchResults.Groups[2].Value.Contains("Y"))
                        {
                            relay3.Active = true;
                        }
                        else
                        {
                            relay3.Active = false;
                        }
                    }
                }
                if (matchResults.Groups[1].Value.Contains("relay module #04"))
                {
                    if (m_SavingAD2USBConfig)
                    {
                        if (relay4.Active)
                        {
                            myqf.SendKeys("Y");
                        }
                        else
                        {
                            myqf.SendKeys("N");
                        }
                    }
                    else
                    {
                        if (matchResults.Groups[2].Value.Contains("Y"))
                        {
                            relay4.Active = true;
                        }
                        else
                        {
                            relay4.Active = false;
                        }
                    }
                }
                // The zone ranges in the prompt name map to the expanders: 09-16 is module1, 17-24
                // module2, 25-32 module3, 33-40 module4 and 41-48 module5, as the labels in Build
                // show.
                if (matchResults.Groups[1].Value.Contains("09-16"))
                {
                    if (m_SavingAD2USBConfig)
                    {
                        if (module1.Active)
                        {
                            myqf.SendKeys("Y");
                        }
                        else
                        {
                            myqf.SendKeys("N");
                        }
                    }
                    else
                    {
                        if (matchResults.Groups[2].Value.Contains("Y"))
                        {
                            module1.Active = true;
                        }
                        else
                        {
                            module1.Active = false;
                        }
                    }
                }

                if (matchResults.Groups[1].Value.Contains("17-24"))
                {
                    if (m_SavingAD2USBConfig)
                    {
                        if (module2.Active)
                        {
                            myqf.SendKeys("Y");
                        }
                        else
                        {
                            myqf.SendKeys("N");
                        }
                    }
                    else
                    {
                        if (matchResults.Groups[2].Value.Contains("Y"))
                        {
                            module2.Active = true;
                        }
                        else
                        {
                            module2.Active = false;
                        }
                    }
                }
                if (matchResults.Groups[1].Value.Contains("25-32"))
                {
                    if (m_SavingAD2USBConfig)
                    {
                        if (module3.Active)
                        {
                            myqf.SendKeys("Y");
                        }
                        else
                        {
                            myqf.SendKeys("N");
                        }
                    }
                    else
                    {
                        if (matchResults.Groups[2].Value.Contains("Y"))
                        {
                            module3.Active = true;
                        }
                        else
                        {
                            module3.Active = false;
                        }
                    }
                }
                if (matchResults.Groups[1].Value.Contains("33-40"))
                {
                    if (m_SavingAD2USBConfig)
                    {
                        if (module4.Active)
                        {
                            myqf.SendKeys("Y");
                        }
                        else
                        {
                            myqf.SendKeys("N");
                        }
                    }
                    else
                    {
                        if (matchResults.Groups[2].Value.Contains("Y"))
                        {
                            module4.Active = true;
                        }
                        else
                        {
                            module4.Active = false;
                        }
                    }
                }
                if (matchResults.Groups[1].Value.Contains("41-48"))
                {
                    if (m_SavingAD2USBConfig)
                    {
                        if (module5.Active)
                        {
                            myqf.SendKeys("Y");
                        }
                        else
                        {
                            myqf.SendKeys("N");
                        }
                    }
                    else
                    {
                        if (matchResults.Groups[2].Value.Contains("Y"))
                        {
                            module5.Active = true;
                        }
                        else
                        {
                            module5.Active = false; }
                    }
                }
                // While saving, the address spin value is sent as its decimal text, for example
                // "18". While reading, the prompt value is parsed as a decimal Int16, which throws
                // if the parentheses hold anything other than a number.
                if (matchResults.Groups[1].Value.Contains("Keypad Address"))
                {
                    if (m_SavingAD2USBConfig)
                    {
                        myqf.SendKeys(Convert.ToString(AD2USBAddress.Value));
                    }
                    else
                    {
                        AD2USBAddress.Value = Convert.ToInt16(matchResults.Groups[2].Value);
                    }
                }
                if (matchResults.Groups[1].Value.Contains("Emulate Long Range Radio"))
                {
                    if (m_SavingAD2USBConfig)
                    {
                        if (longrangeradio.Active)
                        {
                            myqf.SendKeys("Y");
                        }
                        else
                        {
                            myqf.SendKeys("N");
                        }
                    }
                    else
                    {
                        if (matchResults.Groups[2].Value.Contains("Y"))
                        {
                            longrangeradio.Active = true;
                        }
                        else
                        {
                            longrangeradio.Active = false;
                        }
                    }
                }
                // The line ending goes out after every "!>" prompt. In read mode it is the only
                // thing sent, so the prompt is answered with nothing but the line ending.
                myqf.SendKeys("\r\n");
            }
            else
            {
                // lets see if got anything useful and store it for latter.
                m_note = message;
                // This text is the only place the upload mode is switched off, so later prompts
                // fill the widgets instead of answering from them.
                if (message.Contains("Reading configuration"))
                {
                    m_SavingAD2USBConfig = false;
                }

            }
        }

        /// <summary>
        /// The serial port and the socket client exclude each other. Turning the serial box on
        /// while the socket client is enabled shows a warning and turns the serial box back off.
        /// </summary>
        protected virtual void OnSerialportenableClicked(object sender, System.EventArgs e)
        {
            if (SerialPortEnable.Active == true && SocketClientEnabled.Active == true)
            {
                Alert("You can not enable the serial client when\nthe socket client is enabled.");
                SerialPortEnable.Active = false;
            }
        }

        /// <summary>
        /// The socket client excludes both the serial port and the socket server. The serial
        /// conflict is checked first, so when both others are on, only the serial warning is shown.
        /// </summary>
        protected virtual void OnSocketClientEnabledClicked(object sender, System.EventArgs e)
        {
            if (SocketClientEnabled.Active == true && SerialPortEnable.Active == true)
            {
                Alert("You can not enable the socket client when\nthe serial port is enabled.");
                SocketClientEnabled.Active = false;
            }
            else if (SocketClientEnabled.Active == true && SocketServerEnabled.Active == true)
            {
                Alert("You can not enable the socket client when\nthe socket server is enabled.");
                SocketClientEnabled.Active = false;
            }

        }

        /// <summary>
        /// The mirror of the client check: the socket server cannot be turned on while the socket
        /// client is enabled.
        /// </summary>
        protected virtual void OnSocketServerEnabledClicked(object sender, System.EventArgs e)
        {
            if (SocketServerEnabled.Active == true && SocketClientEnabled.Active == true)
            {
                Alert("You can not enable the socket server when\nthe socket client is enabled.");
                SocketServerEnabled.Active = false;
            }

        }

        /// <summary>
        /// Any attempt to switch on the secure server socket is reverted right after the warning,
        /// so the box never stays checked. When clearing Active raises Clicked again, that call
        /// sees false and does nothing.
        /// </summary>
        protected virtual void OnSocketServerSecureClicked(object sender, System.EventArgs e)
        {
            if (SocketServerSecure.Active == true)
            {
                Alert("This feature is not yet available.");
                SocketServerSecure.Active = false;
            }
        }

        /// <summary>
        /// Same as the server variant, except the box is cleared before the warning appears rather
        /// than after.
        /// </summary>
        protected virtual void OnSocketClientSecureClicked(object sender, System.EventArgs e)
        {
            if (SocketClientSecure.Active == true)
            {
                SocketClientSecure.Active = false;
                Alert("This feature is not yet available.");
            }
        }

        /// <summary>
        /// Resets only widgets on the general settings page and the baud combo. Port names, socket
        /// settings, log file, history length and device settings are left alone. Nothing is saved
        /// until the user presses OK.
        /// </summary>
        protected virtual void OnRestoreDefaultButtonClicked(object sender, System.EventArgs e)
        {
            // Index 0 is the "115200" entry appended first in Build.
            SerialPortBaud.Active = 0; // 115200
            IgnoreUnknownRF.Active = false;
            LogFontSize.Value = 8;
            DefaultWindowWidth.Value = 650;
            DefaultWindowHeight.Value = 480;
            KeypadAddressMask.Value = 0xFF80;
            MaxamizeWindow.Active = false;
            LCDBackgroundColor.Color = new Gdk.Color(0x00, 0x00, 0x00);
            // Gdk.Color is given byte channel values here, the same range GetColorFromHexString
            // produces.
            LCDCharBackgroundColor.Color = new Gdk.Color(48, 48, 48);
            LCDCharForgroundColor.Color = new Gdk.Color(93, 252, 10);
        }

        protected virtual void OnBuildMaskClicked(object sender, System.EventArgs e)
        {
            // Opens the mask editor with the current spin value, blocks in Run until it closes,
            // then writes whatever getmask returns back into the spin button. The filter mask
            // button below follows the same steps for AD2USBFilterMask.
            KeypadBitMaskInput kbmi = new KeypadBitMaskInput(myqf, Convert.ToUInt32(KeypadAddressMask.Value));
            kbmi.Modal =true;
            kbmi.Run();
            KeypadAddressMask.Value = kbmi.getmask();
        }

        protected virtual void OnFilterMaskClicked(object sender, System.EventArgs e)
        {
            KeypadBitMaskInput kbmi = new KeypadBitMaskInput(myqf, Convert.ToUInt32(AD2USBFilterMask.Value));
            kbmi.Modal = true;
            kbmi.Run();
            AD2USBFilterMask.Value = kbmi.getmask();
        }

        /// <summary>
        /// Sends a single "!" to the device. Replies come back through MessageReceived and are
        /// handled by myMessageRecieved, which stays in read mode unless an upload has set
        /// m_SavingAD2USBConfig.
        /// </summary>
        protected virtual void OnButtonreadad2usbsettingsPressed(object sender, System.EventArgs e)
        {
            myqf.SendKeys("!");
        }

        /// <summary>
        /// The flag is set before sending so that any "!&gt;" prompts that follow are answered from
        /// the widgets. The line sent is "C" followed by BuildConfigLine and CRLF, and it is also
        /// echoed to the console.
        /// </summary>
        protected virtual void OnUploadad2usbbuttonClicked(object sender, System.EventArgs e)
        {
            m_SavingAD2USBConfig = true;
            string sIn = "C" + BuildConfigLine();
            myqf.SendKeys(sIn + "\r\n");

            Console.WriteLine("sending '{0}'", sIn);
        }

        // builds the dialog layout
        protected virtual void Build()
        {
            // Creates every widget field, places it on one of three notebook pages, adds the
            // Cancel and OK buttons, shows the dialog, and only then connects the event handlers.
            // Changing the order of the AppendText calls changes the combo indices that the
            // constructor and OnResponse depend on.
            Stetic.Gui.Initialize(this);
            this.Name = "ad2usbgui.Configure";
            // Catalog.GetString looks up a translation of each visible string and returns the text
            // unchanged when there is none.
            this.Title = Mono.Unix.Catalog.GetString("Configuration");
            this.Icon = Gdk.Pixbuf.LoadFromResource("BrileRel.ico");
            this.WindowPosition = Gtk.WindowPosition.Center;
            this.Modal = true;
            this.Gravity = Gdk.Gravity.Center;

            // The dialog's own VBox holds the notebook. The button row is the separate ActionArea
            // filled at the end.
            Gtk.VBox dialogBox = this.VBox;
            dialogBox.Name = "dialog1_VBox";
            dialogBox.BorderWidth = 2;

            notebook2 = new Gtk.Notebook();
            notebook2.CanFocus = true;
            notebook2.Name = "notebook2";
            notebook2.CurrentPage = 0;
            // Tabs sit on the left; CreateTabLabel gives each tab a fixed 68x60 label with centred
            // multi-line text.
            notebook2.TabPos = Gtk.PositionType.Left;
            notebook2.ShowBorder = false;

            // Serial & socket page
            vbox3 = CreateVBox("vbox3", 0);
            // A 13-row by 2-column grid: column 0 holds labels and column 1 the matching controls.
            // Rows 3 and 8 hold separators spanning both columns as two halves.
            table1 = CreateTable("table1", 13, 2);

            hseparator1 = CreateHSeparator("hseparator1");
            AttachToTable(table1, hseparator1, 3, 0);
            hseparator2 = CreateHSeparator("hseparator2");
            AttachToTable(table1, hseparator2, 3, 1);
            hseparator3 = CreateHSeparator("hseparator3");
            AttachToTable(table1, hseparator3, 8, 0);
            hseparator4 = CreateHSeparator("hseparator4");
            AttachToTable(table1, hseparator4, 8, 1);

            // A width request of 154 aligns the label column; -1 leaves a label at its natural
            // width. An Xalign of 0.5 centres the text within the cell.
            label10 = CreateLabel("label10", Mono.Unix.Catalog.GetString("Listen Address"), 154, 0.5f);
            AttachToTable(table1, label10, 10, 0);
            label11 = CreateLabel("label11", Mono.Unix.Catalog.GetString("Secure Socket"), 154, 0.5f);
            AttachToTable(table1, label11, 12, 0);
            label12 = CreateLabel("label12", Mono.Unix.Catalog.GetString("Secure Socket"), 154, 0.5f);
            AttachToTable(table1, label12, 7, 0);
            label3 = CreateLabel("label3", Mono.Unix.Catalog.GetString("Port Name"), 154, 0.5f);
            AttachToTable(table1, label3, 1, 0);
            label4 = CreateLabel("label4", Mono.Unix.Catalog.GetString("Host Name"), 154, 0.5f);
            AttachToTable(table1, label4, 5, 0);
            label41 = CreateLabel("label41", Mono.Unix.Catalog.GetString("Baud Rate"), 154, 0.5f);
            AttachToTable(table1, label41, 2, 0);
            label5 = CreateLabel("label5", Mono.Unix.Catalog.GetString("Host Port"), 154, 0.5f);
            AttachToTable(table1, label5, 6, 0);
            label6 = CreateLabel("label6", Mono.Unix.Catalog.GetString("Listen Port"), 154, 0.5f);
            AttachToTable(table1, label6, 11, 0);
            label7 = CreateLabel("label7", Mono.Unix.Catalog.GetString("Serial Port Enabled"), -1, 0.5f);
            AttachToTable(table1, label7, 0, 0);
            label8 = CreateLabel("label8", Mono.Unix.Catalog.GetString("Socket Client Enabled"), -1, 0.5f);
            AttachToTable(table1, label8, 4, 0);
            label9 = CreateLabel("label9", Mono.Unix.Catalog.GetString("Socket Server Enabled"), -1, 0.5f);
            AttachToTable(table1, label9, 9, 0);

            // The two rates are appended in a fixed order so that index 0 means 115200 and index 1
            // means 19200 everywhere else in the class. The constructor may append a third entry.
            SerialPortBaud = Gtk.ComboBox.NewText();
            SerialPortBaud.AppendText(Mono.Unix.Catalog.GetString("115200"));
            SerialPortBaud.AppendText(Mono.Unix.Catalog.GetString("19200"));
            SerialPortBaud.Name = "SerialPortBaud";
            SerialPortBaud.Active = 0;
            AttachToTable(table1, SerialPortBaud, 2, 1);

            SerialPortEnable = CreateCheckButton("SerialPortEnable", string.Empty,
                "If this is running on the computer with the AD2USB physically attached then check this box.");
            AttachToTable(table1, SerialPortEnable, 0, 1);

            SerialPortName = CreateComboBoxEntry("SerialPortName",
                "The serial port name for your computer. On windows this would be something like COM2 on Linux or OSX it would be the full path to the device.");
            AttachToTable(table1, SerialPortName, 1, 1);

            SocketClientEnabled = CreateCheckButton("SocketClientEnabled", string.Empty,
                "Connect to a server where the actual AD2USB device is physically attached and running ser2sock or an instance of Mono GUI in Server mode.");
            AttachToTable(table1, SocketClientEnabled, 4, 1);

            SocketClientHost = CreateComboBoxEntry("SocketClientHost", "Host name or IP address.");
            AttachToTable(table1, SocketClientHost, 5, 1);

            // Port spin buttons run from 0 to 65535 with a page step of 1000, which keeps the
            // UInt16 conversion in OnResponse within range.
            SocketClientPort = CreateSpinButton("SocketClientPort", 65535, 1000, "The socket port to connect to.");
            AttachToTable(table1, SocketClientPort, 6, 1);

            SocketClientSecure = CreateCheckButton("SocketClientSecure", string.Empty, "Communicate via SSL");
            AttachToTable(table1, SocketClientSecure, 7, 1);

            SocketServerEnabled = CreateCheckButton("SocketServerEnabled", string.Empty,
                "Act as a server sharing the physically attached AD2USB device to other clients.");
            AttachToTable(table1, SocketServerEnabled, 9, 1);

            SocketServerHost = CreateComboBoxEntry("SocketServerHost",
                "For systems with multiple network cards you can listen on only one interface or all interfaces.");
            AttachToTable(table1, SocketServerHost, 10, 1);

            SocketServerPort = CreateSpinButton("SocketServerPort", 65535, 1000, "The port to listen on.");
            AttachToTable(table1, SocketServerPort, 11, 1);

            SocketServerSecure = CreateCheckButton("SocketServerSecure", string.Empty, "Communicate via SSL");
            AttachToTable(table1, SocketServerSecure, 12, 1);

            // PackInBox adds the table and moves it to position 0 without expand or fill, so the
            // page keeps the table at its requested height.
            PackInBox(vbox3, table1, 0, false, false);
            notebook2.Add(vbox3);
            // The tab label text contains a newline, giving a two-line tab.
            ConfigSerial = CreateTabLabel("ConfigSerial", Mono.Unix.Catalog.GetString("Serial &\nSocket"));
            notebook2.SetTabLabel(vbox3, ConfigSerial);
            ConfigSerial.ShowAll();

            // General settings page
            vbox4 = CreateVBox("vbox4", 0);
            // The general page grid has 14 rows. Row 12 is a separator spanning both columns and
            // row 13 holds the Restore Defaults button in the control column.
            table2 = CreateTable("table2", 14, 2);

            ConfirmFunctionKeys = CreateCheckButton("ConfirmFunctionKeys", string.Empty,
                "Require an additional confirmation before sending F1-F4 to the alarm panel.");
            ConfirmFunctionKeys.WidthRequest = 259;
            AttachToTable(table2, ConfirmFunctionKeys, 0, 1);

            // Window sizes are limited to 0 to 2000, within the Int16 range used when saving.
            DefaultWindowHeight = CreateSpinButton("DefaultWindowHeight", 2000, 10, "Preferred window height.");
            AttachToTable(table2, DefaultWindowHeight, 6, 1);

            DefaultWindowWidth = CreateSpinButton("DefaultWindowWidth", 2000, 10, "Preferred window width.");
            AttachToTable(table2, DefaultWindowWidth, 5, 1);

            hbox2 = CreateHBox("hbox2");
            // The mask spin reaches 4294967295, the full uint range, and shares a row with the
            // "..." button that opens the bit mask editor.
            KeypadAddressMask = CreateSpinButton("KeypadAddressMask", 4294967295d, 10,
                "Filter messages for only keypad and device addresses we want to see.");
            PackInBox(hbox2, KeypadAddressMask, 0, true, true);
            BuildMask = new Gtk.Button();
            BuildMask.CanFocus = true;
            BuildMask.Name = "BuildMask";
            BuildMask.Label = Mono.Unix.Catalog.GetString("...");
            PackInBox(hbox2, BuildMask, 1, false, false);
            AttachToTable(table2, hbox2, 8, 1);

            hseparator5 = CreateHSeparator("hseparator5");
            AttachToTable(table2, hseparator5, 12, 0);
            hseparator6 = CreateHSeparator("hseparator6");
            AttachToTable(table2, hseparator6, 12, 1);

            IgnoreUnknownRF = CreateCheckButton("IgnoreUnknownRF", string.Empty,
                "Ignore RFX messages from devices that are not in our configuration file.");
            AttachToTable(table2, IgnoreUnknownRF, 1, 1);

            label14 = CreateLabel("label14", Mono.Unix.Catalog.GetString("Default WIndow Width"), -1, 1f);
            AttachToTable(table2, label14, 5, 0);
            label15 = CreateLabel("label15", Mono.Unix.Catalog.GetString("Confirm Function Keys"), 216, 1f);
            AttachToTable(table2, label15, 0, 0);
            label17 = CreateLabel("label17", Mono.Unix.Catalog.GetString("Keypad Address Mask"), 154, 1f);
            AttachToTable(table2, label17, 8, 0);
            label18 = CreateLabel("label18", Mono.Unix.Catalog.GetString("Default WIndow Height"), 154, 1f);
            AttachToTable(table2, label18, 6, 0);
            label19 = CreateLabel("label19", Mono.Unix.Catalog.GetString("Log Font Size"), -1, 1f);
            AttachToTable(table2, label19, 2, 0);
            label20 = CreateLabel("label20", Mono.Unix.Catalog.GetString("LCD Char Forground Color"), 154, 1f);
            AttachToTable(table2, label20, 11, 0);
            label24 = CreateLabel("label24", Mono.Unix.Catalog.GetString("LCD Char Background Color"), 154, 1f);
            AttachToTable(table2, label24, 10, 0);
            label25 = CreateLabel("label25", Mono.Unix.Catalog.GetString("Ignore Unknown RF Devices"), -1, 1f);
            AttachToTable(table2, label25, 1, 0);
            label26 = CreateLabel("label26", Mono.Unix.Catalog.GetString("LCD Background Color"), 154, 1f);
            AttachToTable(table2, label26, 9, 0);
            label27 = CreateLabel("label27", Mono.Unix.Catalog.GetString("Log History Length"), -1, 1f);
            AttachToTable(table2, label27, 3, 0);
            label34 = CreateLabel("label34", Mono.Unix.Catalog.GetString("Log File"), -1, 1f);
            AttachToTable(table2, label34, 4, 0);
            label38 = CreateLabel("label38", Mono.Unix.Catalog.GetString("Maxamize"), 154, 1f);
            AttachToTable(table2, label38, 7, 0);

            LCDBackgroundColor = CreateColorButton("LCDBackgroundColor", "Color of the LCD background");
            AttachToTable(table2, LCDBackgroundColor, 9, 1);
            LCDCharBackgroundColor = CreateColorButton("LCDCharBackgroundColor", "Color of the LCD Characters background.");
            AttachToTable(table2, LCDCharBackgroundColor, 10, 1);
            LCDCharForgroundColor = CreateColorButton("LCDCharForgroundColor", "Color of the LCD character forground");
            AttachToTable(table2, LCDCharForgroundColor, 11, 1);

            LogFileName = new Gtk.Entry();
            LogFileName.CanFocus = true;
            LogFileName.Name = "LogFileName";
            LogFileName.IsEditable = true;
            LogFileName.InvisibleChar = '●';
            AttachToTable(table2, LogFileName, 4, 1);

            LogFontSize = CreateSpinButton("LogFontSize", 25, 10, "Log tab font size.");
            AttachToTable(table2, LogFontSize, 2, 1);

            // The history length spin allows 0 to 5000, within the UInt16 range used when saving.
            LogHistoryLength = CreateSpinButton("LogHistoryLength", 5000, 10, "Log tab font size.");
            AttachToTable(table2, LogHistoryLength, 3, 1);

            MaxamizeWindow = CreateCheckButton("MaxamizeWindow", string.Empty,
                "Ignore RFX messages from devices that are not in our configuration file.");
            AttachToTable(table2, MaxamizeWindow, 7, 1);

            RestoreDefaultButton = CreateButton("RestoreDefaultButton", Mono.Unix.Catalog.GetString("Restore Defaults"),
                "Restore these settings to the factory default values.");
            AttachToTable(table2, RestoreDefaultButton, 13, 1);

            PackInBox(vbox4, table2, 0, false, false);
            notebook2.Add(vbox4);
            label13 = CreateTabLabel("label13", Mono.Unix.Catalog.GetString("General\nSettings"));
            notebook2.SetTabLabel(vbox4, label13);
            label13.ShowAll();

            // Device setup page
            vbox5 = CreateVBox("vbox5", 0);
            vbox2 = CreateVBox("vbox2", 0);

            // The notice is centred across two lines with a fixed height of 47 pixels above the
            // read button.
            label23 = CreateLabel("label23", Mono.Unix.Catalog.GetString("Before you can configure the device you need to be connected first.\nMake sure the Serial or Socket client settings are correct first."), -1, 0.5f);
            label23.HeightRequest = 47;
            label23.Justify = Gtk.Justification.Center;
            PackInBox(vbox2, label23, 0, false, false);

            buttonreadad2usbsettings = CreateButton("buttonreadad2usbsettings",
                Mono.Unix.Catalog.GetString("Read Current AD2USB Configuration Settings"),
                "Load current settings from the AD2USB");
            PackInBox(vbox2, buttonreadad2usbsettings, 1, false, false);

            vbox6 = CreateVBox("vbox6", 6);
            hseparator10 = CreateHSeparator("hseparator10");
            PackInBox(vbox6, hseparator10, 0, false, false);

            label21 = CreateLabel("label21", Mono.Unix.Catalog.GetString("The AD2USB Address must be programmed into your alarm\npanel and can not conflict with another existing keypad. Refer\nto your alarm programming manual or consult with your alarm\nmonitoring company to configure your panel for a new keypad address."), -1, 0.5f);
            PackInBox(vbox6, label21, 1, false, false);

            table4 = CreateTable("table4", 1, 2);
            // The device address is limited to 0 to 31 and starts at 18 until a read from the
            // device or a "Keypad Address" prompt replaces it.
            AD2USBAddress = CreateSpinButton("AD2USBAddress", 31, 1, "AD2USB Keypad address");
            AD2USBAddress.WidthRequest = 259;
            AD2USBAddress.Value = 18;
            AttachToTable(table4, AD2USBAddress, 0, 1);
            label16 = CreateLabel("label16", Mono.Unix.Catalog.GetString("AD2USB Address"), 216, 1f);
            AttachToTable(table4, label16, 0, 0);
            PackInBox(vbox6, table4, 2, false, false);

            hseparator9 = CreateHSeparator("hseparator9");
            PackInBox(vbox6, hseparator9, 3, false, false);

            label22 = CreateLabel("label22", Mono.Unix.Catalog.GetString("Virtual zone expanders and relay modules. If you have a real zone \nexpander or relay module make sure you do not enable a virtual\nexpander at the same address or you will have address conflicts."), -1, 0.5f);
            PackInBox(vbox6, label22, 4, false, false);

            hbox3 = CreateHBox("hbox3");
            vbox7 = CreateVBox("vbox7", 6);
            // Five rows, one per virtual zone expander. Each label names the zone range that
            // myMessageRecieved matches in the "!>" prompts.
            table3 = CreateTable("table3", 5, 2);

            label28 = CreateLabel("label28", Mono.Unix.Catalog.GetString("module #01 ZN 09-16"), -1, 1f);
            AttachToTable(table3, label28, 0, 0);
            label29 = CreateLabel("label29", Mono.Unix.Catalog.GetString("module #02 ZN 17-24"), -1, 1f);
            AttachToTable(table3, label29, 1, 0);
            label30 = CreateLabel("label30", Mono.Unix.Catalog.GetString("module #04 ZN 33-40"), -1, 1f);
            AttachToTable(table3, label30, 3, 0);
            label31 = CreateLabel("label31", Mono.Unix.Catalog.GetString("module #05 ZN 41-48"), 154, 1f);
            AttachToTable(table3, label31, 4, 0);
            label32 = CreateLabel("label32", Mono.Unix.Catalog.GetString("module #03 ZN 25-32"), -1, 1f);
            AttachToTable(table3, label32, 2, 0);

            const string ExpanderTooltip = "Enable or Disable the Virtual Zone Expander at this address";
            // Expander and relay checkboxes expand and fill horizontally, unlike the default
            // Fill-only option of AttachToTable.
            const Gtk.AttachOptions ExpandAndFill = Gtk.AttachOptions.Expand | Gtk.AttachOptions.Fill;

            module1 = CreateCheckButton("module1", string.Empty, ExpanderTooltip);
            AttachToTable(table3, module1, 0, 1, ExpandAndFill);
            module2 = CreateCheckButton("module2", string.Empty, ExpanderTooltip);
            AttachToTable(table3, module2, 1, 1, ExpandAndFill);
            module3 = CreateCheckButton("module3", string.Empty, ExpanderTooltip);
            AttachToTable(table3, module3, 2, 1, ExpandAndFill);
            module4 = CreateCheckButton("module4", string.Empty, ExpanderTooltip);
            AttachToTable(table3, module4, 3, 1, ExpandAndFill);
            module5 = CreateCheckButton("module5", string.Empty, ExpanderTooltip);
            AttachToTable(table3, module5, 4, 1, ExpandAndFill);

            PackInBox(vbox7, table3, 0, false, false);
            PackInBox(hbox3, vbox7, 0, true, false);

            vseparator1 = new Gtk.VSeparator();
            vseparator1.Name = "vseparator1";
            PackInBox(hbox3, vseparator1, 1, false, false);

            vbox8 = CreateVBox("vbox8", 6);
            table5 = CreateTable("table5", 4, 2);

            // Relay rows 0 to 3 hold relay1 to relay4. Xalign 0 left-aligns these labels, unlike
            // the right-aligned expander labels.
            label33 = CreateLabel("label33", Mono.Unix.Catalog.GetString("module #03"), -1, 0f);
            AttachToTable(table5, label33, 2, 0);
            label35 = CreateLabel("label35", Mono.Unix.Catalog.GetString("module #04"), -1, 0f);
            AttachToTable(table5, label35, 3, 0);
            label36 = CreateLabel("label36", Mono.Unix.Catalog.GetString("module #02"), -1, 0f);
            AttachToTable(table5, label36, 1, 0);
            label37 = CreateLabel("label37", Mono.Unix.Catalog.GetString("module #01"), -1, 0f);
            AttachToTable(table5, label37, 0, 0);

            relay1 = CreateCheckButton("relay1", string.Empty, ExpanderTooltip);
            AttachToTable(table5, relay1, 0, 1, ExpandAndFill);
            relay2 = CreateCheckButton("relay2", string.Empty, ExpanderTooltip);
            AttachToTable(table5, relay2, 1, 1, ExpandAndFill);
            relay3 = CreateCheckButton("relay3", string.Empty, ExpanderTooltip);
            AttachToTable(table5, relay3, 2, 1, ExpandAndFill);
            relay4 = CreateCheckButton("relay4", string.Empty, ExpanderTooltip);
            AttachToTable(table5, relay4, 3, 1, ExpandAndFill);

            PackInBox(vbox8, table5, 1, false, false);
            PackInBox(hbox3, vbox8, 2, true, false);
            PackInBox(vbox6, hbox3, 5, false, false);

            hseparator11 = CreateHSeparator("hseparator11");
            PackInBox(vbox6, hseparator11, 6, false, false);

            hbox4 = CreateHBox("hbox4");
            // The long description is the checkbox's own label text, and null skips setting a
            // tooltip.
            longrangeradio = CreateCheckButton("longrangeradio",
                Mono.Unix.Catalog.GetString("Long Range Radio emulation. This will enable emulation of a LRR\ndevice if you do not already have one installed on your panel. The\nLRR messages you can capture will tell you who armed/disarmed\nthe system. See programming field *29 in the Vista 15/20P panel."),
                null);
            PackInBox(hbox4, longrangeradio, 1, true, true);
            PackInBox(vbox6, hbox4, 7, false, false);

            hseparator12 = CreateHSeparator("hseparator12");
            PackInBox(vbox6, hseparator12, 8, false, false);

            PackInBox(vbox2, vbox6, 2, false, false);

            hbox5 = CreateHBox("hbox5");
            Deduplicate = CreateCheckButton("Deduplicate",
                Mono.Unix.Catalog.GetString("Deduplicate will attempt to remove repeat messages from the panel."),
                null);
            PackInBox(hbox5, Deduplicate, 1, true, true);
            PackInBox(vbox2, hbox5, 3, false, false);

            hseparator13 = CreateHSeparator("hseparator13");
            PackInBox(vbox2, hseparator13, 4, false, false);

            hbox6 = CreateHBox("hbox6");
            label39 = CreateLabel("label39", Mono.Unix.Catalog.GetString("AD2USB Address Filter Mask"), 187, 1f);
            PackInBox(hbox6, label39, 0, false, false);
            // The filter mask accepts the full uint range, which BuildConfigLine writes as eight
            // hexadecimal digits.
            AD2USBFilterMask = CreateSpinButton("AD2USBFilterMask", 4294967295d, 10,
                "Causes the AD2USB to filter messages \nbased upon the address of the message");
            PackInBox(hbox6, AD2USBFilterMask, 1, false, false);
            hbox7 = CreateHBox("hbox7");
            filtermask = CreateButton("filtermask", Mono.Unix.Catalog.GetString("..."), null);
            PackInBox(hbox7, filtermask, 0, false, false);
            PackInBox(hbox6, hbox7, 2, true, true);
            PackInBox(vbox2, hbox6, 5, false, false);

            hseparator14 = CreateHSeparator("hseparator14");
            PackInBox(vbox2, hseparator14, 6, false, false);

            hbox8 = CreateHBox("hbox8");
            label40 = CreateLabel("label40", Mono.Unix.Catalog.GetString("AD2USB Config Bits"), 187, 1f);
            PackInBox(hbox8, label40, 0, false, false);
            // Limited to 0 to 65535 so that BuildConfigLine can write it as four hexadecimal
            // digits.
            ConfigBits = CreateSpinButton("ConfigBits", 65535, 10, "AD2USB Custom Config Bits");
            PackInBox(hbox8, ConfigBits, 1, false, false);
            hbox9 = CreateHBox("hbox9");
            PackInBox(hbox8, hbox9, 2, true, true);
            PackInBox(vbox2, hbox8, 7, false, false);

            uploadad2usbbutton = CreateButton("uploadad2usbbutton",
                Mono.Unix.Catalog.GetString("Upload Settings to the AD2USB"),
                "Upload settings back to the AD2USB device");
            PackInBox(vbox2, uploadad2usbbutton, 8, false, false);

            PackInBox(vbox5, vbox2, 0, false, false);
            notebook2.Add(vbox5);
            label1 = CreateTabLabel("label1", Mono.Unix.Catalog.GetString("Setup\nAD2USB"));
            notebook2.SetTabLabel(vbox5, label1);
            label1.ShowAll();

            // The notebook fills the dialog's VBox at position 0, ahead of the built-in button
            // area.
            PackInBox(dialogBox, notebook2, 0, false, false);

            // Dialog buttons
            Gtk.HButtonBox actionArea = this.ActionArea;
            actionArea.Name = "dialog1_ActionArea";
            actionArea.LayoutStyle = Gtk.ButtonBoxStyle.End;

            // Each stock button is tied to a response code, so clicking it raises Response with
            // Cancel or Ok, which OnResponse handles.
            buttonCancel = CreateStockButton("buttonCancel", "gtk-cancel");
            this.AddActionWidget(buttonCancel, Gtk.ResponseType.Cancel);
            Gtk.ButtonBox.ButtonBoxChild cancelChild = (Gtk.ButtonBox.ButtonBoxChild)actionArea[buttonCancel];
            cancelChild.Expand = false;
            cancelChild.Fill = false;

            buttonOk = CreateStockButton("buttonOk", "gtk-ok");
            this.AddActionWidget(buttonOk, Gtk.ResponseType.Ok);
            Gtk.ButtonBox.ButtonBoxChild okChild = (Gtk.ButtonBox.ButtonBoxChild)actionArea[buttonOk];
            // Position 1 puts OK after Cancel in the button box, and with the End layout both sit
            // at the right edge.
            okChild.Position = 1;
            okChild.Expand = false;
            okChild.Fill = false;

            // ShowAll on the child makes every widget created above visible before the dialog
            // itself is shown.
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            // The default size is applied just before Show, so the dialog opens at 603x683 unless
            // the window manager overrides it.
            this.DefaultWidth = 603;
            this.DefaultHeight = 683;
            this.Show();

            // Handlers are connected only after all widgets exist and the dialog is shown. The
            // constructor's later assignments to Active therefore run with these handlers already
            // attached.
            this.Response += new Gtk.ResponseHandler(OnResponse);
            SocketServerSecure.Clicked += new System.EventHandler(OnSocketServerSecureClicked);
            SocketServerEnabled.Clicked += new System.EventHandler(OnSocketServerEnabledClicked);
            SocketClientSecure.Clicked += new System.EventHandler(OnSocketClientSecureClicked);
            SocketClientEnabled.Clicked += new System.EventHandler(OnSocketClientEnabledClicked);
            SerialPortEnable.Clicked += new System.EventHandler(OnSerialportenableClicked);
            RestoreDefaultButton.Clicked += new System.EventHandler(OnRestoreDefaultButtonClicked);
            MaxamizeWindow.Clicked += new System.EventHandler(OnSocketClientEnabledClicked);
            IgnoreUnknownRF.Clicked += new System.EventHandler(OnSocketClientEnabledClicked);
            BuildMask.Clicked += new System.EventHandler(OnBuildMaskClicked);
            ConfirmFunctionKeys.Clicked += new System.EventHandler(OnSerialportenableClicked);
            // The read button reacts to Pressed rather than Clicked, so the "!" goes out as soon
            // as the mouse button goes down.
            buttonreadad2usbsettings.Pressed += new System.EventHandler(OnButtonreadad2usbsettingsPressed);
            module5.Clicked += new System.EventHandler(OnSocketClientEnabledClicked);
            module4.Clicked += new System.EventHandler(OnSocketClientEnabledClicked);
            module3.Clicked += new System.EventHandler(OnSocketClientEnabledClicked);
            module2.Clicked += new System.EventHandler(OnSocketClientEnabledClicked);
            module1.Clicked += new System.EventHandler(OnSocketClientEnabledClicked);
            relay4.Clicked += new System.EventHandler(OnSocketClientEnabledClicked);
            relay3.Clicked += new System.EventHandler(OnSocketClientEnabledClicked);
            relay2.Clicked += new System.EventHandler(OnSocketClientEnabledClicked);
            relay1.Clicked += new System.EventHandler(OnSocketClientEnabledClicked);
            filtermask.Clicked += new System.EventHandler(OnFilterMaskClicked);
            uploadad2usbbutton.Clicked += new System.EventHandler(OnUploadad2usbbuttonClicked);
        }

        /// <summary>
        /// A spacing of 0 leaves the box at its default spacing; any other value is applied.
        /// </summary>
        private static Gtk.VBox CreateVBox(string name, int spacing)
        {
            Gtk.VBox box = new Gtk.VBox();
            box.Name = name;
            if (spacing != 0)
            {
                box.Spacing = spacing;
            }
            return box;
        }

        /// <summary>
        /// Every horizontal box gets 6 pixels between its children.
        /// </summary>
        private static Gtk.HBox CreateHBox(string name)
        {
            Gtk.HBox box = new Gtk.HBox();
            box.Name = name;
            box.Spacing = 6;
            return box;
        }

        /// <summary>
        /// The table is not homogeneous, so rows and columns size to their content, with 6 pixels
        /// between rows and between columns.
        /// </summary>
        private static Gtk.Table CreateTable(string name, uint rows, uint columns)
        {
            Gtk.Table table = new Gtk.Table(rows, columns, false);
            table.Name = name;
            table.RowSpacing = 6;
            table.ColumnSpacing = 6;
            return table;
        }

        private static Gtk.HSeparator CreateHSeparator(string name)
        {
            Gtk.HSeparator separator = new Gtk.HSeparator();
            separator.Name = name;
            return separator;
        }

        /// <summary>
        /// Label helper: widthRequest -1 leaves the natural width, and xalign 0, 0.5 or 1 places
        /// the text left, centred or right within its cell.
        /// </summary>
        private static Gtk.Label CreateLabel(string name, string text, int widthRequest, float xalign)
        {
            Gtk.Label label = new Gtk.Label();
            label.WidthRequest = widthRequest;
            label.Name = name;
            label.Xalign = xalign;
            label.LabelProp = text;
            return label;
        }

        private static Gtk.Label CreateTabLabel(string name, string text)
        {
            Gtk.Label label = new Gtk.Label();
            label.WidthRequest = 68;
            label.HeightRequest = 60;
            label.Name = name;
            label.LabelProp = text;
            label.Justify = Gtk.Justification.Center;
            return label;
        }

        /// <summary>
        /// A null tooltip leaves the tooltip unset. Passing string.Empty as the label gives a bare
        /// box whose text comes from a separate label in the table.
        /// </summary>
        private static Gtk.CheckButton CreateCheckButton(string name, string label, string tooltip)
        {
            Gtk.CheckButton check = new Gtk.CheckButton();
            if (tooltip != null)
            {
                check.TooltipMarkup = tooltip;
            }
            check.CanFocus = true;
            check.Name = name;
            check.Label = label;
            check.DrawIndicator = true;
            check.UseUnderline = true;
            return check;
        }

        /// <summary>
        /// A text combo with an editable entry, fixed at 349 pixels wide. Its model column 0 holds
        /// the strings that existsincombo searches.
        /// </summary>
        private static Gtk.ComboBoxEntry CreateComboBoxEntry(string name, string tooltip)
        {
            Gtk.ComboBoxEntry combo = Gtk.ComboBoxEntry.NewText();
            combo.TooltipMarkup = tooltip;
            combo.WidthRequest = 349;
            combo.Name = name;
            return combo;
        }

        /// <summary>
        /// Every spin button runs from 0 to max with a step of 1. Numeric mode accepts only numeric
        /// input, so Value always stays within the range given here.
        /// </summary>
        private static Gtk.SpinButton CreateSpinButton(string name, double max, double pageIncrement, string tooltip)
        {
            Gtk.SpinButton spin = new Gtk.SpinButton(0, max, 1);
            spin.TooltipMarkup = tooltip;
            spin.CanFocus = true;
            spin.Name = name;
            spin.Adjustment.PageIncrement = pageIncrement;
            spin.ClimbRate = 1;
            spin.Numeric = true;
            return spin;
        }

        /// <summary>
        /// The event mask lets the colour button receive press, release and motion events for the
        /// mouse button.
        /// </summary>
        private static Gtk.ColorButton CreateColorButton(string name, string tooltip)
        {
            Gtk.ColorButton colorButton = new Gtk.ColorButton();
            colorButton.TooltipMarkup = tooltip;
            colorButton.CanFocus = true;
            colorButton.Events = Gdk.EventMask.ButtonMotionMask | Gdk.EventMask.ButtonPressMask | Gdk.EventMask.ButtonReleaseMask;
            colorButton.Name = name;
            return colorButton;
        }

        private static Gtk.Button CreateButton(string name, string label, string tooltip)
        {
            Gtk.Button button = new Gtk.Button();
            if (tooltip != null)
            {
                button.TooltipMarkup = tooltip;
            }
            button.CanFocus = true;
            button.Name = name;
            button.UseUnderline = true;
            button.Label = label;
            return button;
        }

        /// <summary>
        /// With UseStock set, the label is read as a stock id such as "gtk-ok", which supplies both
        /// the text and the icon.
        /// </summary>
        private static Gtk.Button CreateStockButton(string name, string stockId)
        {
            Gtk.Button button = new Gtk.Button();
            button.CanDefault = true;
            button.CanFocus = true;
            button.Name = name;
            button.UseStock = true;
            button.UseUnderline = true;
            button.Label = stockId;
            return button;
        }

        /// <summary>
        /// Places the widget in the single cell at (row, column): column 2 and row 1 attach from
        /// left 2 to right 3 and from top 1 to bottom 2. Vertical options are always Fill with no
        /// padding.
        /// </summary>
        private static void AttachToTable(Gtk.Table table, Gtk.Widget widget, uint row, uint column, Gtk.AttachOptions xOptions = Gtk.AttachOptions.Fill)
        {
            table.Attach(widget, column, column + 1, row, row + 1, xOptions, Gtk.AttachOptions.Fill, 0, 0);
        }

        /// <summary>
        /// Adds the widget, then uses the box's child properties to move it to the given position
        /// and set its expand and fill flags. Positions can be set out of order because GTK
        /// reorders the children.
        /// </summary>
        private static void PackInBox(Gtk.Box box, Gtk.Widget widget, int position, bool expand, bool fill)
        {
            box.Add(widget);
            Gtk.Box.BoxChild child = (Gtk.Box.BoxChild)box[widget];
            child.Position = position;
            child.Expand = expand;
            child.Fill = fill;
        }
    }
}
