using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using ad2usbgui.dynamic.api;
using ad2usbgui;

namespace ad2usbgui.dynamic.modules
{
	public class MyStuff : ad2usbModule
	{
		private Configuration myConfig;
		private cQuantumFoam QuantumFoam;

		// these variables are used to track what the most recent state of the alarm 
		// minus the ready bit and other transient items is so that when we get a 
		// subsequent alarm message we can compare it against what we knew previously 
		// and perform some kind of action based on what we know changed
		private int m_last_alarm_state = -1;
		private int m_last_alarm_sticky_bit = -1;
		private int m_last_armed_state = -1;
		private int m_last_fire_state = -1;

		//constructor
		public MyStuff()
		{
		}

		public string getDescription()
		{
			return "Perform the actions I want for my house";
		}

		public string getName()
		{
			return "MyStuff";
		}

		public string getVersion()
		{
			return "V1.0b";
		}

		// this function is required for interpreting the alphanumeric output used by the 
		// keypad (like when it says something like 12:04 AM)
		public string hextostring(string input)
		{
			string output = "";
			try
			{
				for (int i = 0; i < input.Length; i += 2)
				{
					int charvalue = Convert.ToInt32(input.Substring(i, 2), 16);
					// Bytes outside printable ASCII (32 to 126) become '?', so the output is
					// always one printable character per two hex digits.
					if (charvalue < 32 || charvalue > 126) charvalue = 63;
					output += (char)charvalue;
				}
			}
			catch
			{
				return "PARSE ERROR";
			}
			return output;
		}

		public int init(object qf)
		{
			QuantumFoam = qf as cQuantumFoam;
			String Path_Config = Path.Combine(
				Path.GetDirectoryName(QuantumFoam.m_exe.Location),
				"modules" +
				Path.DirectorySeparatorChar);

			// The config is read once at load, so a changed file only takes effect after a
			// restart.
			myConfig = Configuration.Deserialize(Path_Config + "mystuff.config");

			QuantumFoam.InsertTextView(getName() + " " + getVersion() + " initialized", false, true);
			QuantumFoam.AlphaMessageParsed += myAlphaMessageParsed; // event triggers that the alpha portion of a message has arrived and been parsed
			QuantumFoam.MessageReceived += myMessageRecieved; // event triggers when the core receives a string from the panel
			QuantumFoam.IdleLoop += myIdleLoop; // event triggers when the core is checking its queues from the panel but its empty
			QuantumFoam.OnDestroy += destroy; // this is for if you need to do anything before the core closes, i.e. gracefully shutting down a connection to something or whatnot
			QuantumFoam.ItemsListChanged += MyItemsListChanged; // event triggers when ever the list of both zone of system shortcut changes (either they are added or removed)
			return 1;
		}

		public void destroy()
		{
			SendAlert("System Offline", "AD2USBGUI is exiting.");
			// do whatever you need to execute prior to the module shutting down
		}

		public void myAlphaMessageParsed(Message message)
		{
			// message.Armed_Away and Armed_Home is a status bit that ONLY occurs if the 
			// panel is armed, it won't  trigger otherwise. Since AD2 messages will tell you 
			// AFTER you arm/disarm what the status is and not exactly when it is arm/disarmed. 
			// When the panel actually changes the bits that let us know if it's armed or 
			// not its almost immediate, so this acts as more real time unlike Armed/Disarmed 
			// message which takes several seconds after the panel is actually armed/disarmed 
			// for the ad2 to know what happened. 
			if (m_last_armed_state == 0)
			{
				if (message.Armed_Away || message.Armed_Home)
				{
					m_last_armed_state = 1;
					SendAlert("System Armed", "The alarm system was just armed");
				}
			}

			// This runs after the block above in the same call, but the block above only sets 1
			// when armed, so this cannot immediately undo it.
			if (m_last_armed_state == 1)
			{
				if (!message.Armed_Away && !message.Armed_Home)
				{
					m_last_armed_state = 0;
					SendAlert("System Disarmed", "The alarm was just disarmed");
				}
			}

			// we use the alarm bell to trigger an alert here, but you could also log into a database or a view log or whatever
			if (m_last_alarm_state == 0 && message.AlarmBell == true)
			{
				m_last_alarm_state = 1;
				SendAlert("System ALARM", "An alarm is active");
			}

			// upon restore we notify (but its not as important to be notified about this one)
			if (m_last_alarm_state == 1 && message.AlarmBell == false)
			{
				m_last_alarm_state = 0;
				SendAlert("System Restored", "The alarm is now restored");
			}

			if (m_last_alarm_sticky_bit == 0 && message.AlarmEventOccured == true)
			{
				m_last_alarm_sticky_bit = 1;
				SendAlert("System Stickbit Set", "The alarm sticky bit was set");
			}

			if (m_last_alarm_sticky_bit == 1 && message.AlarmEventOccured == false)
			{
				m_last_alarm_sticky_bit = 0;
				SendAlert("System Stickbit Cleared", "The alarm sticky bit was cleared");
			}

			if (m_last_fire_state == 0 && message.FireAlarm == true)
			{
				m_last_fire_state = 1;
				SendAlert("System Fire Active", "A fire alarm is now active");
			}

			if (m_last_fire_state == 1 && message.FireAlarm == false)
			{
				m_last_fire_state = 0;
				SendAlert("System Fire Restored", "The fire alarm is now restored");
			}

			// This runs last, so on the very first message none of the change checks above fire.
			// That message only records the state and sends one summary mail.
			if (m_last_armed_state == -1)
			{
				// this is set on start so we don't falsely trigger saying its a "change" in
				// arm state when its not, we need to record the armed state
				String Armed = "DISARMED";
				if (message.Armed_Away || message.Armed_Home)
				{
					m_last_armed_state = 1;
					Armed = "ARMED";
				}
				else
				{
					m_last_armed_state = 0;
					if (message.Ready)
						Armed += " READY";
					else
						Armed += " NOTREADY";
				}

				// convert the fault bits to strings
				String alarm_bell = (message.AlarmBell == false) ? "CLEAR" : "ACTIVE";
				String alarm_bit = (message.AlarmEventOccured == false) ? "CLEAR" : "ACTIVE";
				String fire = (message.FireAlarm == false) ? "CLEAR" : "ACTIVE";

				// use the above strings to build the boot message
				String boot_message = "";
				if (message.AlarmBell)
				{
					m_last_alarm_state = 1;
					boot_message += " ALARM: " + alarm_bell;
				}
				else
				{
					m_last_alarm_state = 0;
				}

				if (message.AlarmEventOccured)
				{
					m_last_alarm_sticky_bit = 1;
					boot_message += " ALARM STICKY BIT: " + alarm_bit;
				}
				else
				{
					m_last_alarm_sticky_bit = 0;
				}

				if (message.FireAlarm)
				{
					m_last_fire_state = 1;
					boot_message += " FIRE ALARM: " + fire;
				}
				else
				{
					m_last_fire_state = 0;
				}

				// notify the administrator if something happened that we were unaware of
				SendAlert("mystuff initialized: " + Armed, "we were reset is everything ok? The system is currently " + Armed + boot_message);
			}
		}

