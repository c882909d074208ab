/*
 * Exercises the main window's menus and dialogs through fixed pixel positions. Tests open the
 * Configure dialog from the keyboard and click its tabs and buttons. They then compare the saved
 * mysettings.config in the run's folder, or the output log, with what should follow. Respond waits
 * for the dialog to go away, so the settings file is read only after it has closed.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ad2usbgui.tests
{
	public class DialogTests
	{
		// positions in the Configure dialog
		const int Tabs = 42, GeneralTab = 107, SetupTab = 177;
		/// <summary>
		/// Cancel and OK share one row at the bottom of the dialog.
		/// </summary>
		const int ButtonRow = 659, CancelButton = 452, OkButton = 550;

		/// <summary>
		/// Runs with no link only reach the wait-for-link line, so that is the default start-up
		/// marker.
		/// </summary>
		static string Started(ProgramRun run, string wait = "Waiting for communication to AD2USB to open")
		{
			run.AssertOutput(wait);
			return run.Window("AD2USB Virtual Keypad");
		}

		static string OpenConfigure(ProgramRun run, string window)
		{
			// Opens the menu with alt+s and picks the third item, which is Configure.
			run.Send(window, "key alt+s Down Down Return");
			return run.Window("Configuration");
		}

		static void Respond(ProgramRun run, string dialog, int button)
		{
			run.Click(dialog, button, ButtonRow);
			// Allows up to 10 seconds for the dialog to close before the settings file is read.
			Assert.True(ProgramRun.WaitUntil(() => !run.Shown("Configuration"), 10));
		}

		string Settings(ProgramRun run)
		{
			return File.ReadAllText(Path.Combine(run.Dir, "mysettings.config"));
		}

		[Fact]
		public void ConfigureSavesOnOkOnly()
		{
			using (var run = new ProgramRun().Start())
			{
				string window = Started(run);
				// Snapshots the file so Cancel can be checked to leave it byte-for-byte unchanged.
				string before = Settings(run);
				string configure = OpenConfigure(run, window);
				run.Click(configure, Tabs, GeneralTab);
				run.Click(configure, 433, 405); // Restore Defaults
				Respond(run, configure, CancelButton);
				Assert.Equal(before, Settings(run));

				configure = OpenConfigure(run, window);
				run.Click(configure, Tabs, GeneralTab);
				run.Click(configure, 433, 405);
				Respond(run, configure, OkButton);
				run.AssertOutput("Saving settings");
				// After Restore Defaults and OK, the file holds the defaults: font size 8, width
				// 650 and character background 0x303030.
				Assert.Contains("<add key=\"log_font_size\" value=\"8\" />", Settings(run));
				Assert.Contains("<add key=\"DefaultWidth\" value=\"650\" />", Settings(run));
				Assert.Contains("<add key=\"lcd_char_background_color\" value=\"0x303030\" />", Settings(run));
				System.Threading.Thread.Sleep(1000);
				// A second later the program must still be running, so saving alone does not end
				// it.
				Assert.False(run.Exited);
			}
		}

		[Fact]
		public void ConfigureAlertsUndoTheExcludedChoices()
		{
			// The serial link is enabled first, so enabling the socket client raises alerts.
			var settings = new Dictionary<string, string> { { "CommPort", "true" }, { "CommPort_Name", "/dev/null-port" } };
			using (var run = new ProgramRun(null, settings).Start())
			{
				string window = Started(run);
				string configure = OpenConfigure(run, window);
				foreach (int y in new[] { 117, 208 }) // Socket Client Enabled, then its Secure Socket
				{
					run.Click(configure, 257, y);
					// Each click raises an alert window, found as the one that is neither the main
					// window nor the dialog; Return dismisses it.
					run.Send(run.NewWindow(window, configure), "key Return");
				}
				Respond(run, configure, OkButton);
				// Both socket choices end up false while the serial setting keeps true, so the
				// alerts undid the new choices.
				Assert.Contains("<add key=\"SocketClient\" value=\"false\" />", Settings(run));
				Assert.Contains("<add key=\"SocketClient_secure\" value=\"false\" />", Settings(run));
				Assert.Contains("<add key=\"CommPort\" value=\"true\" />", Settings(run));
			}
		}

		[Fact]
		public void MaskGridReturnsItsMaskOnOkAndTheOldOneOnCancel()
		{
			using (var run = new ProgramRun().Start())
			{
				string window = Started(run);
				string configure = OpenConfigure(run, window);
				run.Click(configure, Tabs, GeneralTab);
				run.Click(configure, 551, 254); // "..." beside Keypad Address Mask
				string grid = run.Window("Select Addresses");
				run.Click(grid, 22, 20); // address 0
				run.Click(grid, 316, 222); // OK
				run.Click(configure, 551, 254);
				grid = run.Window("Select Addresses");
				run.Click(grid, 68, 20); // address 1
				run.Click(grid, 220, 222); // Cancel
				Respond(run, configure, OkButton);
				// The saved mask includes the address chosen before OK but not the one toggled
				// before Cancel, which left the mask as it was.
				Assert.Contains("<add key=\"keypad_address_mask\" value=\"0x100FF80\" />", Settings(run));
			}
		}

		[Fact]
		public void SetupPageUploadsThenReadsTheDeviceSettings()
		{
			using (var run = new ProgramRun("socket").Start())
			{
				string window = Started(run, "Sending '\\r\\n' command to the AD2USB");
				string configure = OpenConfigure(run, window);
				run.Click(configure, Tabs, SetupTab);
				run.Click(configure, 534, 266); // relay module #01
				run.Click(configure, 320, 542); // Config Bits, past its four hex digits
				run.Send(configure, "key ctrl+a");
				run.Send(configure, "type 70000");
				// Config Bits is cleared and given a value past four hex digits; the upload line
				// below expects CONFIGBITS=FFFF.
				run.Send(configure, "key Tab");
				run.Click(configure, 340, 569); // Upload
				// REL=YNNN shows only the first relay module enabled, the one clicked above.
				run.AssertOutput("!CONFIG>ADDRESS=18&CONFIGBITS=FFFF&LRR=N&EXP=NNNNN&REL=YNNN&MASK=FFFFFFFF&DEDUPLICATE=N");
				run.Click(configure, 340, 64); // Read
				run.AssertOutput("!Reading configuration");
				// Reading back reports module 01 enabled and module 04 not, the same as what was
				// uploaded.
				run.AssertOutput("!>Enable relay module #01(Y)");
				run.AssertOutput("!>Enable relay module #04(N)");
			}
		}

		[Fact]
		public void AboutShowsTheVersionsAndCloses()
		{
			using (var run = new ProgramRun("socket").Start())
			{
				string window = Started(run, "Sending '\\r\\n' command to the AD2USB");
				run.Send(window, "key alt+s Return");
				run.Click(run.Window("About"), 568, 110);
				Assert.True(ProgramRun.WaitUntil(() => !run.Shown("About"), 10));
			}
		}

		[Fact]
		public void ExitEndsTheProgram()
		{
			using (var run = new ProgramRun().Start())
			{
				// Up from the opened menu wraps to its last item, which is Exit.
				run.Send(Started(run), "key alt+s Up Return");
				Assert.True(ProgramRun.WaitUntil(() => run.Exited, 10));
			}
		}

		[Fact]
		public void ClosingTheWindowRunsTheModulesDestroyAndEnds()
		{
			using (var run = new ProgramRun().Start())
			{
				run.Close(Started(run));
				// Closing the window sends the offline alert before quit is called, so shutdown
				// passes through the modules first.
				run.AssertOutput("sending alert: AD2USBGUI Alert: System Offline");
				run.AssertOutput("Calling quit");
				Assert.True(ProgramRun.WaitUntil(() => run.Exited, 10));
			}
		}
	}
}
