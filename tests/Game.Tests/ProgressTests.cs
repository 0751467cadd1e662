/*
 * Drives the logged-in player through command lines and checks both the screen dump from
 * game.Show() and the in-process server's Store. LoggedIn lets a test seed the store before launch
 * and waits until owned designs and challenges have loaded. Do runs command lines in order and
 * fails on any error output. House builds shared Shaper designs for the competition tests, which
 * use FillEntry to reach and submit the entry page. The tests cover challenges and rewards,
 * level-ups, competition entries, in-app notifications, tutorials, help videos, questions and
 * crash reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Challenges, points, competitions, notifications, tutorials, help videos, questions and crash reports.</summary>
	public class ProgressTests
	{
		/// <summary>Runs player command lines; none may fail.</summary>
		static void Do(params string[] lines)
		{
			// Each line gets its own writer, so only that line's output is checked; the first line
			// that prints error: fails the test and the later lines never run.
			foreach (string line in lines)
			{
				StringWriter output = new StringWriter();
				Commands.Run(line, output);
				Assert.DoesNotContain("error:", output.ToString());
			}
		}

		static Game LoggedIn(Action<AppServer.Store> seed = null)
		{
			Game game = new Game();
			// The seed runs before Launch, so the store already holds its data when the player
			// first talks to the server.
			seed?.Invoke(game.Store);
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			// Tests start only once both loads begun by the login have finished.
			Assert.True(game.RunUntil(() => !HandleSocialEvents.Instance.isWaitingForOwnedDesigns && !HandleSocialEvents.Instance.isWaitingForChallenges));
			return game;
		}

		static void BannerShown(Game game) => Assert.True(game.RunUntil(() => NotificationsManager.Instance.inAppNotificationObject.activeSelf));

		/// <summary>
		/// The id is the lower-case title, a dash and the owner id: House(3, "Dome") gives dome-3,
		/// the id the seeded submissions refer to.
		/// </summary>
		static AppServer.Design House(int owner = 1, string title = "House") =>
			new AppServer.Design { Id = title.ToLowerInvariant() + "-" + owner, OwnerId = owner, Title = title, IsShared = true, Type = (int)EnuDesignType.Shaper };

		[Fact]
		public void ChallengeIsCompletedItsRewardCollectedAndItsEntriesShown()
		{
			using Game game = LoggedIn();
			AppServer.User demo = game.Store.FindUser("demo");
			Do("click challengesThumbnail", "wait 1");
			Assert.Contains("\"Take the Shaper tutorial\"", game.Show());

			Do("click challengeGrid#1/startButton");
			Assert.True(game.RunUntil(() => TutorialManager.Instance.IsATutorialRunning() && ShapeManager.Instance.isEditorEnabled));
			// Two CancelLeft clicks move past the tutorial's first prompts; then category 3 and
			// its first shape are chosen, which adds one shape.
			Do("click CancelLeft", "click CancelLeft", "click categoryButton", "click ShapePanelManager/categoryButtonGrid#3", "wait 1", "click shape3DInShapePanelGrid#1");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.dataShapes.Count == 1));
			Do("click ShapePanelManager/finishButton");
			// Finishing opens the reward panel; touching its card through the popups camera
			// completes the challenge on the server, which gives 100 points here.
			Assert.True(game.RunUntil(() => CompleteStepsHandler.Instance.standardRewardPanel.activeInHierarchy));
			Do("touch rewardCard popupsCamera");
			Assert.True(game.RunUntil(() => demo.Challenges.TryGetValue(1, out AppServer.UserChallenge c) && c.Status == "complete"));
			Assert.Equal(100, demo.Points);
			Assert.False(LevelUpStinger.Instance.IsVisible); // a level-up waits while the editor is open
			Assert.True(CompleteStepsHandler.Instance.skipButton.activeInHierarchy); // the first finish runs the mini tutorial

			// Skipping the mini tutorial leads to the challenge gallery listing demo's entry;
			// continuing releases the waiting level-up, and the next challenge becomes the Blocker
			// tutorial.
			Do("click skipButton");
			Assert.True(game.RunUntil(() => game.Show().Contains("list challenge_manager/galleryRootObject/polaroids: #1 \"by demo\"")));
			Do("click continueButton");
			Assert.True(game.RunUntil(() => LevelUpStinger.Instance.IsVisible));
			Assert.Equal("2", UserSettings.Instance.buttonProfileLevelNumLabel.text);
			Assert.Contains("list challenge_manager/rootObject/challengeGrid: #1 \"Take the Blocker tutorial\"", game.Show());
		}

		[Fact]
		public void AContinuedChallengeOpensItsDesignEvenWhenItsLinkArrivedBeforeTheDesign()
		{
			using Game game = LoggedIn();
			Do("click SwitchToEditor name=\"Button (Create)\"", "wait 2");
			game.AddCube();
			// The editor's save sends UpdateUserChallenge together with SaveDesign: here the challenge's call is answered first.
			SocialManager.Instance.UpdateUserChallenge(ShapeManager.Instance.GetDesign().globalUID, "started", 1);
			// The server records the challenge before the design exists; the design only arrives
			// with the save that leaving the editor makes.
			Assert.True(game.RunUntil(() => game.Store.FindUser("demo").Challenges.ContainsKey(1)));
			Do("key Escape", "key Escape");
			Assert.True(game.RunUntil(() => game.Store.Designs.Any(d => d.OwnerId == 1 && d.Type == (int)EnuDesignType.Shaper)));
			// Logging out and in again means the continue button is tried in a new session and
			// must find the design through the challenge's link.
			Do("click LogOut");
			Assert.True(game.RunUntil(() => LoginRegistationManagerNew.Instance.loginStep1.activeInHierarchy));
			Assert.True(game.LogIn("demo", "demo123"));
			Do("click challengesThumbnail", "wait 1", "click challengeGrid#1/continueButton");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.dataShapes.Count == 1), game.Show());
		}

		[Theory]
		[InlineData(3, true)]
		[InlineData(24 * 3600, false)]
		public void ANewChallengeUnlocksWhenTheCountdownEnds(int secondsToUnlock, bool unlocked)
		{
			using Game game = LoggedIn(store =>
			{
				AppServer.User demo = store.FindUser("demo");
				// With challenge 1 complete, the next challenge is held back until
				// NextChallengeUnlock.
				demo.Challenges[1] = new AppServer.UserChallenge { Status = "complete" };
				demo.NextChallengeUnlock = DateTime.UtcNow.AddSeconds(secondsToUnlock);
			});
			Do("click challengesThumbnail", "wait 1");
			Assert.DoesNotContain("Design your hero", game.Show());
			// The label counts down: 3 seconds reads 00:00:0x and 24 hours reads 23:59:xx by the
			// time it is checked; after the 4-second wait only the 3-second row has unlocked.
			Assert.StartsWith(secondsToUnlock < 60 ? "00:00:0" : "23:59:", ChallengeManager.Instance.countdownTimeLabel.text);
			Do("wait 4");
			Assert.Equal(unlocked, game.Show().Contains("\"Design your hero\""));
		}

		[Fact]
		public void PointsForVisitingTheZoneLevelUpWithTokens()
		{
			using Game game = LoggedIn(store => store.FindUser("demo").Points = 95);
			Do("click competitionThumbnail");
			Assert.True(game.RunUntil(() => LevelUpStinger.Instance.IsVisible));
			Assert.Contains("text LevelUpStinger/rootObject/levelNumberTextMesh: \"2\"", game.Show());
			Assert.Equal("25", UserSettings.Instance.buttonProfileTokensLabel.text);
			// Closing the stinger through exit_button hides it and marks the level-up as seen on
			// the server.
			Do("touch exit_button popupsCamera");
			Assert.False(LevelUpStinger.Instance.IsVisible);
			AppServer.User demo = game.Store.FindUser("demo");
			Assert.Equal((105, 25, true), (demo.Points, demo.Tokens, demo.SeenLevelUp));
		}

		/// <summary>Opens the demo's design card, presses "win" and fills the entry page.</summary>
		static void FillEntry(Game game, string description = "It has a slide", bool agree = true, string age = "11-14", string email = null, bool replace = false)
		{
			// Each null or false argument skips its field, so a caller leaves out exactly the part
			// it wants refused.
			Do("click \"User Settings/buttonMyDesigns\"", "frames 5", "click wrapContent#1", "frames 5", "click winButton");
			if (replace) Do("click ReplaceSubmissionPopup/buttonLeft"); // the entry it replaces is known: asked before the entry page
			Assert.True(game.RunUntil(() => Competition.Instance.entryPanel.activeInHierarchy));
			// An empty description is written straight into the input rather than typed.
			if (description == "") Competition.Instance.entry_designDescriptionInput.value = "";
			else if (description != null) Do("type entry_designDescriptionInput " + description); // none typed leaves the page's prompt
			if (agree) Do("click entry_agreedToggle");
			if (age != null) Do("select entry_ageRangePopup " + age);
			if (email != null) Do("type entry_emailInput " + email);
			Do("click entry_submitButton");
			// Returns once any popup is up: the success popup or the refusal naming the missing
			// part.
			Assert.True(game.RunUntil(() => PopupManager.Instance.CurrentPopup != null));
		}

		[Fact]
		public void ADesignIsEnteredInTheCompetition()
		{
			using Game game = LoggedIn(store => store.Designs.Add(House()));
			FillEntry(game);
			Assert.Contains("popup Popups/PopupInfo: \"" + Text("PopupTitleDesignSubmit") + "\"", game.Show());
			// Single also proves the submit made exactly one entry for competition 1.
			AppServer.Submission entry = Assert.Single(game.Store.Submissions, s => s.CompetitionId == 1);
			Assert.Equal(("house-1", "It has a slide", "11-14"), (entry.DesignId, entry.Description, entry.AgeGroup));
			// After the popup is closed and two Escapes leave the screens, reopening the zone
			// shows the user's own entry.
			Do("click PopupInfo/buttonCenter", "key Escape", "key Escape", "click competitionThumbnail", "wait 1");
			Assert.Contains("currentUserSubmission/labelDescription: \"It has a slide\"", game.Show());
		}

		[Theory]
		[InlineData(false, "It has a slide", "House", "11-14", null, "PopupContentMustAgreeToTerms")]
		[InlineData(true, null, "House", "11-14", null, "PopupContentMustEnterDescription")]
		[InlineData(true, "", "House", "11-14", null, "PopupContentMustEnterDescription")]
		[InlineData(true, "It has a slide", "", "11-14", null, "PopupContentMustEnterTitle")]
		[InlineData(true, "It has a slide", "House", null, null, "PopupContentMustChooseAge")]
		[InlineData(true, "It has a slide", "House", "11-14", "not-an-email", "PopupContentEmailRequired")]
		public void AnIncompleteEntryIsRefused(bool agree, string description, string title, string age, string email, string message)
		{
			using Game game = LoggedIn(store => { AppServer.Design d = House(); d.Title = title; store.Designs.Add(d); });
			FillEntry(game, description, agree, age, email);
			Assert.Contains("\"" + Text(message) + "\"", game.Show());
			// A refused entry never reaches the server.
			Assert.DoesNotContain(game.Store.Submissions, s => s.CompetitionId == 1);
		}

		[Fact]
		public void AnEntryMadeElsewhereIsReplacedOnceConfirmed()
		{
			using Game game = LoggedIn(store => { store.Designs.Add(House()); store.Designs.Add(House(1, "Castle")); });
			// Added after login, this older entry is unknown to the client, so the replace
			// question comes only after submitting, not before the entry page.
			game.Store.Submissions.Add(new AppServer.Submission { Id = 7, CompetitionId = 1, UserId = 1, DesignId = "castle-1", Description = "A castle" });
			FillEntry(game);
			Assert.Contains("popup Popups/PopupYesNo: \"Previous Submission\"", game.Show());
			// Confirming moves the competition's single entry to the new design.
			Do("click PopupYesNo/buttonLeft");
			Assert.True(game.RunUntil(() => game.Store.Submissions.Single(s => s.CompetitionId == 1).DesignId == "house-1"));
		}

		[Fact]
		public void TheEntryIsReplacedByAnotherDesignOnceConfirmed()
		{
			using Game game = LoggedIn(store =>
			{
				store.Designs.Add(House());
				store.Designs.Add(House(1, "Castle"));
				// Seeded before login, the earlier entry is known, so FillEntry answers the
				// replace question before the entry page opens.
				store.Submissions.Add(new AppServer.Submission { Id = 7, CompetitionId = 1, UserId = 1, DesignId = "castle-1", Description = "A castle" });
			});
			FillEntry(game, replace: true);
			Assert.Contains("popup Popups/PopupInfo: \"" + Text("PopupTitleDesignSubmit") + "\"", game.Show());
			AppServer.Submission entry = Assert.Single(game.Store.Submissions, s => s.CompetitionId == 1);
			Assert.Equal(("house-1", "It has a slide"), (entry.DesignId, entry.Description));
		}

		[Theory]
		[InlineData("zone_currentEntriesButton", "\"Dome\" \"0\" \"0\" \"0\"", "descriptionPanel_descriptionLabel: \"A round house\"")]
		[InlineData("zone_hallOfFameButton", "\"Rocket\" \"1\" \"12\" \"1\"", "hallOfFameResultLabel: \"Awarded [fada9e]Winner[-] in the 'Space race' competition\"")] // the seed's ended competition
		public void TheZoneListsCurrentEntriesAndTheHallOfFame(string button, string shown, string entry)
		{
			using Game game = LoggedIn(store =>
			{
				store.Designs.Add(House(3, "Dome"));
				// User 3's Dome is the current entry, and the hall of fame lists the Rocket from
				// the seed's ended competition.
				store.Submissions.Add(new AppServer.Submission { Id = 7, CompetitionId = 1, UserId = 3, DesignId = "dome-3", Description = "A round house" });
			});
			Do("click competitionThumbnail", "wait 1", "click " + button, "wait 2");
			// Only the gallery list line of the dump is compared, in full, after trimming its end.
			string list = game.Show().Split('\n').Single(l => l.StartsWith("list ReferenceManagerStart/homePageCamera"));
			Assert.Equal("list ReferenceManagerStart/homePageCamera/galleryRoot/gridPanel/wrapContent: #1 \"by maker\" " + shown, list.TrimEnd());
			// Opening the zone also caches its banner image under the UI textures path.
			Assert.True(File.Exists(MakerAssets.PATH_UI_TEXTURES + "competitions\\competition_1.jpg")); // the zone's banner, cached
			Do("click wrapContent#1");
			Assert.True(game.RunUntil(() => game.Show().Contains(entry)), game.Show());
		}

		[Fact]
		public void ATokenNotificationIsShownAndItsTokensGiven()
		{
			using Game game = new Game();
			// Added as the server's back office adds it, with the tokens it gives.
			using (HttpClient http = new HttpClient())
				Assert.True(http.PostAsync(game.Server.BaseUrl + "gateway.php", new FormUrlEncodedContent(new Dictionary<string, string>
				{
					["method"] = "AddNotificationForUser", ["user_id"] = "1", ["type_of"] = "tokens", ["text"] = "Tokens for you", ["message"] = "A gift", ["tokens"] = "5"
				})).Result.IsSuccessStatusCode);
			// The notification was posted before launch, so it is waiting when demo logs in.
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			BannerShown(game);
			Assert.Contains("inAppNotificationLabel: \"Tokens for you\"", game.Show());
			Do("click inAppNotificationObject", "wait 1");
			Assert.Contains("tokenPanelHeaderLabel: \"A gift\"", game.Show());
			// Opening it grants the 5 tokens, and the client's label and the store agree at 25.
			Assert.Equal("25", UserSettings.Instance.buttonProfileTokensLabel.text);
			Assert.Equal(25, game.Store.FindUser("demo").Tokens);
			Do("wait 5"); // the tokens fly into the piggy bank, one by one
			Assert.Equal("25", ReferenceManagerStart.Instance.pigObjectText.text);
			AppServer.Notification n = game.Store.Notifications.Single(x => x.UserId == 1);
			// Opening and finishing the notification marks it both shown and closed on the server.
			Assert.True(n.Shown && n.Closed);
		}

		[Theory]
		[InlineData("message", "inAppNotificationObject", "popup Popups/PopupInfo: \"PopupTitleMessage\" | \"See [c][0066ff]http://example.org/news[-][/c] today\"")]
		[InlineData("liked", "inAppNotificationObject", "label SelectedGalleryItem/titleLabel: \"House\"")]
		[InlineData("teacher_challenge", "inAppNotificationObject", "list challenge_manager/rootObject/challengeGrid: #1 \"Take the Shaper tutorial\"")]
		[InlineData("competition", "inAppNotificationObject", "label ReferenceManagerStart/zonePanel/zone_titleLabel: \"Dream house\"")]
		[InlineData("tokens", "closeButton", "label User Settings/buttonProfileTokensLabel: \"25\"")]
		public void EachNotificationTypeOpensItsScreen(string type, string click, string shown)
		{
			using Game game = LoggedIn(store =>
			{
				store.Designs.Add(House());
				// One notification with every field set, so each type can use the part it needs,
				// such as the design for liked and the tokens for tokens.
				store.Notifications.Add(new AppServer.Notification { Id = 50, UserId = 1, Type = type, Text = "Hello", Message = "See http://example.org/news today", DesignId = "house-1", Tokens = 5 });
			});
			BannerShown(game);
			Do("click " + click, "wait 2");
			// The message popup carries the localized title and the URL wrapped in clickable
			// colour markup; the other rows check the screen each type opens.
			Assert.Contains(shown.Replace("PopupTitleMessage", Text("PopupTitleMessage")), game.Show());
			// Whatever the type, following it closes the notification on the server.
			Assert.True(game.Store.Notifications.Single(n => n.Id == 50).Closed);
		}

		[Fact]
		public void FeedbackIsAskedForWhenTheAppIsNotLoved()
		{
			using Game game = LoggedIn(store => store.Notifications.Add(new AppServer.Notification { Id = 50, UserId = 1, Type = "prompt_to_review", Text = "Hello", TextArgument = "3", Message = "Do you love making things?" }));
			BannerShown(game);
			// The review prompt's right-hand button opens the feedback popup, and its left button
			// sends the typed text.
			Do("click inAppNotificationObject", "wait 1", "click PopupYesNo/buttonRight", "wait 1", "type FeedbackPopup/textInput More colours please", "click FeedbackPopup/buttonLeft", "wait 1");
			// The feedback is the only outgoing message, and it goes to the user's stored address.
			AppServer.Message sent = Assert.Single(game.Store.Outbox);
			Assert.Equal(("feedback", "demo@example.org", "More colours please"), (sent.Kind, sent.To, sent.Text));
		}

		[Fact]
		public void TheShaperTutorialGoesStepByStepAndIsCancelled()
		{
			using Game game = LoggedIn();
			Do("click challengesThumbnail", "wait 1", "click challengeGrid#1/startButton", "wait 2");
			Assert.Contains("bottomSpeechBubbleText: \"" + Text("ShaperPrompts1") + "\"", game.Show());
			Do("click bottomSpeechBubbleObj", "click bottomSpeechBubbleObj");
			Assert.Contains("bottomSpeechBubbleText: \"" + Text("ShaperPrompts2") + "\"", game.Show()); // this step waits for the camera to move
			Do("click CancelLeft");
			Assert.Contains("bottomSpeechBubbleText: \"" + Text("ShaperPrompts5") + "\"", game.Show()); // the camera steps are skipped
			game.AddCube();
			// Adding a cube satisfies the step, and the bubble moves on to prompt 6.
			Assert.True(game.RunUntil(() => game.Show().Contains("bottomSpeechBubbleText: \"" + Text("ShaperPrompts6") + "\"")), game.Show());
			Do("click bottomSpeechBubbleObj");
			Assert.Contains("bottomSpeechBubbleText: \"" + Text("ShaperPrompts8") + "\"", game.Show()); // stage 7 is skipped
			// ProgressTutorial jumps straight to step 25 instead of clicking through.
			TutorialManager.Instance.ProgressTutorial(25); // on to the draw button's step
			// The mouse path draws a closed four-sided outline ending near its start, then the
			// mesh is finished and captured.
			Do("click ShapePanelManager/drawButton", "click bottomSpeechBubbleObj", "click bottomSpeechBubbleObj", "click bottomSpeechBubbleObj",
				"mouse 600 300", "press", "mouse 700 300", "mouse 700 400", "mouse 600 400", "mouse 600 305", "release", "click FinishMeshCreation", "wait 1", "click captureButton", "wait 1");
			Assert.Contains("bottomSpeechBubbleText: \"" + Text("ShaperPrompts31") + "\"", game.Show()); // the drawn shape ends the drawing step
			// Cancelling at this point ends the tutorial and removes its bubble.
			Do("click CancelLeft");
			Assert.False(TutorialManager.Instance.IsATutorialRunning());
			Assert.DoesNotContain("bottomSpeechBubbleText", game.Show());
		}

		// A tutorial's step that waits for its editor's own input goes on once it comes (the view spun, a figure chosen, a doodle
		// drawn), and the design holds only what that input makes (the Blocker's starts in camera mode: its swipe builds nothing).
		[Theory]
		[InlineData(2, new[] { "click bottomSpeechBubbleObj", "drag 640 560 200 0", "wait 2" }, "BlockerPrompts3", " 0 blocks")]
		[InlineData(3, new[] { "click ButtonMale" }, "CharacterPrompts2", ", male figure")]
		[InlineData(4, new[] { "click bottomSpeechBubbleObj", "click CancelLeft", "click bottomSpeechBubbleObj", "click plaque_icon", "drag 610 340 60 40", "wait 3" }, "DoodlerPrompts9", " 1 curves")]
		public void ATutorialStepGoesOnWithItsEditorsInput(int challenge, string[] steps, string prompt, string design)
		{
			using Game game = LoggedIn();
			// The grid position is the challenge number; the rows' prompts show 2 is the Blocker,
			// 3 the Character and 4 the Doodler.
			Do("click challengesThumbnail", "wait 1", "click challengeGrid#" + challenge + "/startButton", "wait 2");
			Do(steps);
			string shown = game.Show();
			Assert.Contains("bottomSpeechBubbleText: \"" + Text(prompt) + "\"", shown);
			// The design part of the dump shows the block count, figure or curve count that the
			// input made.
			Assert.Contains(design, shown);
		}

		// The Doodler tutorial run to its end; its challenge is then completed from the doodler's own finish button.
		[Fact]
		public void TheDoodlerTutorialsChallengeIsCompletedFromTheDoodlersFinishButton()
		{
			using Game game = LoggedIn();
			Do("click challengesThumbnail", "wait 1", "click challengeGrid#4/startButton", "wait 2", "click bottomSpeechBubbleObj", "click CancelLeft", "click bottomSpeechBubbleObj",
				"click plaque_icon", "drag 610 340 60 40", "wait 3", "click bottomSpeechBubbleObj", "click bottomSpeechBubbleObj", "click bottomSpeechBubbleObj");
			Assert.False(TutorialManager.Instance.IsATutorialRunning());
			// The tutorial has ended, yet its challenge is only completed by the doodler's finish
			// button and the same reward card as challenge 1.
			Do("click doodlerFinishButton");
			Assert.True(game.RunUntil(() => CompleteStepsHandler.Instance.standardRewardPanel.activeInHierarchy), game.Show());
			Do("touch rewardCard popupsCamera");
			Assert.True(game.RunUntil(() => game.Store.FindUser("demo").Challenges.TryGetValue(4, out AppServer.UserChallenge c) && c.Status == "complete"));
		}

		// The Character tutorial (challenge 3), each step done as its bubble asks, to its end.
		[Fact]
		public void TheCharacterTutorialRunsThroughEveryStepToItsEnd()
		{
			using Game game = LoggedIn();
			Do("click challengesThumbnail", "wait 1", "click challengeGrid#3/startButton", "wait 2", "click ButtonFemale", "click CancelRight", "click bottomSpeechBubbleObj",
				"slide overviewSliders/lengthSlider 0.6", "wait 3", "click bottomSpeechBubbleObj", "click head", "click torso", "click arms", "click legs", "wait 3",
				"click bottomSpeechBubbleObj", "click ButtonPose", "click bottomSpeechBubbleObj", "click ButtonAnimation", "select avatarPopup Walk");
			// Each step is done as its bubble asks: figure, length slider, body parts, pose, then
			// the Walk animation.
			Assert.Contains("clip \"Walk\" playing", game.Show());
			Do("click bottomSpeechBubbleObj");
			Assert.Contains(EngineHost.AllObjects, g => g.name == "PointingHandSprite" && g.layer == LayerMask.NameToLayer("Popups")); // the hand at the attributes tab
			Do("click bottomSpeechBubbleObj");
			Assert.False(TutorialManager.Instance.IsATutorialRunning());
			// The server records the finished tutorial by name.
			Assert.True(game.RunUntil(() => game.Store.FindUser("demo").Tutorials.Contains("character")));
		}

		[Fact]
		public void AHelpVideoIsDownloadedAndPlayedInHelpMode()
		{
			using Game game = LoggedIn();
			// In help mode, clicking the dimensions toggle fetches and plays its help video.
			Do("click SwitchToEditor name=\"Button (Create)\"", "wait 2", "click ShapePanelManager/helpButton", "click ToggleDimensions", "wait 2");
			string file = MakerAssets.PATH_VIDEOS + "Measurements.mp4";
			Assert.Equal("placeholder video Measurements.mp4", File.ReadAllText(file));
			// The downloaded file is written to the videos folder and handed to the player as a
			// file URL.
			Assert.Equal("file://" + file, HelpManager.Instance.easyVideoPlayer.m_strFileName);
			Assert.Contains("movieTexturePanel/movieTitle: \"" + Text("TitleMeasurements") + "\"", game.Show());
			Assert.False(HelpManager.Instance.helping); // playing a video ends help mode
			Do("click movieTexturePanel/closeButton");
			Assert.False(File.Exists(file)); // closing the panel frees the videos' space
		}

		[Fact]
		public void AHelpVideoThatFailsToDownloadIsNeitherKeptNorPlayed()
		{
			using Game game = LoggedIn();
			Do("click SwitchToEditor name=\"Button (Create)\"", "wait 2");
			SocialManager.Instance.activeWebServerAddress += "/missing"; // the server answers 404
			Do("click ShapePanelManager/helpButton", "click ToggleDimensions", "wait 2");
			string file = MakerAssets.PATH_VIDEOS + "Measurements.mp4";
			// A failed download leaves no file behind, and the player never gets its path.
			Assert.False(File.Exists(file));
			Assert.NotEqual("file://" + file, HelpManager.Instance.easyVideoPlayer.m_strFileName);
		}

		[Fact]
		public void AQuestionIsSentOnlyWhenLongEnough()
		{
			using Game game = LoggedIn();
			Do("click \"User Settings/buttonQuestion\"", "type questionInput Too short", "click askButton");
			// A question that is too short shows the error and sends nothing; only the longer one
			// reaches the outbox.
			Assert.True(UserSettings.Instance.questionErrorObject.activeSelf);
			Do("type questionInput How do I make a round shape?", "click askButton", "wait 1");
			AppServer.Message sent = Assert.Single(game.Store.Outbox);
			Assert.Equal(("question", "How do I make a round shape?"), (sent.Kind, sent.Text));
			Assert.False(UserSettings.Instance.questionPanelPopup.activeSelf);
		}

		[Fact]
		public void ASecondQuestionIsAskedOnceThePageIsClosed()
		{
			using Game game = LoggedIn();
			// Closing the page between questions lets the second be asked, and both reach the
			// outbox in order.
			Do("click \"User Settings/buttonQuestion\"", "type questionInput How do I make a round shape?", "click askButton", "click questionSettings/closeButton",
				"click \"User Settings/buttonQuestion\"", "type questionInput How do I make a square one?", "click askButton", "wait 1");
			Assert.Equal(new[] { "How do I make a round shape?", "How do I make a square one?" }, game.Store.Outbox.Where(m => m.Kind == "question").Select(m => m.Text));
		}

		[Theory]
		[InlineData(0, 5, 6, true)]
		[InlineData(0, 6, 6, false)]
		[InlineData(2, 6, 1, true)]
		public void AtMostSixCrashReportsADay(int daysSinceFirst, int countThatDay, int countAfter, bool reported)
		{
			using Game game = LoggedIn();
			// The rows trace the daily limit: same day at 5 counts to 6 and reports; same day at 6
			// stays 6 and does not; two days later the count restarts at 1 and reports.
			PlayerPrefs.SetString("LastExceptionDate", DateTime.Now.AddDays(-daysSinceFirst).ToString());
			PlayerPrefs.SetInt("NumExceptionsOnDay", countThatDay);
			// Logging the exception is what counts it, before any report is sent.
			Debug.LogException(new InvalidOperationException("boom"));
			Assert.Equal(countAfter, PlayerPrefs.GetInt("NumExceptionsOnDay"));
			// The device's log comes back from the platform as a message; then the report goes out.
			SocialManager.Instance.SendMessage("ReceiveLogcat", "device log");
			// A short wait lets the report reach the store.
			Do("wait 1");
			Assert.Equal(reported, game.Store.Outbox.Any(m => m.Kind == "exception" && m.Text.Contains("boom")));
		}
	}
}
