/*
 * Checks that the program starts the same way over each kind of link, and that the socket server
 * passes traffic both ways. Start-up is confirmed by waiting for a fixed sequence of output lines.
 * Disarmed is the keypad line other test classes also feed as a normal ready state.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace ad2usbgui.tests
{
	public class LinkTests
	{
		public const string Disarmed = "[1000000100000000----],008,[f70000051008001c08020000000000],\"****DISARMED****  Ready to Arm  \"";

		static void AssertStartUp(ProgramRun run)
		{
			// Lines are awaited in this order: link up, not in config mode, the version reply, the
			// saved config and the fed keypad message.
			run.AssertOutput("Communicaiton to AD2USB established");
			run.AssertOutput("The AD2USB not in config mode. Continuing to initialize.");
			run.AssertOutput("!VER:ffffffff,V2.2a.8.2");
			run.AssertOutput("Found and saving Config String");
			run.AssertOutput(Disarmed);
		}

		[Fact]
		public void SerialLinkRunsTheStartUp()
		{
			using (var run = new ProgramRun("serial", null, Disarmed).Start())
			{
				AssertStartUp(run);
			}
		}

		[Fact]
		public void SocketClientRunsTheStartUp()
		{
			using (var run = new ProgramRun("socket", null, Disarmed).Start())
			{
				AssertStartUp(run);
			}
		}

		[Fact]
		public void SocketServerSharesTheDevice()
		{
			// A free port is picked so the server can listen without clashing with other runs.
			int port = ProgramRun.FreePort();
			var settings = new Dictionary<string, string> {
				{ "SocketServer", "true" }, { "SocketServer_host", "127.0.0.1" }, { "SocketServer_port", port.ToString() } };
			using (var run = new ProgramRun("serial", settings).Start())
			{
				run.AssertOutput("Found and saving Config String");
				using (var client = new TcpClient("127.0.0.1", port))
				{
					var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
					run.Feed("!RFX:0999999,80");
					string line;
					// Reads lines until the fed device line comes back through the server. A null
					// line means the server closed the stream first, and that fails the test.
					while ((line = reader.ReadLine()) != "!RFX:0999999,80")
					{
						Assert.NotNull(line);
					}
					byte[] command = Encoding.ASCII.GetBytes("L171\r\n");
					client.GetStream().Write(command, 0, command.Length);
					// The command written by the client must arrive at the device, so the server
					// forwards in both directions.
					run.AssertDevice("L171");
				}
			}
		}
	}
}
