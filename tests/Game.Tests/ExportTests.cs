/*
 * Drives the app through a Game to check exporting designs for 3D printing: the email export, the
 * in-app STL download, the add-on offer, billing, and school licences and codes. Most tests start
 * from OpenOwnDesign, which edits the user's record in game.Store before Launch, seeds a design
 * titled Boat, logs in and opens the design's card. Clicks and typing go through Game, popups are
 * found with Commands.Find, and results are read back from game.Store's Queue, Outbox, Files and
 * user records. CanExportAny is true when any of SocialManager's per-module export flags is set.
 */
using System.IO;
using System.Linq;
using OnePF;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Export for 3D printing, the export add-on (purchase or school), school licence codes.</summary>
	public class ExportTests
	{
		/// <summary>Logs in with a design of the user's in the store and opens its card from "my designs"; the test gives the export
		/// rights it names (the app server's module names, e.g. "Keychain" for the Shaper) to the user's record first.</summary>
		static Game OpenOwnDesign(string user, string password, EnuDesignType type = EnuDesignType.Shaper, params string[] exports)
		{
			Game game = new Game();
			AppServer.User u = game.Store.FindUser(user);
			// Exports takes UnionWith, so granting a right the user already holds changes nothing,
			// and with no names passed the record is left as it was.
			u.Exports.UnionWith(exports);
			// The design id is "boat-" plus the user's id; the tests that expect "boat-3" rely on
			// maker's id being 3.
			game.Store.Designs.Add(new AppServer.Design { Id = "boat-" + u.Id, OwnerId = u.Id, Title = "Boat", Type = (int)type });
			game.Launch();
			Assert.True(game.LogIn(user, password));
			// Waits until the owned designs include Boat, so the my-designs list has it to show.
			Assert.True(game.RunUntil(() => DesignManager.Instance.ownedDesigns.Any(d => d.title == "Boat")));
			game.Click("User Settings/buttonMyDesigns");
			Assert.True(game.RunUntil(() => game.Show().Contains("\"Boat\"")), game.Show());
			// Clicks the first list item and then waits until the selected design is Boat, so the
			// helper fails here if the list puts another design first.
			game.Click("wrapContent#1");
			Assert.True(game.RunUntil(() => DesignManager.Instance.selectedDesign?.globalUID == "boat-" + u.Id));
			return game;
		}

		/// <summary>
		/// The pattern match makes a missing object give false rather than throw; an object that
		/// exists but is inactive in the hierarchy also gives false.
		/// </summary>
		static bool Shown(string popup) => Commands.Find("Popups/" + popup) is GameObject go && go.activeInHierarchy;

		static bool CanExportAny()
		{
			SocialManager sm = SocialManager.Instance;
			return sm.m_bCanExportKeychain || sm.m_bCanExportDoodler || sm.m_bCanExportAvatar || sm.m_bCanExportBlocker || sm.m_bCanExportToyDesigner || sm.m_bCanExportGears;
		}

		[Theory]
		[InlineData(EnuDesignType.Shaper, "Keychain", "SendSTLEmailPopup")]
		[InlineData(EnuDesignType.Gears, "Gears", "SendSTLEmailGearsPopup")]
		public void AnAllowedUserExportsADesignByEmail(EnuDesignType type, string right, string popup)
		{
			using Game game = OpenOwnDesign("maker", "maker123", type, right);
			game.Click("SaveToDisk");
			Assert.True(Shown(popup), game.Show());
			game.Type(popup + "/emailInput", "print@shop.org");
			game.Click(popup + "/buttonLeft");
			// The confirmation text must appear, and Assert.Single then requires exactly one
			// queued item of kind "export".
			Assert.True(game.RunUntil(() => game.Show().Contains(Text("PopupContent18"))), game.Show());
			AppServer.WorkItem work = Assert.Single(game.Store.Queue, w => w.Kind == "export");
			Assert.Equal(("boat-3", "print@shop.org"), (work.DesignId, work.Email));
		}

		[Theory]
		[InlineData("demo")]
		[InlineData("maker")]
		[InlineData("teacher")]
		public void NoSeededUserMayExportSoTheAddOnIsOfferedInstead(string user)
		{
			using Game game = OpenOwnDesign(user, user + "123");
			game.Click("SaveToDisk");
			// With no export right, SaveToDisk shows the yes/no add-on offer instead of the email
			// popup, and nothing is queued.
			Assert.True(Shown("PopupYesNo"), game.Show());
			Assert.False(Shown("SendSTLEmailPopup"));
			Assert.Empty(game.Store.Queue.Where(w => w.Kind == "export"));
		}

		[Theory]
		[InlineData("", "PopupContent66")]
		[InlineData("print@shop", "PopupContent59")]
		public void AnEmptyOrMalformedAddressIsRefused(string email, string message)
		{
			using Game game = OpenOwnDesign("maker", "maker123", EnuDesignType.Shaper, "Keychain");
			game.Click("SaveToDisk");
			game.Type("SendSTLEmailPopup/emailInput", email);
			game.Click("SendSTLEmailPopup/buttonLeft");
			// The condition never holds, so this simply runs the game for half a second before the
			// asserts.
			game.RunUntil(() => false, 0.5f);
			Assert.Contains(Text(message), game.Show());
			// The popup stays open after a refused address, so the user can correct it.
			Assert.True(Shown("SendSTLEmailPopup"));
			Assert.Empty(game.Store.Queue.Where(w => w.Kind == "export"));
		}

		// The in-app download needs the right to export the design's module (a Shaper design: "Keychain"); without it the add-on is offered.
		[Theory]
		[InlineData(true, "Keychain")]
		[InlineData(false, "Keychain")]
		[InlineData(true, "Blocker")]
		public void GettingTheStlInTheAppWritesTheServersFile(bool madeByServer, string export)
		{
			using Game game = OpenOwnDesign("maker", "maker123", EnuDesignType.Shaper, export);
			byte[] stl = { 1, 2, 3, 4, 5 };
			if (madeByServer)
				game.Store.Files[AppServer.Store.StlPath("boat-3")] = stl;
			game.Click("SelectedGalleryItem/buttonDownloadStl");
			string file = MakerAssets.PATH_DESIGNS + "boat-3.stl";
			bool allowed = export == "Keychain";
			// Trace: (true, Keychain) must produce the file within 10 seconds; (false, Keychain)
			// waits 1 second and expects no file; (true, Blocker) is not allowed for a Shaper
			// design, so it expects no file and the add-on popup.
			Assert.Equal(madeByServer && allowed, game.RunUntil(() => File.Exists(file), madeByServer && allowed ? 10f : 1f));
			Assert.Equal(!allowed, Shown("PopupYesNo"));
			if (madeByServer && allowed)
				Assert.Equal(stl, File.ReadAllBytes(file));
		}

		[Fact]
		public void AskingForASchoolLicenceSendsTheSchoolDetails()
		{
			using Game game = new Game();
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			// demo holds no rights, so buyExport opens the offer, and its left button leads to the
			// school details form.
			game.Click("Shaper/buyExport");
			game.Click("PopupYesNo/buttonLeft");
			Assert.True(Shown("SchoolDetailsPopup"), game.Show());
			game.Type("SchoolDetailsPopup/thirdInput", "Ann Smith");
			game.Type("SchoolDetailsPopup/textInput", "Hill School");
			game.Type("SchoolDetailsPopup/emailInput", "ann@hill");
			game.Click("SchoolDetailsPopup/buttonLeft");
			// An address with no dot after the @ is refused: the error shows and the Outbox stays
			// empty.
			Assert.True(Commands.Find("SchoolDetailsPopup/incorrectEmailError").activeSelf);
			Assert.Empty(game.Store.Outbox);

			game.Type("SchoolDetailsPopup/emailInput", "ann@hill.org");
			game.Click("SchoolDetailsPopup/buttonLeft");
			Assert.True(game.RunUntil(() => game.Store.Outbox.Any()));
			AppServer.Message sent = Assert.Single(game.Store.Outbox);
			// The message text joins the name and the school with " / ".
			Assert.Equal(("school_details", "ann@hill.org", "Ann Smith / Hill School"), (sent.Kind, sent.To, sent.Text));
			// Sending the school details unlocks no export.
			Assert.False(CanExportAny());
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void TheAddOnBadgeShowsUntilTheModuleIsUnlocked(bool unlocked)
		{
			using Game game = new Game();
			if (unlocked)
				game.Store.FindUser("demo").Exports.Add("Keychain");
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			game.RunUntil(() => false, 0.2f);
			// The badge must be active exactly when the module is still locked.
			Assert.Equal(!unlocked, Commands.Find("Shaper/buyExport/badge").activeSelf);
		}

		[Theory]
		[InlineData("buttonLeft")]
		[InlineData("buttonCenter")]
		public void BuyingOrRestoringTheAddOnUnlocksNothingWhileBillingIsUnpaid(string button)
		{
			using Game game = OpenOwnDesign("demo", "demo123");
			game.Click("SaveToDisk");
			game.Click("PopupYesNo/buttonRight");
			Assert.True(Shown("ThreeButtonsPopup"), game.Show());
			game.Click("ThreeButtonsPopup/" + button);
			game.RunUntil(() => false, 0.5f);
			// Of the two buttons tried, only buttonCenter shows the text of PopupContent41.
			Assert.Equal(button == "buttonCenter", game.Show().Contains(Text("PopupContent41")));
			Assert.False(CanExportAny());
			Assert.Empty(game.Store.FindUser("demo").Exports);
			// After either choice a second export attempt still gets no email popup.
			game.Click("SaveToDisk");
			Assert.False(Shown("SendSTLEmailPopup"));
		}

		// The add-on is billed as "stl." and the module (PopupManager.OnBuyAreYouInSchool); the purchase the billing stand-in
		// reports at the test's call unlocks the module in the app, but the app server verifies no purchase.
		[Theory]
		[InlineData(EnuDesignType.Voxel)]
		[InlineData(EnuDesignType.Shaper)]
		public void APurchaseTheServerCannotVerifyExportsNothing(EnuDesignType type)
		{
			using Game game = OpenOwnDesign("demo", "demo123", type);
			game.Click("SaveToDisk");
			game.Click("PopupYesNo/buttonRight");
			game.Click("ThreeButtonsPopup/buttonLeft");
			// The product id is "stl." plus the lower-case module name, e.g. Shaper gives
			// "stl.shaper".
			OpenIAB.SimulatePurchaseForTest("stl." + type.ToString().ToLower());
			// The app's flag is set at once while the server record stays empty (checked below),
			// so the local unlock and the server disagree.
			Assert.True(CanExportAny());
			Assert.True(game.RunUntil(() => game.Show().Contains(Text("PopupTitle56"))), game.Show());
			Assert.Empty(game.Store.FindUser("demo").Exports);

			Assert.True(Shown("SendSTLEmailPopup"), game.Show());
			game.Type("SendSTLEmailPopup/emailInput", "print@shop.org");
			game.Click("SendSTLEmailPopup/buttonLeft");
			// The server's refusal text must reach the screen, and nothing is queued.
			Assert.True(game.RunUntil(() => game.Show().Contains("STL export is not unlocked for this module")), game.Show());
			Assert.Empty(game.Store.Queue.Where(w => w.Kind == "export"));
		}

		// Behind the licence check: the school licence is the test's own grant; the class is chosen in the settings.
		[Fact]
		public void WithASchoolLicenceTheSchoolShowsAndTheClassCanBeChosen()
		{
			using Game game = new Game();
			// The licence is granted to demo before Launch, so the settings screen shows the
			// school at login.
			game.GiveSchoolLicence("demo");
			AppServer.User demo = game.Store.FindUser("demo");
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			game.Click("ShowUserSettings");
			Assert.True(game.RunUntil(() => game.Show().Contains("label User Settings/unlockedFor: \"Example School\"")), game.Show());
			// The class list starts at "Class A".
			Assert.Equal("Class A", UserSettings.Instance.categoryList.value);

			Commands.Select("categoryList", "Class B");
			// Selecting "Class B" must reach the server as CategoryId 2.
			Assert.True(game.RunUntil(() => demo.CategoryId == 2));
			Assert.Throws<System.ArgumentException>(() => Commands.Select("categoryList", "Class Z"));   // not in the list: refused
			// The refused selection leaves the stored class unchanged.
			Assert.Equal(2, demo.CategoryId);
		}

		// The licence server stand-in refuses every code, the school's own too: a cross, no school, and export still asks about a licence.
		[Theory]
		[InlineData("SCHOOL1")]
		[InlineData("SCHOOL012")]
		[InlineData("SCHOOL01")]
		public void EveryTypedCodeIsRefusedAndExportStillAsksAboutALicence(string code)
		{
			using Game game = OpenOwnDesign("demo", "demo123");
			game.GiveSchoolLicence();
			game.Click("ShowUserSettings");
			game.Type("unlockCodeInput", code);
			// One second gives the code check time to answer before the asserts.
			game.RunUntil(() => false, 1f);
			// Only the 8-character code ("SCHOOL01") enables the icon, showing the cross sprite;
			// "SCHOOL1" and "SCHOOL012" leave it disabled, which the assert compares as null.
			Assert.Equal(code.Length == 8 ? "MAK_LicenseCross" : null, UserSettings.Instance.iconLicenceTick.enabled ? UserSettings.Instance.iconLicenceTick.spriteName : null);
			Assert.DoesNotContain("Example School", game.Show());
			Assert.False(CanExportAny());
			// No code is stored for the user.
			Assert.Equal(0, game.Store.FindUser("demo").CodeId);

			game.Click("SaveToDisk");
			Assert.True(Shown("PopupYesNo"), game.Show());
			Assert.False(Shown("SendSTLEmailPopup"));
		}
	}
}
