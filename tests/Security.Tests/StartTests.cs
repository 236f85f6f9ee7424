using System.Linq;
using com.absolute;
using com.absolute.data;
using com.absolute.system;
using Xunit;

public class StartTests
{
	[Fact]
	public void aFirstRunCreatesAProfile()
	{
		using (Game game = new Game())
		{
			game.wait(1f);
			Assert.NotNull(UserInfo.instance);
		}
	}

	// The post-login steps wait for a broadcast the server may have for a new player; it is closed as a tap would.
	private static void assertLobbyOpen(Game game)
	{
		BroadcastPopup broadcast = UnityEngine.Object.FindObjectOfType<BroadcastPopup>();
		if (broadcast != null)
		{
			broadcast.close();
			game.wait(2f);
		}
		Assert.Equal(MainGame.GameState.MAIN_LOBBY, MainGame.instance.state);
		Assert.True(MainLobby.instance.showing);
		Assert.True(PostLoginManager.instance.Complete);
		Assert.True(DownloadManager.instance.locations.Count >= 2);
		Assert.Equal(DownloadManager.instance.locations.Select(l => l.name),
			MainLobby.instance.displayItems.Where(i => i.gameObject.activeSelf).Select(i => i.locationContext.name));
	}

	[Fact]
	public void theLobbyOpensAndTheProfileSurvivesARestart()
	{
		string data;
		int coins;
		using (Game game = new Game(null, true))
		{
			data = game.data;
			game.wait(10f);
			assertLobbyOpen(game);
			Assert.True(UserInfo.instance.firstSession);

			UserInfo.instance.Coins += 123;
			coins = UserInfo.instance.Coins;
		}
		using (Game game = new Game(data))
		{
			game.wait(10f);
			assertLobbyOpen(game);
			Assert.False(UserInfo.instance.firstSession);
			Assert.Equal(coins, UserInfo.instance.Coins);
		}
	}

	[Fact]
	public void withNoServerTheLobbyOpensOnLocalContent()
	{
		using (Game game = new Game())
		{
			game.stopServer();
			game.wait(10f);
			assertLobbyOpen(game);
		}
	}
}
