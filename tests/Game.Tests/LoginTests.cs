/*
 * End-to-end login tests run a whole Game against its in-memory AppServer.Store. Each test seeds
 * or inspects the store, launches, logs in as demo, then clicks through the UI and polls with
 * RunUntil until the client's singletons or the Show text reach the expected state. The second
 * test runs two Game instances one after the other on one store. What the first session saved on
 * the server is what the second session loads, as a user on another device would see it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using UnityEngine;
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
			// Seeded before Launch, so the design is already on the server when the logged-in
			// client fetches its owned designs; Type is stored as the enum's int.
			game.Store.Designs.Add(new AppServer.Design { Id = "robot-1", OwnerId = demo.Id, Title = "Robot", Type = (int)EnuDesignType.Shaper });
			game.Launch();
			// The start screen shows the existing-username input before login; its absence at the
			// end shows the login screen was left.
			Assert.Contains("existingUsernameInputStep1", game.Show());

			Assert.True(game.LogIn("demo", "demo123"));
			Assert.Equal("demo", SocialManager.Instance.m_sUsername);
			// Designs arrive after login, so RunUntil polls until DesignManager holds the seeded
			// id.
			Assert.True(game.RunUntil(() => DesignManager.Instance.ownedDesigns.Any(d => d.globalUID == "robot-1")));

			game.Click("User Settings/buttonMyDesigns");
			// Passing Show() as the message puts the screen's text into the failure report.
			Assert.True(game.RunUntil(() => game.Show().Contains("\"Robot\"")), game.Show());
			Assert.DoesNotContain("existingUsernameInputStep1", game.Show());
		}

		/// <summary>
		/// Reads the hero the server stored; Single fails unless exactly one hero design exists.
		/// Null Data decodes as an empty array and null parts become an empty list, so a partless
		/// hero gives an empty result. Each mesh UID maps to its mesh name, or null if MeshManager
		/// doesn't know it.
		/// </summary>
		static string[] SavedHeroParts(AppServer.Store store)
		{
			AppServer.Design saved = store.Designs.Single(d => d.Type == (int)EnuDesignType.Hero);
			DesignInfo read = new DesignInfo();
			read.HeroDataFromByteArray(Convert.FromBase64String(saved.Data ?? ""));
			return (read.heroData.parts ?? new List<DataHeroPartSetup>()).Select(p => MeshManager.Instance.GetMeshData(p.meshUID)?.meshName).ToArray();
		}

		/// <summary>
		/// Clicks, then waits until the shape editor is open on a design of the given type, so the
		/// following clicks land in that editor.
		/// </summary>
		static void OpenEditor(Game game, string click, EnuDesignType type)
		{
			game.Click(click);
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign()?.designType == type), game.Show());
		}

		[Fact]
		public void OnAnotherDeviceTheReturningUserHasTheHeroTheDrawerAndTheStartedChallenge()
		{
			AppServer.Store store;
			using (Game first = new Game())
			{
				first.Launch();
				Assert.True(first.LogIn("demo", "demo123"));
				Assert.True(first.RunUntil(() => DesignManager.Instance.GetUserHero() != null));
				OpenEditor(first, "User Settings/buttonHero", EnuDesignType.Hero);
				first.Click("Hair");
				first.Click("partGrid#2");
				// A condition that never holds makes RunUntil simply advance the game by one
				// second before finishing.
				first.RunUntil(() => false, 1f);
				first.Click("finishButton");
				Assert.True(first.RunUntil(() => SavedHeroParts(first.Store).SequenceEqual(new[] { "spiky" })));
				first.Click("backButton");
				first.Click("challengesThumbnail");
				OpenEditor(first, "challengeGrid#1/startButton", EnuDesignType.Shaper);
				first.Click("CancelLeft");
				first.Click("CancelLeft");
				first.AddCube();
				Player.Commands.Run("key Escape", System.IO.TextWriter.Null);
				Player.Commands.Run("key Escape", System.IO.TextWriter.Null);   // leaving saves it
				// Waits until the server records challenge 1 for demo, with a design whose data
				// has been saved; the second session continues from this.
				Assert.True(first.RunUntil(() => first.Store.FindUser("demo").Challenges.TryGetValue(1, out AppServer.UserChallenge c) && c.DesignId != "" && first.Store.FindDesign(c.DesignId)?.Data != null), first.Show());
				store = first.Store;
			}

			using Game game = new Game(store);
			List<string> exceptions = new List<string>();
			// Collects exceptions the engine logs during the second session; finally removes the
			// handler so it can't outlive this test.
			Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception) exceptions.Add(text + trace); };
			Application.logMessageReceived += log;
			try
			{
				game.Launch();
				Assert.True(game.LogIn("demo", "demo123"));
				Assert.True(game.RunUntil(() => HeroEditor.Instance.displayedParts.Any(p => p != null && p.name == "spiky")), game.Show());
				OpenEditor(game, "User Settings/buttonHero", EnuDesignType.Hero);
				Assert.Contains("parts: spiky", game.Show());
				game.Click("Costume");
				game.Click("partGrid#2");
				game.RunUntil(() => false, 1f);
				game.Click("finishButton");
				// The cape joins the spiky hair restored from the first session, so the stored
				// hero now holds both parts, in that order.
				Assert.True(game.RunUntil(() => SavedHeroParts(store).SequenceEqual(new[] { "spiky", "cape" })));
				game.Click("backButton");
				game.Click("challengesThumbnail");
				// continueButton instead of startButton, because the first session already started
				// this challenge.
				OpenEditor(game, "challengeGrid#1/continueButton", EnuDesignType.Shaper);
				Assert.True(game.RunUntil(() => ShapeManager.Instance.shapes.Count == 1), game.Show());
				game.Click("categoryButton");
				game.Click("ShapePanelManager/categoryButtonGrid#3");
				Assert.True(game.RunUntil(() => game.Show().Contains("#1 shape \"Cube\" | #2 shape \"Pyramid\"")), game.Show()); // the drawer's order of the first login
				Assert.Empty(exceptions);
			}
			finally { Application.logMessageReceived -= log; }
		}
	}
}
