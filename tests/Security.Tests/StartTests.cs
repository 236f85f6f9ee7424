using System.Linq;
using com.absolute;
using com.absolute.data;
using com.absolute.system;
using Xunit;

public class StartTests
{
	// The version step: a first launch is sent the server's content and keeps it for the next launch's check.
	[Fact]
	public void theVersionStepFetchesNewContentOnce()
	{
		string md5;
		using (System.Security.Cryptography.MD5 hash = System.Security.Cryptography.MD5.Create())
		{
			byte[] content = System.IO.File.ReadAllBytes(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Server", "Data", "content.json"));
			md5 = System.BitConverter.ToString(hash.ComputeHash(content)).Replace("-", "").ToLowerInvariant();
		}
		string data;
		int locations;
		using (Game game = new Game(null, true))
		{
			data = game.data;
			Assert.Equal("", DownloadManager.instance.downloadContext.contentMd5);
			game.wait(10f);
			Assert.Equal(md5, DownloadManager.instance.downloadContext.contentMd5);
			locations = DownloadManager.instance.locations.Count;
		}
		using (Game game = new Game(data))
		{
			// The kept md5 is what the next version check sends, so the server finds nothing new.
			Assert.Equal(md5, DownloadManager.instance.downloadContext.contentMd5);
			game.wait(10f);
			Assert.Equal(md5, DownloadManager.instance.downloadContext.contentMd5);
			Assert.Equal(locations, DownloadManager.instance.locations.Count);
		}
	}

	// The lobby scene starts only once the loading screen has fetched the broadcast and filled its bar.
	[Fact]
	public void theLobbyStartsOnceTheLoadingBarIsFull()
	{
		using (Game game = new Game())
		{
			for (int i = 0; i < 1000 && Game.find<MainLobby>() == null; i++)
			{
				game.wait(0.02f);
			}
			Assert.False(Login.instance.loading);
			Assert.True(Game.field<float>(Login.instance, "_currentLoadingPercentage") >= .99f);
		}
	}

	// The post-login steps end in the lobby, once Game.lobby has tapped away what they open.
	private static void assertLobbyOpen()
	{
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
		using (Game game = Game.lobby(null, true))
		{
			data = game.data;
			assertLobbyOpen();
			Assert.True(UserInfo.instance.firstSession);

			UserInfo.instance.Coins += 123;
			coins = UserInfo.instance.Coins;
		}
		using (Game game = Game.lobby(data))
		{
			assertLobbyOpen();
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
			game.toLobby();
			assertLobbyOpen();
		}
	}
}
