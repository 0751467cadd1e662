using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class LoginTests
	{
		[Fact]
		public void LoggingInShowsTheUsersDesignsInTheGallery()
		{
			using var game = new Game();
			AppServer.User demo = game.Store.FindUser("demo");
			game.Store.Designs.Add(new AppServer.Design { Id = "robot-1", OwnerId = demo.Id, Title = "Robot", Type = (int)EnuDesignType.Shaper });
			game.Launch();
			Assert.Contains("existingUsernameInputStep1", game.Show());

			Assert.True(game.LogIn("demo", "demo123"));
			Assert.Equal("demo", SocialManager.Instance.m_sUsername);
			Assert.True(game.RunUntil(() => DesignManager.Instance.ownedDesigns.Any(d => d.globalUID == "robot-1")));

			game.Click("User Settings/buttonMyDesigns");
			Assert.True(game.RunUntil(() => game.Show().Contains("\"Robot\"")), game.Show());
			Assert.DoesNotContain("existingUsernameInputStep1", game.Show());
		}
	}
}
