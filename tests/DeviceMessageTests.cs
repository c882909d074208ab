/*
 * Feeds scripted device lines to the running program and checks how they show up. The checks cover
 * the output log, the item list, the log file and the share of red pixels in the window. Each
 * ProgramRun names the link to use and optional setting overrides; any further arguments are the
 * device lines to feed.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace ad2usbgui.tests
{
	public class DeviceMessageTests
	{
		[Fact]
		public void KeypadMessageCountsOnlyForAWatchedAddress()
		{
			// address bits 00000010 are outside the mask 0xFF80; MyStuff sums up the first message it is given
			string armedElsewhere = "[0100000100000000----],008,[f70000001008001c08020000000000],\"****ARMED*****  Away           \"";
			// The out-of-mask ARMED message is fed before Disarmed, so only the second one may
			// reach the module's first summary.
			using (var run = new ProgramRun("socket", null, armedElsewhere, LinkTests.Disarmed).Start())
			{
				run.AssertOutput("mystuff initialized: DISARMED READY");
				Assert.DoesNotContain("initialized: ARMED", run.Output);
			}
		}

		[Fact]
		public void ExpanderAndRelayRowsAreAddedThenUpdated()
		{
			// Each expander and each relay line is sent twice. The second line of each updates the
			// row the first one added, and must not be rejected as a bad packet.
			using (var run = new ProgramRun("socket", null, "!EXP:12,03,01", "!REL:13,01,01", "!EXP:12,04,01", "!REL:13,02,00").Start())
			{
				run.AssertOutput("Item List changed name: 412 id: 412");
				run.AssertOutput("Item List changed name: 413 id: 413");
				Assert.DoesNotContain("Bad Packet", run.Output);
			}
		}

		[Fact]
		public void IgnoreUnknownRFDropsUnknownSerialsOnly()
		{
			var settings = new Dictionary<string, string> { { "IgnoreUnknownRF", "true" } };
			// Serial 0999999 is sent twice and must never appear, while the known serial 0123456
			// still makes its row.
			using (var run = new ProgramRun("socket", settings, "!RFX:0999999,80", "!RFX:0999999,00", "!RFX:0123456,80").Start())
			{
				run.AssertOutput("Item List changed name: Front Door id: 123456");
				Assert.DoesNotContain("id: 999999", run.Output);
			}
		}

		[Fact]
		public void LayoutDrawsASensorWhileItsAlertLasts()
		{
			using (var run = new ProgramRun("socket").Start())
			{
				run.AssertOutput("Found and saving Config String");
				string window = run.Window("AD2USB Virtual Keypad");
				run.Send(window, "key Right");
				// The red-pixel share is taken before any alert and again after half a second, so
				// an unchanged value shows nothing is animating.
				double before = run.ColorShare(window, "#FF0000");
				// no alert yet: no ring grows and no outline blinks
				Thread.Sleep(500);
				Assert.Equal(before, run.ColorShare(window, "#FF0000"));
				run.Feed("!RFX:0123456,80", "!RFX:0234567,80");
				// Waiting for the second line in the output makes sure both alerts were processed
				// before the share is polled for up to 5 seconds.
				run.AssertOutput("!RFX:0234567,80");
				Assert.True(ProgramRun.WaitUntil(() => run.ColorShare(window, "#FF0000") > before, 5));
			}
		}

		[Fact]
		public void NoFloorplanImageLeavesTheProgramRunning()
		{
			// An empty floorplan path must still let start-up reach the wait-for-link stage.
			var settings = new Dictionary<string, string> { { "floorplan_image", "" } };
			using (var run = new ProgramRun(null, settings).Start())
			{
				run.AssertOutput("Waiting for communication to AD2USB to open");
			}
		}

		[Fact]
		public void LogShowsDeviceTextWithBraces()
		{
			using (var run = new ProgramRun("socket", null, "Zone {5} open", LinkTests.Disarmed).Start())
			{
				run.AssertOutput("Zone {5} open");
				run.AssertOutput(LinkTests.Disarmed);
			}
		}

		[Fact]
		public void LogFileGetsEachLineWithItsTime()
		{
			var settings = new Dictionary<string, string> { { "log_file_name", "ad2usb.log" } };
			using (var run = new ProgramRun(null, settings).Start())
			{
				string log = Path.Combine(run.Dir, "ad2usb.log");
				run.AssertOutput("Waiting for communication to AD2USB to open");
				// The log file is checked for an hh:mm:ss time ahead of the same line the output
				// showed.
				Assert.Matches(@"\d\d:\d\d:\d\d.* Waiting for communication to AD2USB to open", File.ReadAllText(log));
			}
		}
	}
}
