using System.Linq;
using AppServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Profile, settings, teacher links and the product-creator worker.</summary>
	public class ProfileTests
	{
		static UserSettings Settings => UserSettings.Instance;

		static Game LoggedIn(string user = "demo", string password = "demo123")
		{
			Game game = new Game();
			game.Launch();
			Assert.True(game.LogIn(user, password));
			return game;
		}

		[Fact]
		public void TheProfileShowsTheServersStatsAndSavesNameAndDescription()
		{
			using Game game = LoggedIn();
			User demo = game.Store.FindUser("demo");
			game.Store.FindUser("teacher").Following.Add(demo.Id);
			game.Click("UserSettings/buttonProfile");
			game.Click("ShowUserSettings");
			Assert.True(game.RunUntil(() => Settings.followsLabel.text == "1"));
			game.Type("UserSettings/nameInput", "Dee");
			game.Type("UserSettings/descriptionInput", "I make boats");
			game.Click("SetUserInfo");
			Assert.True(game.RunUntil(() => demo.Description == "I make boats"));
			Assert.Equal("Dee", demo.DisplayName);
		}

		[Theory]
		[InlineData("", "I make boats", "demo", "I make boats")] // an emptied name is sent as the previous one
		[InlineData("", "", "", "")] // nothing changed: nothing is sent
		public void SavingTheProfileSendsOnlyAChange(string name, string description, string sentName, string sentDescription)
		{
			using Game game = LoggedIn();
			User demo = game.Store.FindUser("demo");
			game.Click("UserSettings/buttonProfile");
			game.Click("ShowUserSettings");
			game.Type("UserSettings/nameInput", name);
			game.Type("UserSettings/descriptionInput", description);
			game.Click("SetUserInfo");
			game.RunUntil(() => false, 1.5f);
			Assert.Equal(sentName, demo.DisplayName);
			Assert.Equal(sentDescription, demo.Description);
		}
	}
}
