/*
 * Drives the running program through its window with simulated clicks and keystrokes. Each test
 * then checks what reached the device or the program's output log. Every test waits for the
 * start-up command line before touching the window.
 */
using System.IO;
using Xunit;

namespace ad2usbgui.tests
{
	public class CommandTests
	{
		/// <summary>
		/// Waits for the start-up send line, so the link is up before clicks are sent, then returns
		/// the main window's handle.
		/// </summary>
		static string Started(ProgramRun run)
		{
			run.AssertOutput("Sending '\\r\\n' command to the AD2USB");
			return run.Window("AD2USB Virtual Keypad");
		}

		[Fact]
		public void KeypadButtonsSendTheirKeysOverTheSocket()
		{
			using (var run = new ProgramRun("socket").Start())
			{
				string window = Started(run);
				// Three columns by four rows of keypad buttons, clicked row by row; that gives the
				// key order 1 to 9, then *, 0 and #.
				int[] columns = { 539, 578, 617 };
				int[] rows = { 15, 46, 77, 108 };
				foreach (int y in rows)
					foreach (int x in columns)
						run.Click(window, x, y);
				run.AssertDevice("123456789*0#");
			}
		}

		[Fact]
		public void RestartSendsEquals()
		{
			using (var run = new ProgramRun("serial").Start())
			{
				run.Click(Started(run), 33, 222);
				run.AssertOutput("!boot");
				run.AssertOutput("!Ready.");
			}
		}

		[Fact]
		public void CustomCommandSendsTheTextWithALineEnd()
		{
			using (var run = new ProgramRun("serial").Start())
			{
				string window = Started(run);
				run.Click(window, 33, 265);
				// The click opens a new text-entry window; its handle is found as the window that
				// was not there before.
				run.Send(run.NewWindow(window), "type L171");
				run.Xdo("key Return");
				run.AssertDevice("L171\n");
			}
		}

		[Fact]
		public void FirmwareUploadSendsTheRecordsThenRestoresTheConfig()
		{
			using (var run = new ProgramRun("socket").Start())
			{
				string hex = Path.Combine(run.Dir, "firmware.hex");
				// Writes three Intel HEX records: a 16-byte data record, a 4-byte data record and
				// the end-of-file record.
				File.WriteAllText(hex, ":10000000000102030405060708090A0B0C0D0E0F78\r\n:0400100010111213A6\r\n:00000001FF\r\n");
				string window = Started(run);
				run.Send(window, "key alt+s Down Return");
				run.Send(run.Window("Select the file to upload"), "type firmware.hex");
				run.Xdo("key Return");
				run.AssertOutput("Found load setting state to UploadMode3");
				run.AssertOutput("Sending :0400100010111213A6");
				run.AssertOutput("Uploading done resetting the AD2USB and waiting for Ready.");
				run.AssertOutput("Send>ADDRESS=18&CONFIGBITS=ff00");
				// Splitting on the phrase gives 3 parts only when it occurred twice: once at
				// start-up and once after the upload's reset.
				Assert.True(ProgramRun.WaitUntil(() => run.Output.Split(new[] { "Found Version String" }, System.StringSplitOptions.None).Length == 3, 20));
			}
		}
	}
}
