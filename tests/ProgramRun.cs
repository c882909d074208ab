using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ad2usbgui.tests
{
	/// <summary>
	/// Runs the built program from a copy of its folder, as a user starts it, with the device
	/// stand-in behind a pty (serial) or a TCP port (socket client), and reads what it prints.
	/// </summary>
	public class ProgramRun : IDisposable
	{
		public static readonly string Root = FindRoot();
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "ad2usbgui-" + Guid.NewGuid().ToString("N"));
		public readonly string Scenario;
		public int Port;
		readonly StringBuilder m_output = new StringBuilder();
		readonly StringBuilder m_device = new StringBuilder();
		readonly List<Process> m_processes = new List<Process>();
		Process m_program;

		/// <param name="link">"serial", "socket" or null for no device.</param>
		public ProgramRun(string link = null, IDictionary<string, string> settings = null, params string[] scenario)
		{
			Copy(Path.Combine(Root, "ad2usbgui", "bin"), Dir);
			Scenario = Path.Combine(Dir, "scenario.txt");
			File.WriteAllLines(Scenario, scenario);
			var keys = new Dictionary<string, string> { { "CommPort", "false" } };
			string device = "EXEC:\"python3 " + Path.Combine(Root, "stubs", "ad2usb-device", "ad2usb-device.py") + " " + Scenario + "\"";
			if (link == "serial")
			{
				keys["CommPort"] = "true";
				keys["CommPort_Name"] = Path.Combine(Dir, "pty");
				Start("socat", "PTY,link=" + keys["CommPort_Name"] + ",raw,echo=0 " + device, m_device);
				WaitUntil(() => File.Exists(keys["CommPort_Name"]), 10);
			}
			else if (link == "socket")
			{
				Port = FreePort();
				keys["SocketClient"] = "true";
				keys["SocketClient_port"] = Port.ToString();
				Start("socat", "TCP-LISTEN:" + Port + ",bind=127.0.0.1,reuseaddr,fork " + device, m_device);
				WaitUntil(() => Connects(Port), 10);
			}
			foreach (var pair in settings ?? new Dictionary<string, string>())
			{
				keys[pair.Key] = pair.Value;
			}
			File.WriteAllText(Path.Combine(Dir, "mysettings.config"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<appSettings>\n" +
				string.Concat(keys.Select(k => "  <add key=\"" + k.Key + "\" value=\"" + k.Value + "\" />\n")) + "</appSettings>\n");
		}

		public ProgramRun Start()
		{
			var info = new ProcessStartInfo("mono", "ad2usbgui.exe") { WorkingDirectory = Dir };
			// a home of its own, whose file chooser opens in the program's folder
			info.EnvironmentVariables["HOME"] = Dir;
			Directory.CreateDirectory(Path.Combine(Dir, ".config", "gtk-2.0"));
			File.WriteAllText(Path.Combine(Dir, ".config", "gtk-2.0", "gtkfilechooser.ini"), "[Filechooser Settings]\nStartupMode=cwd\n");
			info.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Root, "stubs", "ad2usb-device", "ptyioctl.so");
			m_program = Start(info, m_output);
			return this;
		}

		public string Output { get { lock (m_output) return m_output.ToString(); } }
		public string Device { get { lock (m_device) return m_device.ToString(); } }
		public bool Exited { get { return m_program.HasExited; } }

		public void AssertOutput(string text, int seconds = 30)
		{
			Assert.True(WaitUntil(() => Output.Contains(text), seconds), "no '" + text + "' in:\n" + Output + "\ndevice:\n" + Device);
		}

		public void AssertDevice(string text, int seconds = 15)
		{
			Assert.True(WaitUntil(() => Device.Contains(text), seconds), "device got no '" + text + "':\n" + Device + "\nprogram:\n" + Output);
		}

		/// <summary>Adds lines for the device stand-in to send.</summary>
		public void Feed(params string[] lines)
		{
			File.AppendAllLines(Scenario, lines);
		}

		/// <summary>Runs xdotool (keys, clicks, window search) on the test's X display.</summary>
		public string Xdo(string args)
		{
			return Run("xdotool", args);
		}

		/// <summary>Waits for a window of that title and returns its id.</summary>
		public string Window(string title)
		{
			string id = null;
			Assert.True(WaitUntil(() => (id = Xdo("search --onlyvisible --name \"^" + title + "\"").Split('\n').Last()).Length > 0, 15), "no window " + title);
			Thread.Sleep(500);
			return id;
		}

		/// <summary>Clicks at a point given relative to the window's top left corner.</summary>
		public void Click(string window, int x, int y)
		{
			Xdo("mousemove --window " + window + " " + x + " " + y + " click 1");
			Thread.Sleep(300);
		}

		/// <summary>Gives the window the focus, then runs an xdotool action such as "key Return" or "type text".</summary>
		public void Send(string window, string action)
		{
			Xdo("windowfocus --sync " + window);
			Thread.Sleep(500);
			Xdo(action.StartsWith("type") ? "type --delay 50" + action.Substring(4) : action);
			Thread.Sleep(1000);
		}

		/// <summary>Waits for a visible window of the program that is not one of these.</summary>
		public string NewWindow(params string[] known)
		{
			string id = null;
			Assert.True(WaitUntil(() => (id = Xdo("search --onlyvisible --pid " + m_program.Id).Split('\n').FirstOrDefault(w => w.Length > 0 && !known.Contains(w))) != null, 15), "no new window");
			Thread.Sleep(500);
			return id;
		}

		/// <summary>Asks the window to close, as a window manager's close button does (WM_DELETE_WINDOW).</summary>
		public void Close(string window)
		{
			Run("/usr/bin/python3", "-c \"import sys; from Xlib import display, X, protocol; d = display.Display(); w = d.create_resource_object('window', " + window +
				"); w.send_event(protocol.event.ClientMessage(window=w, client_type=d.intern_atom('WM_PROTOCOLS'), data=(32, [d.intern_atom('WM_DELETE_WINDOW'), X.CurrentTime, 0, 0, 0]))); d.flush()\"");
		}

		public bool Shown(string title)
		{
			return Xdo("search --onlyvisible --name \"^" + title + "\"").Length > 0;
		}

		/// <summary>The share of the window's pixels that have exactly this colour ("#FF0000").</summary>
		public double ColorShare(string window, string color)
		{
			string shot = Path.Combine(Dir, "shot.png");
			Run("import", "-window " + window + " " + shot);
			return double.Parse(Run("convert", shot + " -fill black +opaque \"" + color + "\" -fill white -opaque \"" + color + "\" -format %[fx:mean] info:"),
				System.Globalization.CultureInfo.InvariantCulture);
		}

		static string Run(string file, string args)
		{
			var info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
			using (Process p = Process.Start(info))
			{
				string result = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return result.Trim();
			}
		}

		public static bool WaitUntil(Func<bool> condition, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.Now > end)
				{
					return false;
				}
				Thread.Sleep(100);
			}
			return true;
		}

		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static bool Connects(int port)
		{
			try
			{
				using (new TcpClient("127.0.0.1", port)) return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public Process Start(string file, string args, StringBuilder output)
		{
			return Start(new ProcessStartInfo(file, args), output);
		}

		Process Start(ProcessStartInfo info, StringBuilder output)
		{
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			var p = Process.Start(info);
			// read as it comes, not by lines: keys reach the device with no line end
			foreach (StreamReader reader in new[] { p.StandardOutput, p.StandardError })
			{
				new Thread(() => { int c; while ((c = reader.Read()) != -1) lock (output) output.Append((char)c); }) { IsBackground = true }.Start();
			}
			m_processes.Add(p);
			return p;
		}

		public void Dispose()
		{
			foreach (Process p in m_processes)
			{
				try { if (!p.HasExited) p.Kill(); } catch (InvalidOperationException) { }
			}
			Thread.Sleep(300);
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}

		static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string dir in Directory.GetDirectories(from))
				Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}

		static string FindRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "ad2usbgui.sln")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return dir;
		}
	}
}
