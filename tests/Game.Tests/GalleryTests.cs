/*
 * Drives the gallery through a Game: paging, sorting, module and scope filters, search, the design
 * card and its parent link, likes, favourites, comments and ratings, profiles and following,
 * publishing, reports, tags, editing, photos, buying and deleting. Gallery lets a test seed
 * game.Store before Launch, logs in with the user's name plus "123" as the password, and reaches
 * the gallery by way of the user's own designs. Titles reads the shown items ordered by
 * galleryIndex, and Shows polls for up to five seconds until they match. Each test checks both the
 * UI and the store, waiting with RunUntil because a change need not be finished when the click
 * returns.
 */
using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The gallery and social jobs, on the seeded shared designs of "maker": Rocket, Castle (5 tokens) and Dog (a remix of Rocket, not for sale).</summary>
	public class GalleryTests
	{
		/// <summary>
		/// The ids of the three seeded designs, used to find their store records, their local files
		/// and their gallery items.
		/// </summary>
		const string Rocket = "d0000000-0000-4000-8000-000000000001", Castle = "d0000000-0000-4000-8000-000000000002", Dog = "d0000000-0000-4000-8000-000000000003";

		/// <summary>Logs in and goes to the gallery of all shared designs (by way of the user's own designs).</summary>
		static Game Gallery(string user = "demo", Action<AppServer.Store> seed = null)
		{
			Game game = new Game();
			// The seed runs before Launch, so the app's first requests already see the seeded
			// records.
			seed?.Invoke(game.Store);
			game.Launch();
			Assert.True(game.LogIn(user, user + "123"));
			game.Click("User Settings/buttonMyDesigns");
			game.Click("ChangeGallery", use: "DesignManager/buttonGallery");
			// Waits for Rocket to appear, so every test starts with the first page loaded.
			Assert.True(game.RunUntil(() => Titles().Contains("Rocket")), game.Show());
			return game;
		}

		/// <summary>The titles of the designs the gallery shows, in order.</summary>
		static string[] Titles() => DesignManager.Instance.wrapContent.GetComponentsInChildren<BrowserItemClick>()
			.Where(b => b.designInfo != null).OrderBy(b => b.galleryIndex).Select(b => b.labelTitle.text).ToArray();

		/// <summary>
		/// SequenceEqual needs the same titles in the same order with nothing extra; Shows with no
		/// titles waits for an empty gallery.
		/// </summary>
		static bool Shows(Game game, params string[] titles) => game.RunUntil(() => Titles().SequenceEqual(titles), 5f);

		/// <summary>Clicks the design in the gallery, as `click wrapContent#n` does, and waits for its card.</summary>
		static void Open(Game game, string title)
		{
			// Finds the title's index among the active children of wrapContent and adds one, since
			// wrapContent#n counts from 1; a missing title gives -1 and so a click on
			// "wrapContent#0".
			int n = DesignManager.Instance.wrapContent.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList()
				.FindIndex(t => t.GetComponent<BrowserItemClick>().labelTitle.text == title);
			game.Click("wrapContent#" + (n + 1));
			// Waits until the card is open and shows that title.
			Assert.True(game.RunUntil(() => SelectedGalleryItem.Instance.gameObject.activeInHierarchy && Card.titleLabel.text == title), game.Show());
		}

		static SelectedGalleryItem Card => SelectedGalleryItem.Instance;

		/// <summary>
		/// Fails the test when Commands.Run returns false, and discards the command's output.
		/// </summary>
		static void Run(string command) => Assert.True(Commands.Run(command, TextWriter.Null));

		static AppServer.Design Stored(Game game, string id) => game.Store.Designs.First(d => d.Id == id);

		static GameObject Find(string path) => Commands.Find(path);

		static string SaidByCurator => DesignManager.Instance.curatorSpeechBubble.speechLabel.text;
		static string CuratorLine(string key) => Text(key).Replace("<arg>", SocialManager.Instance.m_sUsername) // the key's text as the curator says it
			.Replace("<cost>", DesignManager.Instance.selectedDesign.cost.ToString());

		[Fact]
		public void BrowsingTheGalleryShowsSharedDesignsAndLoadsTheNextPageAtTheEnd()
		{
			using Game game = Gallery(seed: store =>
			{
				// Seventeen extra shared designs, created a day apart going back, so Extra 1 is
				// the newest of them.
				for (int i = 1; i <= 17; i++)
					store.Designs.Add(new AppServer.Design { Id = "extra-" + i, OwnerId = 3, Title = "Extra " + i, IsShared = true, Created = new DateTime(2025, 12, 31).AddDays(-i) });
				// Not shared, so it must never appear.
				store.Designs.Add(new AppServer.Design { Id = "private", OwnerId = 3, Title = "Private" });
			});
			// The first page holds 16 items: the three seeded designs and Extra 1 to Extra 13.
			Assert.Equal(new[] { "Rocket", "Castle", "Dog" }.Concat(Enumerable.Range(1, 13).Select(i => "Extra " + i)), Titles());

			// Scrolling to the end must fetch the second page with Extra 14 to Extra 17.
			Run("scroll gridPanel");
			Assert.True(game.RunUntil(() => Titles().Contains("Extra 17")), string.Join(", ", Titles()));
			Assert.Equal("Extra 14", Titles()[12]);
			Assert.Contains("#13 \"by maker\" \"Extra 14\"", game.Show()); // the player lists the wrapped row last, where it stands
			Assert.DoesNotContain("Private", Titles());
		}

		[Fact]
		public void ATitleWithABackslashIsShown()
		{
			using Game game = Gallery(seed: store => store.Designs.First(d => d.Id == Castle).Title = @"Castle \user");
			// The backslash must appear in the title as typed.
			Assert.Contains(@"Castle \user", Titles());
		}

		[Fact]
		public void OfflineTheGalleryHasOnlyTheLocalDesigns()
		{
			using Game game = Gallery("maker");
			// Switches the app offline before going back to the user's designs.
			game.Click("onlineToggle");
			game.Click("ChangeGallery", use: "User Settings/buttonMyDesigns");
			Assert.True(Shows(game, "Rocket", "Castle", "Dog"), string.Join(", ", Titles()));
			// The design is kept locally in a file named by its id with the .psv extension.
			Assert.True(File.Exists(Path.Combine(MakerAssets.PATH_DESIGNS, Rocket + ".psv")));
			game.Click("ChangeGallery", use: "DesignManager/buttonGallery");
			// Offline, the gallery of all shared designs is empty and the label shows the text of
			// DetailsPanel19.
			Assert.True(Shows(game), string.Join(", ", Titles()));
			Assert.True(game.RunUntil(() => DesignManager.Instance.createNewDesignInfoLabel.text == Text("DetailsPanel19")), game.Show());
		}

		[Theory]
		[InlineData("DesignManager/searchSortOptions/buttonTop", "Castle", "Rocket", "Dog")]
		[InlineData("DesignManager/searchSortOptions/buttonNewest", "Dog", "Castle", "Rocket")]
		public void SortButtonsReorderTheGallery(string button, params string[] expected)
		{
			using Game game = Gallery(seed: store =>
			{
				// Castle gets two likes, so Top puts it first.
				store.Designs.First(d => d.Id == Castle).Likes.UnionWith(new[] { 2, 4 });
				// Rocket, Castle and Dog are created 3, 2 and 1 hours ago, so Newest gives Dog,
				// Castle, Rocket.
				for (int i = 0; i < 3; i++)
					store.Designs.First(d => d.Id == new[] { Rocket, Castle, Dog }[i]).Created = DateTime.UtcNow.AddHours(i - 3);
			});
			game.Click(button);
			Assert.True(Shows(game, expected), string.Join(", ", Titles()));
		}

		[Fact]
		public void ModuleFilterShowsOnlyThatModulesDesigns()
		{
			using Game game = Gallery();
			Run("select moduleFilter Blocker");
			// Castle is the only seeded design that the Blocker filter keeps.
			Assert.True(Shows(game, "Castle"), string.Join(", ", Titles()));
			Run("select moduleFilter All");
			Assert.True(Shows(game, "Rocket", "Castle", "Dog"), string.Join(", ", Titles()));
		}

		[Fact]
		public void SchoolViewerHasNoWorldScopeAndSeesOnlyItsClassInClassScope()
		{
			using Game game = new Game();
			game.Store.Designs.Add(new AppServer.Design { Id = "school-1", OwnerId = 5, Title = "Pupil's boat", IsShared = true });
			// The teacher's design is a day older, so it is listed second.
			game.Store.Designs.Add(new AppServer.Design { Id = "school-2", OwnerId = 2, Title = "Teacher's plane", IsShared = true, Created = DateTime.UtcNow.AddDays(-1) });
			game.GiveSchoolLicence("teacher", "pupil1");
			// CategoryId 2 puts the teacher in the class that Class scope filters on.
			game.Store.FindUser("teacher").CategoryId = 2;
			game.Launch();
			Assert.True(game.LogIn("teacher", "teacher123"));
			game.Click("User Settings/buttonMyDesigns");
			game.Click("ChangeGallery", use: "DesignManager/buttonGallery");
			Assert.True(Shows(game, "Pupil's boat", "Teacher's plane"), string.Join(", ", Titles()));
			// A school viewer gets no world scope button.
			Assert.False(DesignManager.Instance.buttonWorld.gameObject.activeSelf);

			game.Click("DesignManager/searchScopeOptions/Class");
			// Class scope leaves out the other design and keeps only the teacher's.
			Assert.True(Shows(game, "Teacher's plane"), string.Join(", ", Titles()));
		}

		[Fact]
		public void SearchingByKeywordShowsTheMatchesAndAnEmptySearchShowsAllAgain()
		{
			using Game game = Gallery();
			game.Type("Search/input", "space");
			Assert.True(Shows(game, "Rocket"), string.Join(", ", Titles()));
			// Searching earns the user points on the server.
			Assert.True(game.Store.FindUser("demo").Points > 0);

			// Clearing the input and searching again restores all three designs.
			game.Type("Search/input", "");
			game.Click("SearchDesigns");
			Assert.True(Shows(game, "Rocket", "Castle", "Dog"), string.Join(", ", Titles()));
		}

		[Fact]
		public void OpeningADesignShowsItsCardAndTheParentLinkOpensTheParent()
		{
			using Game game = Gallery();
			Open(game, "Dog");
			Assert.Equal("A robot dog", Card.notMineDescriptionLabel.text);
			Assert.Equal("Rocket", Card.parentTitleLabel.text);
			// Opening the card counts exactly one view on the store.
			Assert.True(game.RunUntil(() => Stored(game, Dog).Views == 1));

			game.Click("SelectedGalleryItem/parentTitleLabel");
			// The parent link opens Rocket, whose featured comment ends with the seeded comment's
			// text.
			Assert.True(game.RunUntil(() => Card.titleLabel.text == "Rocket" && Card.featuredCommentText.text.EndsWith("Nice rocket!")), game.Show());
			// Rocket has no parent, so the link is hidden.
			Assert.False(Card.parentTitleLabel.gameObject.activeInHierarchy);

			game.Click("HideDesignDetailsPanel");
			Assert.False(Card.gameObject.activeInHierarchy);
			Assert.Equal(new[] { "Rocket", "Castle", "Dog" }, Titles());
			Assert.Equal("MAK_Gallery - Winner", DesignManager.Instance.GetBrowserItemByDesignUid(Rocket).winnerRibbonObject.GetComponent<UISprite>()?.spriteName); // the competition's winner
		}

		[Fact]
		public void TheAuthorsNameListsTheAuthorsDesigns()
		{
			using Game game = Gallery(seed: store => store.Designs.Add(new AppServer.Design { Id = "plane", OwnerId = store.AddUser("pilot", "pilot123").Id, Title = "Plane", IsShared = true }));
			Open(game, "Plane");
			game.Click("SelectedGalleryItem/authorLabel");
			// The author link lists only that author's designs and closes the card.
			Assert.True(Shows(game, "Plane"), string.Join(", ", Titles()));
			Assert.False(Card.gameObject.activeInHierarchy);
		}

		[Fact]
		public void LikingADesignCountsItAndListsItInTheLikedGalleryUntilUnliked()
		{
			using Game game = Gallery();
			Open(game, "Castle");
			game.Click("LikeOrUnlikeDesign");
			// The label changes right after the click, while the store's record of demo's like,
			// under user id 1, is waited for.
			Assert.Equal("1", Card.likesLabel.text);
			Assert.True(game.RunUntil(() => Stored(game, Castle).Likes.Contains(1)));
			game.Click("HideDesignDetailsPanel");
			// The liked designs gallery must list Castle alone.
			game.Click("ChangeGallery", use: "DesignManager/buttonLikedDesigns");
			Assert.True(Shows(game, "Castle"), string.Join(", ", Titles()));

			Open(game, "Castle");
			game.Click("LikeOrUnlikeDesign");
			Assert.Equal("0", Card.likesLabel.text);
			Assert.True(game.RunUntil(() => Stored(game, Castle).Likes.Count == 0));
		}

		[Fact]
		public void FavouritingADesignMarksItUntilUnfavourited()
		{
			using Game game = Gallery();
			Open(game, "Dog");
			game.Click("FavoriteOrUnfavoriteDesign");
			// The favourite must be both stored under demo's id and shown on the selected design.
			Assert.True(game.RunUntil(() => Stored(game, Dog).Favourites.Contains(1) && DesignManager.Instance.selectedDesign.isFavorited));
			game.Click("FavoriteOrUnfavoriteDesign");
			Assert.True(game.RunUntil(() => Stored(game, Dog).Favourites.Count == 0 && !DesignManager.Instance.selectedDesign.isFavorited));
		}

		/// <summary>Opens Rocket's comments panel (the seeded comment of teacher is its first row).</summary>
		static void OpenComments(Game game)
		{
			Open(game, "Rocket");
			game.Click("SelectedGalleryItem/commentsButton");
			// Waits for the seeded comment, so the comment rows exist before the test clicks on
			// them.
			Assert.True(game.RunUntil(() => game.Show().Contains("\"Nice rocket!\"")), game.Show());
		}

		[Fact]
		public void CommentsAndRepliesAreAddedToTheDesign()
		{
			using Game game = Gallery();
			OpenComments(game);
			game.Click("Button (AddComment)");
			game.Type("NewComment(Clone)/commentInput", "Great rocket");
			Assert.True(game.RunUntil(() => game.Store.Comments.ToArray().Any(c => c.Text == "Great rocket" && c.UserId == 1)));
			// The counter now covers the seeded comment and the new one.
			Assert.Equal("2", Card.commentsButtonLabel.text);

			// The reply is stored under comment 90, the seeded one, which sits in row 2 after the
			// new comment is added.
			game.Click("table#2/replyButton");
			game.Type("NewComment(Clone)/commentInput", "Thank you");
			Assert.True(game.RunUntil(() => game.Store.Comments.ToArray().Any(c => c.Text == "Thank you" && c.ParentId == 90)));
			// The reply section shows one row holding the reply text.
			Assert.True(game.RunUntil(() => game.Show().Contains("replySection: #1 ") && game.Show().Contains("\"Thank you\"")), game.Show());
			// The store now holds the seeded comment, the new comment and the reply.
			Assert.Equal(3, game.Store.Comments.Count);
		}

		[Fact]
		public void AnEmptyCommentIsRefused()
		{
			using Game game = Gallery();
			OpenComments(game);
			game.Click("Button (AddComment)");
			// A comment of only spaces counts as empty: the info popup shows and the store keeps
			// just the seeded comment.
			game.Type("NewComment(Clone)/commentInput", "   ");
			Assert.Contains("popup Popups/PopupInfo: \"" + Text("PopupTitle7") + "\" | \"" + Text("PopupContent9") + "\"", game.Show());
			game.RunUntil(() => false, 0.5f);
			Assert.Single(game.Store.Comments);
		}

		[Fact]
		public void TheAuthorEditsAndDeletesOwnCommentsWithTheirReplies()
		{
			using Game game = Gallery(seed: store =>
			{
				// Comment 91 is demo's, and 92 is user 2's reply under it.
				store.Comments.Add(new AppServer.Comment { Id = 91, UserId = 1, DesignId = Rocket, Text = "Mine", Date = new DateTime(2025, 6, 1) });
				store.Comments.Add(new AppServer.Comment { Id = 92, UserId = 2, DesignId = Rocket, Text = "Reply", ParentId = 91 });
			});
			OpenComments(game);
			// Typing into the input of row 2, demo's comment, saves the edit to comment 91.
			game.Type("table#2/commentInput", "Mine, edited");
			Assert.True(game.RunUntil(() => game.Store.Comments.ToArray().First(c => c.Id == 91).Text == "Mine, edited"));
			Assert.False(Find("table#1/deleteButton").activeSelf); // teacher's

			game.Click("table#2/deleteButton");
			// Deleting comment 91 also removes its reply 92, leaving only 90, and the counter
			// drops to 1.
			Assert.True(game.RunUntil(() => game.Store.Comments.ToArray().Select(c => c.Id).SequenceEqual(new[] { 90 }) && Card.commentsButtonLabel.text == "1"), game.Show());
		}

		[Theory]
		[InlineData("Button (Like)", "Button (Like)", 0)]
		[InlineData("Button (Like)", "Button (Dislike)", -1)]
		[InlineData("Button (Dislike)", "Button (Like)", 1)]
		public void RatingACommentAgainUndoesOrSwitchesTheRating(string first, string second, int rate)
		{
			using Game game = Gallery();
			OpenComments(game);
			game.Click("table#1/" + first);
			Assert.True(game.RunUntil(() => game.Store.Comments[0].Rates.ContainsKey(1)));
			game.Click("table#1/" + second);
			// Trace: Like then Like removes the rating (no key counts as 0); Like then Dislike
			// gives -1; Dislike then Like gives 1.
			Assert.True(game.RunUntil(() => (game.Store.Comments[0].Rates.TryGetValue(1, out int r) ? r : 0) == rate));
			// The likes label counts only positive ratings, so it shows 1 only when the final
			// rating is 1.
			Assert.Equal(rate > 0 ? "1" : "0", Find("table#1/likesLabel").GetComponent<UILabel>().text);
		}

		[Fact]
		public void TheAuthorsProfileShowsTheirStatsAndFollowingTogglesBetweenFollowAndUnfollow()
		{
			// The author's hero is counted out, as the galleries leave it out.
			using Game game = Gallery(seed: store => store.Designs.Add(new AppServer.Design { Id = "hero-3", OwnerId = 3, Type = (int)EnuDesignType.Hero, IsShared = true }));
			Open(game, "Rocket");
			game.Click("ShowUserPopup");
			Assert.True(game.RunUntil(() => game.Show().Contains("popup Popups/UserPopup: \"maker\"")), game.Show());
			Assert.True(game.RunUntil(() => UserPopup.Instance.designCountLabel.text == "3"), game.Show());
			game.Click("FollowOrUnfollowUser");
			// Following stores maker's id 3 on demo's record and flips the popup's state.
			Assert.True(game.RunUntil(() => game.Store.FindUser("demo").Following.Contains(3) && UserPopup.Instance.isFollowedByMe));

			game.Click("FollowOrUnfollowUser");
			Assert.True(game.RunUntil(() => game.Store.FindUser("demo").Following.Count == 0));
			game.Click("UserPopup/buttonClose");
			// Closing removes the profile popup from the shown screen.
			Assert.True(game.RunUntil(() => !game.Show().Contains("UserPopup")));
		}

		[Fact]
		public void TheOwnerUnpublishesAndPublishesADesign()
		{
			using Game game = Gallery("maker");
			Open(game, "Rocket");
			// ShareDesign toggles: the first click unshares the shared Rocket and the second
			// shares it again.
			game.Click("ShareDesign");
			Assert.True(game.RunUntil(() => !Stored(game, Rocket).IsShared && !DesignManager.Instance.selectedDesign.isShared));
			game.Click("ShareDesign");
			Assert.True(game.RunUntil(() => Stored(game, Rocket).IsShared && DesignManager.Instance.selectedDesign.isShared));
		}

		[Theory]
		[InlineData("It is rude", 1)]
		[InlineData("Rude", 0)]
		public void ReportingADesignSendsTheMessageIfItIsLongEnough(string message, int reports)
		{
			using Game game = Gallery();
			Open(game, "Castle");
			game.Click("ShowTextInputPopup", name: "Button (ReportDesign)");
			game.Type("ReportDesignPopup/textInput", message);
			game.Click("ReportDesignPopup/buttonLeft");
			Assert.True(game.RunUntil(() => game.Show().Contains("popup Popups/PopupInfo")), game.Show());
			// "It is rude" is sent once, while the four-letter "Rude" sends nothing, though an
			// info popup shows either way; a sent report names the design id, ends with ": " and
			// the message, and carries demo's id.
			Assert.Equal(reports, game.Store.Outbox.Count(m => m.Kind == "report" && m.Text.Contains(Castle) && m.Text.EndsWith(": " + message) && m.UserId == 1));
		}

		[Fact]
		public void TagsTypedOnTheTagsScreenAreAddedToTheDesign()
		{
			using Game game = Gallery();
			Open(game, "Rocket");
			game.Click("Button (Tags)");
			Assert.False(Card.gameObject.activeInHierarchy);
			Assert.Contains("label Popups/ScreenTagsNew/tags/Tag space: \"space\"", game.Show());
			// The duplicate "moon" counts once, so demo ends with two tags of its own, moon and
			// space, even though the design already showed space.
			game.Type("ScreenTagsNew/tagInput", "moon, space, moon");
			game.Click("Button (AddTag)");
			Assert.True(game.RunUntil(() => Stored(game, Rocket).Tags.Count(t => t.UserId == 1) == 2));
			Assert.Contains("\"moon\"", game.Show());

			game.Click("Button (OKTags)");
			// OK closes the tags screen and brings the card back.
			Assert.True(game.RunUntil(() => !game.Show().Contains("ScreenTagsNew")), game.Show());
			Assert.True(Card.gameObject.activeInHierarchy);
		}

		[Fact]
		public void TheAuthorRenamesADesignAndEditsItsDescriptionOnTheCard()
		{
			using Game game = Gallery("maker");
			Open(game, "Rocket");
			Run("frames 2");
			SmartLocalization.LanguageManager.Instance.ChangeLanguage("en-GB");
			Assert.Equal("A rocket to the moon", Card.mineDescriptionInput.value);
			// For the author, clicking the title opens the title box that the next line types
			// into.
			game.Click("SelectedGalleryItem/titleLabel");
			game.Type("TitleTextbox", "Moon rocket");
			game.Type("SelectedGalleryItem/mineDescriptionInput", "Off to the moon");
			// Both the new title and the new description must be saved on the store.
			Assert.True(game.RunUntil(() => Stored(game, Rocket).Title == "Moon rocket" && Stored(game, Rocket).Description == "Off to the moon"));
			Assert.Equal("Moon rocket", Card.titleLabel.text);
			// The gallery item's label must also take the new title.
			Assert.Equal("Moon rocket", DesignManager.Instance.GetBrowserItemByDesignUid(Rocket).labelTitle.text);
		}

		[Fact]
		public void OnlyTheAuthorGetsTheTitleBox()
		{
			using Game game = Gallery();
			Open(game, "Rocket");
			game.Click("SelectedGalleryItem/titleLabel");
			// For someone who is not the author, neither the title box nor the description input
			// appears.
			Assert.False(Card.titleTextbox.activeInHierarchy);
			Assert.False(Card.mineDescriptionInput.gameObject.activeInHierarchy);
		}

		/// <summary>Clicks the "+" photo slot, agrees to the terms and picks the picture as the device's image picker.</summary>
		static void AddPhoto(Game game, string picture)
		{
			game.Click("photoGalleryGrid#2");
			game.Click("PopupYesNo/toggle");
			game.Click("PopupYesNo/buttonLeft");
			// The image command hands the picture's path to the app as the device picker's choice.
			Run("image " + picture);
			// Waits for the image editor before pressing its OK button.
			Assert.True(game.RunUntil(() => ImageEditor.Instance != null), game.Show());
			game.Click("ImageEditor/buttonOk");
		}

		static string Picture(Game game)
		{
			Texture2D tex = new Texture2D(40, 30);
			// 40 by 30 gives 1200 pixels; red rises across each row of 40, so the picture is not
			// uniform.
			tex.SetPixels(Enumerable.Range(0, 1200).Select(i => new Color(i % 40 / 40f, 0.5f, 0.5f)).ToArray());
			string path = Path.Combine(game.DataPath, "print.png");
			File.WriteAllBytes(path, tex.EncodeToPNG());
			return path;
		}

		[Fact]
		public void APhotoOfAPrintIsSentCroppedSquareForTheOwnerToAccept()
		{
			using Game game = Gallery();
			Open(game, "Rocket");
			AddPhoto(game, Picture(game));
			Assert.True(game.RunUntil(() => game.Store.Photos.Count == 1), game.Show());
			Assert.True(game.RunUntil(() => game.Show().Contains("popup Popups/PopupInfo")), game.Show());
			AppServer.Photo photo = game.Store.Photos[0];
			// A sent photo stays unaccepted until the owner accepts it.
			Assert.False(photo.Accepted);
			Texture2D sent = new Texture2D(2, 2);
			// LoadImage resizes the 2 by 2 texture to the sent JPEG, so its size can be checked.
			Assert.True(sent.LoadImage(game.Store.Files["photos/" + photo.Id + ".jpg"]));
			// The 40 by 30 picture is cropped square to its shorter side, 30 by 30.
			Assert.Equal((30, 30), (sent.width, sent.height));
		}

		[Fact]
		public void TheOwnerAcceptsOnePhotoAndRemovesAnother()
		{
			using Game game = Gallery("maker", store =>
			{
				// Two photos on Rocket: 81 from user 1 and 82 from user 2.
				store.Photos.Add(new AppServer.Photo { Id = 81, UserId = 1, DesignId = Rocket });
				store.Photos.Add(new AppServer.Photo { Id = 82, UserId = 2, DesignId = Rocket });
			});
			Open(game, "Rocket");
			// Waits for the accept button of row 3, so both photos are loaded before they are
			// clicked.
			Assert.True(game.RunUntil(() => Find("photoGalleryGrid#3/acceptButton").activeSelf));
			game.Click("photoGalleryGrid#2/acceptButton");
			game.Click("photoGalleryGrid#3/removeButton");
			// Accepting row 2 and removing row 3 must leave only photo 81, accepted.
			Assert.True(game.RunUntil(() => game.Store.Photos.Count == 1 && game.Store.Photos[0].Accepted && game.Store.Photos[0].Id == 81), game.Show());
		}

		[Fact]
		public void BuyingADesignTakesItsTokensAndGivesTheBuyerACopy()
		{
			using Game game = Gallery();
			Open(game, "Castle");
			game.Click("SelectedGalleryItem/purchaseDesignCollider");
			// The curator asks the purchase question with demo's name and the price filled in.
			Assert.Equal(CuratorLine("CuratorPurchaseQuestion"), SaidByCurator);
			game.Click("SelectedGalleryItem/yesNoPanel/buttonYes");
			// Castle costs 5 tokens, so demo's count falls to 15 and maker's rises to 55.
			Assert.Equal("15", UserSettings.Instance.buttonProfileTokensLabel.text);
			Assert.True(game.RunUntil(() => DesignManager.Instance.ownedDesigns.Any(d => d.parentUID == Castle)));
			// The copy is a new design owned by demo (id 1), with Castle as its parent and the
			// same title.
			AppServer.Design copy = game.Store.Designs.Single(d => d.ParentId == Castle);
			Assert.Equal((1, "Castle"), (copy.OwnerId, copy.Title));
			Assert.Equal((15, 55), (game.Store.FindUser("demo").Tokens, game.Store.FindUser("maker").Tokens));
		}

		[Theory]
		[InlineData("Dog", 0, "CuratorNotForSale", false)]
		[InlineData("Castle", 30, "CuratorNotEnoughTokens", false)]
		[InlineData("Rocket", 0, "CuratorFreeDesign", true)]
		public void ThePriceTagRefusesDesignsNotForSaleOrTooDearAndAsksForFreeOnes(string title, int cost, string said, bool asked)
		{
			using Game game = Gallery(seed: store => { if (cost > 0) store.Designs.First(d => d.Title == title).Cost = cost; });
			Open(game, title);
			game.Click("SelectedGalleryItem/purchaseDesignCollider");
			Assert.Equal(CuratorLine(said), SaidByCurator);
			// Trace: Dog is not for sale, Castle at 30 costs too much, and free Rocket is the only
			// case that shows the yes/no panel.
			Assert.Equal(asked, Card.yesNoPanel.activeSelf);
		}

		[Fact]
		public void TheOwnerDeletesADesignWithTheDeleteButtonOrKey()
		{
			using Game game = Gallery("maker");
			Open(game, "Castle");
			game.Click("DeleteDesign");
			game.Click("PopupYesNo/buttonLeft");
			// FindDesign returns null once the design is deleted on the store.
			Assert.True(game.RunUntil(() => game.Store.FindDesign(Castle) == null), game.Show());
			Assert.True(Shows(game, "Rocket", "Dog"), string.Join(", ", Titles()));

			Open(game, "Dog");
			// The Delete key opens the same confirmation; buttonRight cancels and leaves the card
			// open.
			Run("key Delete");
			game.Click("PopupYesNo/buttonRight");
			Assert.True(Card.gameObject.activeInHierarchy);
			Run("key Delete");
			// The second Delete is confirmed with buttonLeft, which deletes Dog.
			game.Click("PopupYesNo/buttonLeft");
			Assert.True(game.RunUntil(() => game.Store.FindDesign(Dog) == null), game.Show());
		}
	}
}
