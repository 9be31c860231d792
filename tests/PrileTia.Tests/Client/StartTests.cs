/*
 * Boots a player process with no server, waits for event 42, then checks the version label, page
 * and popup commands; the popup's true answer is awaited only after the popup is closed.
 */
using Xunit;

namespace PrileTia.Tests.Client
{
	public class StartTests
	{
		[Fact]
		public void BootsToAppLoadedAndAnswersTypedEvents()
		{
			using (PlayerProcess player = new PlayerProcess())
			{
				player.WaitFor("^event 42$");
				player.Ask("UIActionManager.GetVersionLabel", "^UIActionManager.GetVersionLabel = {\"root\":\"1\\.0\\.0\\.0\"}$");
				player.Ask("UIActionManager.ShowPage 2", "^page 2 shown$");
				player.Ask("UIActionManager.ShowPopup 1", "^popup shown ");
				player.Ask("popup.Deactivate", "^popup closed ");
				player.WaitFor("^UIActionManager.ShowPopup -> {\"comparebool\":true");
			}
		}
	}
}
