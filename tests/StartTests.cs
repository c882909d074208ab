/*
 * Starts the program with no device and checks it waits for the device.
 */
using Xunit;

namespace ad2usbgui.tests
{
	public class StartTests
	{
		[Fact]
		public void StartReachesWaitingForTheDevice()
		{
			using (var run = new ProgramRun().Start())
			{
				run.AssertOutput("Waiting for communication to AD2USB to open");
			}
		}
	}
}