		public int myIdleLoop()
		{ // this is called when the idle loop is idle, we don't need this now
			return 1;
		}

		public void MyItemsListChanged(Gtk.TreeIter iter)
		{
			// The column numbers are the tree view model's layout: 0 type, 1 name, 5 and 6 new and
			// old status as hex strings, 8 the id.
			Gtk.TreeStore myListStore = (Gtk.TreeStore)QuantumFoam.m_RFTreeView.Model;
			uint zone = Convert.ToUInt32(myListStore.GetValue(iter, 8));
			string zone_name = (string)myListStore.GetValue(iter, TreeStoreColumns.NAME);
			string list_type = (string)myListStore.GetValue(iter, TreeStoreColumns.TYPE);
			int next_status = Convert.ToInt32((string)myListStore.GetValue(iter, 5), 16);
			int last_status = Convert.ToInt32((string)myListStore.GetValue(iter, 6), 16);
			QuantumFoam.InsertTextView("!MS> Item List changed name: " + zone_name + " id: " + zone, false, true);

			if (zone_name == "MY_SECRET_SENSOR")
			{
				bool flag = false;
				// 0b00100000 = 0x20. For example, a status of "20" has the bit set and "00" does
				// not.
				int mask = Convert.ToInt32("00100000", 2); // open/close bit from zone list

				if (list_type == "RF")
				{
					// for RF devices only trigger when the open/close bit itself changed
					if (((next_status & mask) != (last_status & mask)))
					{
						flag = true;
					}
				}
				else
				{
					// for all other devices if any change happens trigger
					flag = true;
				}

				// For a non-RF item that fires on another change, the FAULTED or RESTORED wording
				// still comes from the same bit.
				if (flag)
				{
					// notify the administrator that the secret thing we were monitoring happened
					string message = (((next_status & mask) > 0) ? "FAULTED" : "RESTORED");
					SendAlert((zone_name + " was " + message), "Someone just " + message + " our sensor (" + zone_name + ") id: " + zone);
				}
			}
		}

		public void myMessageRecieved(string message)
		{
			if (message.StartsWith("!AUI:"))
			{
				// this was a command the keypad sent us, in this case once per minute it'll return the time
				string received = this.hextostring(message.Substring(5));

				// do something with the info if you wish:
				QuantumFoam.InsertTextView("!MS> '" + received + "'", false, true);
			}
		}

		/// <summary>
		/// Returns false and logs instead of throwing, so a mail failure never interrupts the event
		/// handler that triggered it. A bad port string also ends up here.
		/// </summary>
		public bool SendAlert(string Subject, string AlertMessage)
		{
			// notify me if the alarm system has an event using regular email
			try
			{
				using MailMessage mail = new MailMessage();
				mail.To.Add(myConfig.mail_to);
				mail.From = new MailAddress(myConfig.mail_from);
				mail.Subject = "AD2USBGUI Alert: " + Subject;
				mail.Body = AlertMessage;

				// A new client is built for every alert, and each send runs synchronously on the
				// calling event.
				using SmtpClient client = new SmtpClient(myConfig.mail_host, Convert.ToInt32(myConfig.mail_port));
				NetworkCredential cred = new NetworkCredential(myConfig.mail_user, myConfig.mail_pass);
				client.Credentials = cred;
				// a configured login only goes out over STARTTLS
				client.EnableSsl = !String.IsNullOrEmpty(myConfig.mail_user);
				QuantumFoam.InsertTextView("!MS> sending alert: " + mail.Subject, false, true);
				client.Send(mail);
			}
			catch (Exception e)
			{
				QuantumFoam.InsertTextView("!MS> Error sending alert: " + e.Message, false, true);
				return false;
			}
			return true;
		}
	} // class MyStuff
} // namespace ad2usbgui.dynamic.modules
