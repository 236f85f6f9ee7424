using com.absolute.data;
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
}
