using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ad2usbgui.tests
{
	public class ModuleTests
	{
		/// <summary>A keypad line for a watched address with the given status bits (1 Ready .. 16 PerimeterOnly) set.</summary>
		static string Keypad(params int[] bits)
		{
			// Position i of the 16 flags is '1' when i is among the bits, so Keypad(1, 8) gives
			// 1000000100000000.
			string flags = new string(Enumerable.Range(1, 16).Select(i => bits.Contains(i) ? '1' : '0').ToArray());
			return "[" + flags + "----],008,[f70000051008001c08020000000000],\"****DISARMED****  Ready to Arm  \"";
		}

		[Fact]
		public void ModulesLoadAndAFileThatIsNotAModuleIsReported()
		{
			using (var run = new ProgramRun())
			{
				// Written before Start so the program meets it when it loads the modules folder.
				File.WriteAllText(Path.Combine(run.Dir, "modules", "notamodule.dll"), "not a module");
				run.Start();
				run.AssertOutput("Error loading module 'notamodule.dll'. Is this a real module?");
				run.AssertOutput("MyStuff V1.0b initialized");
				run.AssertOutput("webkit V1.0 initialized");
				Assert.DoesNotContain("Error running Init", run.Output);
			}
		}

		[Fact]
		public void MyStuffMailsStateChangesTheSecretSensorAndGoingOffline()
		{
			const int Ready = 1, ArmedAway = 2, AC = 8, StickyBit = 10, AlarmBell = 11, Fire = 14;
			using (var run = new ProgramRun("socket", null, Keypad(Ready, AC), Keypad(ArmedAway, AC), Keypad(ArmedAway, AC, StickyBit, AlarmBell),
				Keypad(ArmedAway, AC, StickyBit, AlarmBell, Fire), "!RFX:0123456,20", "!AUI:48656c6c6f"))
			{
				var mail = new StringBuilder();
				int port = ProgramRun.FreePort();
				// The Debugging handler prints each message it receives, subject lines included,
				// and that output goes into mail.
				run.Start("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Debugging", mail);
				string config = Path.Combine(run.Dir, "modules", "mystuff.config");
				File.WriteAllText(config, File.ReadAllText(config).Replace("<mail_port>8025<", "<mail_port>" + port + "<"));
				string exeConfig = Path.Combine(run.Dir, "ad2usbgui.exe.config");
				// Renaming the sensor lets its fault alert be told apart by the subject alone.
				File.WriteAllText(exeConfig, File.ReadAllText(exeConfig).Replace("name=\"Front Door\"", "name=\"MY_SECRET_SENSOR\""));
				run.Start();
				run.AssertOutput("!MS> 'Hello'");
				run.Close(run.Window("AD2USB Virtual Keypad"));
				foreach (string subject in new[] { "mystuff initialized: DISARMED READY", "System Armed", "System Stickbit Set", "System ALARM",
					"System Fire Active", "MY_SECRET_SENSOR was FAULTED", "System Offline" })
				{
					// Each subject gets up to 10 seconds, and a miss shows both the mail and the
					// program output.
					Assert.True(ProgramRun.WaitUntil(() => mail.ToString().Contains("Subject: AD2USBGUI Alert: " + subject), 10), subject + " not in:\n" + mail + "\n" + run.Output);
				}
			}
		}

		[Fact]
		public void MyStuffSendsNoLoginToAMailServerWithoutTls()
		{
			using (var run = new ProgramRun("socket", null, Keypad(1, 8)))
			{
				var mail = new StringBuilder();
				int port = ProgramRun.FreePort();
				run.Start("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Debugging", mail);
				string config = Path.Combine(run.Dir, "modules", "mystuff.config");
				// With a login set, the test expects an error and no message reaching the plain,
				// non-TLS server.
				File.WriteAllText(config, File.ReadAllText(config).Replace("<mail_port>8025<", "<mail_port>" + port + "<")
					.Replace("<mail_user></mail_user>", "<mail_user>alice</mail_user>").Replace("<mail_pass></mail_pass>", "<mail_pass>secret</mail_pass>"));
				run.Start();
				run.AssertOutput("!MS> Error sending alert");
				Assert.DoesNotContain("Subject:", mail.ToString());
			}
		}
	}
}
