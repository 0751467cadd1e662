/*
 * Drives the account flows end to end. Each test builds a fresh Game in a using block, seeds
 * PlayerPrefs or the Game's Store where needed, then calls Launch (or loads the first scene) so
 * startup reads the seeded state. It then types into and clicks UI objects by name and waits with
 * RunUntil, which returns whether its condition came true, so most waits sit inside Assert.True.
 * Finally it checks the client session, the Store's users, sessions, grants, links and outbox, and
 * PlayerPrefs. The Shows and InEditor helpers bundle the two waits used most.
 */
using System.IO;
using System.Linq;
using AppServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Account and session: log in, auto-login, register, learning-platform and QR sign-in, class login, passwords, log out, offline.</summary>
	public class AccountTests
	{
		/// <summary>
		/// Expression-bodied, so each use reads the singleton afresh and follows whichever instance
		/// the current Game has created.
		/// </summary>
		static LoginRegistationManagerNew Login => LoginRegistationManagerNew.Instance;

		/// <summary>
		/// Needs a session, a started editor reference manager and a hidden login camera all at
		/// once, so a test that passes this has reached the editor and not merely opened a session.
		/// </summary>
		static bool InEditor(Game game) => game.RunUntil(() => SocialManager.IsLoggedIn && ReferenceManagerEditor.Instance != null && ReferenceManagerEditor.Instance.hasStarted
			&& !ReferenceManagerSplash.Instance.loginScreenCamera.gameObject.activeSelf);

		/// <summary>
		/// The failure message calls Show again after the wait, so it carries the last screen dump
		/// and a missing string can be compared with what was actually shown.
		/// </summary>
		static void Shows(Game game, string text) => Assert.True(game.RunUntil(() => game.Show().Contains(text)), text + " not in:\n" + game.Show());

		[Fact]
		public void LoggingInKeepsTheUserForTheNextLaunch()
		{
			// A successful login must leave exactly one server session and the same token in the
			// client. PlayerPrefs must then hold the name, the MD5 of the password rather than the
			// password itself, the user list, AutoLogin set to 1 and the user's id.
			using var game = new Game();
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			User demo = game.Store.FindUser("demo");
			Assert.Single(demo.Sessions);
			Assert.Equal(demo.Sessions[0], SocialManager.Instance.m_sSessionToken);
			Assert.Equal("demo", PlayerPrefs.GetString("Username"));
			Assert.Equal(Store.Md5("demo123"), PlayerPrefs.GetString("PasswordHash"));
			Assert.Equal("demo", PlayerPrefs.GetString("UserList"));
			Assert.Equal(1, PlayerPrefs.GetInt("AutoLogin"));
			Assert.Equal(demo.Id, PlayerPrefs.GetInt("UserID"));
		}

		[Theory]
		[InlineData("demo", "wrong", "MMPasswordIncorrect")]
		[InlineData("nobody", "demo123", "MMUserNotFound")]
		[InlineData("", "demo123", null)]
		public void ALoginIsRefusedWithWhatTheGuideSays(string user, string password, string said)
		{
			using var game = new Game();
			game.Launch();
			game.Type("existingUsernameInputStep1", user);
			game.Type("passwordStep1Input", password);
			game.Click("loginButtonStep1");
			// A null key checks no message: with a condition that is never true, RunUntil just
			// runs the game for 1.5, so a late login would still be caught by the asserts below.
			if (said != null)
				Shows(game, Text(said));
			else
				game.RunUntil(() => false, 1.5f);
			// Whatever the reason for the refusal, no session may exist anywhere, the loading
			// indicator must be gone and the first login step must still be shown.
			Assert.False(SocialManager.IsLoggedIn);
			Assert.Null(Login.loadingIndicator);
			Assert.True(Login.loginStep1.activeInHierarchy);
			Assert.All(game.Store.Users, u => Assert.Empty(u.Sessions));
		}

		[Fact]
		public void TheStoredUserIsLoggedInAtLaunch()
		{
			using var game = new Game();
			// Only PlayerPrefs are seeded and nothing is typed or clicked, so reaching the editor
			// proves that startup logged in from the stored name and hash alone.
			PlayerPrefs.SetString("Username", "demo");
			PlayerPrefs.SetString("PasswordHash", Store.Md5("demo123"));
			game.Launch();
			Assert.True(InEditor(game));
			Assert.Equal("demo", SocialManager.Instance.m_sUsername);
			Assert.Single(game.Store.FindUser("demo").Sessions);
		}

		[Theory]
		[InlineData("buttonCenter")]
		[InlineData("linkLabel")]
		public void AStaleStoredPasswordShowsTheServersMessageThenTheLoginScreenOrTheResetLink(string button)
		{
			using var game = new Game();
			PlayerPrefs.SetString("Username", "demo");
			// The stored hash does not match demo's password, so the startup login is refused; the
			// first scene is loaded directly with Application.LoadLevel rather than through
			// Launch.
			PlayerPrefs.SetString("PasswordHash", Store.Md5("old password"));
			Application.LoadLevel(Player.Scenes.First);
			Shows(game, Text("MMPasswordIncorrect"));
			Assert.False(PlayerPrefs.HasKey("LastExceptionDate")); // opened with no exception (the game's crash reports count them)
			// The rows press the popup's two buttons: buttonCenter must lead back to the login
			// screen with AutoLogin cleared, and linkLabel must mail the reset link to demo's
			// address, which ends the test early.
			game.Click("PopupIncorrectPassword/" + button);
			if (button == "linkLabel") // "Click here to reset it" sends the link
			{
				Shows(game, Text("PopupContent16"));
				Assert.Equal("demo@example.org", game.Store.Outbox.Single().To);
				return;
			}
			Assert.True(game.RunUntil(() => Login.loginStep1.activeInHierarchy));
			Assert.False(SocialManager.IsLoggedIn);
			Assert.Equal(0, PlayerPrefs.GetInt("AutoLogin"));
		}

		[Theory]
		[InlineData("demo", "demo1")]
		[InlineData("kid@example.org", null)]
		public void ANewNameIsRefusedAtTheFirstStep(string name, string suggested)
		{
			using var game = new Game();
			game.Launch();
			int users = game.Store.Users.Count;
			game.Type("newUsernameStep1", name);
			// The first row types an existing name, which the field must replace with the
			// suggestion demo1, shown after the colour tag [00b38f]. The second row types an
			// e-mail address, which gets a refusal message and no suggestion.
			if (suggested != null)
			{
				Assert.True(game.RunUntil(() => Login.newUsernameStep1.value == suggested));
				Shows(game, "[00b38f]" + suggested);
			}
			else
				Shows(game, Text("MMDontUseEmail"));
			// Neither case may create a user or move on to the school question.
			Assert.Equal(users, game.Store.Users.Count);
			Assert.False(Login.schoolQuestionPanel.activeInHierarchy);
		}

		// The licence server stand-in refuses every code, a school's own too (the store holds SCHOOL01 here).
		[Fact]
		public void WithoutALicenceTheNewUserGivesAPasswordAndAValidEmail()
		{
			using var game = new Game();
			game.GiveSchoolLicence();
			game.Launch();
			game.Type("newUsernameStep1", "homekid");
			Assert.True(game.RunUntil(() => Login.schoolQuestionPanel.activeInHierarchy));
			game.Type("inputLicenceStep2", "SCHOOL01");
			Assert.True(game.RunUntil(() => Login.iconLicenceTick.spriteName == "MAK_LicenseCross"));
			// The user record already exists once the name is accepted at the first step, before
			// any password is given, and it has no licence code.
			Assert.Equal(0, game.Store.FindUser("homekid").CodeId);
			game.Click("skipLicenceButtonStep2");
			// The form is submitted three times: first with a password that is too short, then
			// with a bad address, and each refusal shows its own message.
			game.Type("inputPasswordStep3b2", "short");
			game.Type("inputEmailStep3b2", "kid@example.org");
			game.Click("okButtonStep3b2");
			Shows(game, Text("MMPasswordLength"));
			game.Type("inputPasswordStep3b2", "longer1");
			game.Type("inputEmailStep3b2", "not an address");
			game.Click("okButtonStep3b2");
			Shows(game, Text("MMEmailInvalid"));
			User kid = game.Store.FindUser("homekid");
			// The refusals must not have written the address to the server.
			Assert.Equal("", kid.Email);
			game.Type("inputEmailStep3b2", "kid@example.org");
			game.Type("schoolNameInputStep3b2", "Home School");
			game.Click("okButtonStep3b2");
			Assert.True(InEditor(game));
			// Only the full submission fills in the e-mail and school name; CodeId stays 0 and
			// m_bCanExportBlocker is false for this unlicensed user.
			Assert.Equal(("kid@example.org", "Home School", 0), (kid.Email, kid.SchoolName, kid.CodeId));
			Assert.Equal(Store.Md5("longer1"), kid.PasswordHash);
			Assert.False(SocialManager.Instance.m_bCanExportBlocker);
			game.Click("tutorialPromptObject/closeButton"); // the new user's tutorial prompt hides the modules until closed
			// Opening the Shaper module shows that the editor is usable; the screen dump is the
			// failure message.
			game.Click("Shaper");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled), game.Show());
		}

		[Theory]
		[InlineData("schoologyButton", "schoology-")]
		[InlineData("googleButton", "google-")]
		public void TheLearningPlatformOrGoogleSignInApprovesInTheWebViewAndMakesAnAccount(string button, string account)
		{
			using var game = new Game();
			game.Launch();
			game.Click(button);
			// Either button runs the approval in the web view: the store's single grant must be
			// approved, and step 1.5 must offer a name that starts with the platform's prefix.
			Assert.True(game.RunUntil(() => Login.loginStep1_5.activeInHierarchy));
			Assert.True(game.Store.Grants.Single().Approved);
			Assert.StartsWith(account, Login.inputUsernameStep1_5.value);
			game.Type("inputUsernameStep1_5", "learner");
			// Once a name is chosen, the store links the platform account to the new user's id and
			// the web view is hidden again.
			Assert.True(InEditor(game));
			User learner = game.Store.FindUser("learner");
			Assert.Equal(learner.Id, game.Store.OAuthLinks.Single().Value);
			Assert.Equal("learner", SocialManager.Instance.m_sUsername);
			Assert.False(ReferenceManagerStart.Instance.webView.visible);
		}

		[Fact]
		public void ATakenNameForTheLearningPlatformAccountShowsTheServersMessage()
		{
			using var game = new Game();
			game.Launch();
			game.Click("schoologyButton");
			Assert.True(game.RunUntil(() => Login.loginStep1_5.activeInHierarchy));
			// demo already exists, so the server refuses the name: no session is opened and no
			// platform link is stored.
			game.Type("inputUsernameStep1_5", "demo");
			Shows(game, Text("ServerMessageUsernameTaken"));
			Assert.False(SocialManager.IsLoggedIn);
			Assert.Empty(game.Store.OAuthLinks);
		}

		[Theory]
		[InlineData("QR-DEMO", "demo")]
		[InlineData("QR-NONE", null)]
		public void TheScannedQrCodeLogsItsUserIn(string code, string user)
		{
			using var game = new Game();
			game.Launch();
			game.Click("qrButton");
			Player.Commands.Scan(code);
			// QR-DEMO logs demo in; QR-NONE matches no user and must leave the first login step up
			// with the invalid-code message.
			if (user != null)
			{
				Assert.True(InEditor(game));
				Assert.Equal(user, SocialManager.Instance.m_sUsername);
			}
			else
			{
				Shows(game, Text("MaskedMakerInvalidQr"));
				Assert.False(SocialManager.IsLoggedIn);
				Assert.True(Login.loginStep1.activeInHierarchy);
			}
		}

		/// <summary>
		/// Logs in as the class account class1 and waits for the student-picking screen instead of
		/// the editor; the tests below carry on from there.
		/// </summary>
		static void ClassLogin(Game game)
		{
			game.Type("existingUsernameInputStep1", "class1");
			game.Type("passwordStep1Input", "class123");
			game.Click("loginButtonStep1");
			Assert.True(game.RunUntil(() => Login.massLoginScreen.activeInHierarchy));
		}

		[Fact]
		public void AClassPicksAClassAndAStudentFromTheGrid()
		{
			using var game = new Game();
			// pupil2 joins class1 but in Class B, so the grid lists both pupils at first and
			// picking Class B in the popup narrows it to one child.
			game.Store.Users.Add(new User { Id = game.Store.NextId(), Name = "pupil2", PasswordHash = Store.Md5("x"), Group = "class1", ClassName = "Class B" });
			game.Launch();
			ClassLogin(game);
			Shows(game, "studentsGrid: #1 \"pupil1\"");
			Shows(game, "#2 \"pupil2\"");
			Player.Commands.Select("classesPopup", "Class B");
			Assert.True(game.RunUntil(() => Login.studentsGrid.transform.childCount == 1));
			Shows(game, "studentsGrid: #1 \"pupil2\"");
			// Clicking the grid entry logs that pupil in with a session of their own.
			game.Click("studentsGrid#1");
			Assert.True(InEditor(game));
			Assert.Equal("pupil2", SocialManager.Instance.m_sUsername);
			Assert.Single(game.Store.FindUser("pupil2").Sessions);
		}

		[Fact]
		public void AStudentIsAddedToTheClassOnceEveryFieldIsFilled()
		{
			using var game = new Game();
			game.Launch();
			ClassLogin(game);
			Shows(game, "studentsGrid: #1 \"pupil1\"");
			// With only a username filled in, the submit must not create the user; after a second
			// the password field's sprite must be red.
			game.Click("createStudentButton");
			PopupCreateAccount popup = Object.FindObjectOfType<PopupCreateAccount>();
			game.Type("usernameUIInput", "pupil9");
			game.Click("submitButton");
			game.RunUntil(() => false, 1f);
			Assert.Equal(Color.red, popup.passwordUIInput.GetComponentInChildren<UISprite>().color);
			Assert.Null(game.Store.FindUser("pupil9"));
			game.Type("nicknameUIInput", "Nina");
			game.Type("passwordUIInput", "nina123");
			// With every field filled in but a taken name, the server's refusal appears in an info
			// popup. After the popup is closed the name is changed, and the student joins the grid
			// as #2.
			game.Type("usernameUIInput", "pupil1");
			game.Click("submitButton");
			Shows(game, "\"" + Text("PopupTitle3") + "\" | \"" + Text("ServerMessageUsernameTaken") + "\""); // the taken name's popup says why
			game.Click("PopupInfo/buttonCenter");
			game.Type("usernameUIInput", "pupil9");
			game.Click("submitButton");
			Shows(game, "#2 \"pupil9\"");
			User pupil = game.Store.FindUser("pupil9");
			// The new student takes class1 as group and Class A as class, along with the typed
			// nickname and the MD5 of the typed password.
			Assert.Equal(("class1", "Class A", "Nina", Store.Md5("nina123")), (pupil.Group, pupil.ClassName, pupil.DisplayName, pupil.PasswordHash));
		}

		[Fact]
		public void AForgottenPasswordSendsTheLinkToTheUsersEmail()
		{
			using var game = new Game();
			game.Launch();
			// The reset needs only the name typed at the first step; the outbox must then hold
			// exactly one password_link message, sent to demo's address.
			game.Type("existingUsernameInputStep1", "demo");
			game.Click("ResetPassword");
			Shows(game, Text("PopupContent16"));
			Message mail = game.Store.Outbox.Single();
			Assert.Equal(("password_link", "demo@example.org"), (mail.Kind, mail.To));
		}

		[Theory]
		[InlineData("pupil1", "There is no e-mail address for this account")]
		[InlineData("nobody", "User nobody cannot be found")]
		public void AForgottenPasswordWithNoEmailToSendToShowsTheServersMessage(string user, string message)
		{
			using var game = new Game();
			game.Launch();
			// pupil1 has no e-mail and nobody does not exist; the server's own wording must appear
			// on screen and nothing may be mailed.
			game.Type("existingUsernameInputStep1", user);
			game.Click("ResetPassword");
			Shows(game, message);
			Assert.Empty(game.Store.Outbox);
		}

		/// <summary>
		/// Logs demo in and opens the change-password popup. It waits until UserSettings'
		/// newPasswordInput is the popup's own field, so the typed values land in the popup that is
		/// then submitted.
		/// </summary>
		static PopupUserPassword OpenPasswordPopup(Game game, string current, string next)
		{
			Assert.True(game.LogIn("demo", "demo123"));
			game.Click("ShowUserPasswordPopup", use: "Popups/PopupChangePassword");
			Assert.True(game.RunUntil(() => UserSettings.Instance.newPasswordInput == UserSettings.Instance.popupPassword.newPasswordInput));
			game.Type("currentPasswordInput", current);
			game.Type("newPasswordInput", next);
			game.Click("passwordSubmitButton");
			return UserSettings.Instance.popupPassword;
		}

		[Fact]
		public void AChangedPasswordIsStoredOnTheServerAndForAutoLogin()
		{
			using var game = new Game();
			game.Launch();
			PopupUserPassword popup = OpenPasswordPopup(game, "demo123", "newpass1");
			// The tick sprite confirms the change. The new hash must then be in the store, in the
			// client and in PlayerPrefs, where the next startup login reads it.
			Assert.True(game.RunUntil(() => popup.iconPasswordTick.enabled && popup.iconPasswordTick.spriteName == "MAK_LicenseTick"));
			Assert.Equal(Store.Md5("newpass1"), game.Store.FindUser("demo").PasswordHash);
			Assert.Equal(Store.Md5("newpass1"), SocialManager.Instance.m_sPassword);
			Assert.Equal(Store.Md5("newpass1"), PlayerPrefs.GetString("PasswordHash"));
		}

		[Theory]
		[InlineData("wrong", "newpass1", "PopupContent62")]
		[InlineData("demo123", "new", "PopupContent64")]
		[InlineData("demo123", "", "PopupContent63")]
		public void APasswordChangeIsRefusedBeforeItIsSent(string current, string next, string message)
		{
			using var game = new Game();
			game.Launch();
			// Rows: a wrong current password, a new one that is too short, and an empty one. Each
			// shows its message, and the stored hash must still be that of demo123.
			OpenPasswordPopup(game, current, next);
			Shows(game, Text(message));
			Assert.Equal(Store.Md5("demo123"), game.Store.FindUser("demo").PasswordHash);
		}

		[Fact]
		public void LoggingOutEndsTheSessionAndForgetsThePassword()
		{
			using var game = new Game();
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			// Logging out must remove the server session as well as the client token, and must
			// clear AutoLogin and the stored hash.
			game.Click("LogOut");
			Assert.True(game.RunUntil(() => Login.loginStep1.activeInHierarchy && game.Store.FindUser("demo").Sessions.Count == 0));
			Assert.False(SocialManager.IsLoggedIn);
			Assert.Equal("", SocialManager.Instance.m_sSessionToken);
			Assert.Equal((0, ""), (PlayerPrefs.GetInt("AutoLogin"), PlayerPrefs.GetString("PasswordHash")));
		}

		[Fact]
		public void AnExpiredSessionLogsOutAndSaysSo()
		{
			using var game = new Game();
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			// Clearing demo's sessions in the store makes the client's token unknown, so the next
			// request, opening My Designs, must end in the expired message and a logout.
			game.Store.FindUser("demo").Sessions.Clear();
			game.Click("User Settings/buttonMyDesigns");
			Shows(game, Text("PopupContent73"));
			Assert.True(game.RunUntil(() => Login.loginStep1.activeInHierarchy));
			Assert.False(SocialManager.IsLoggedIn);
			Assert.Equal(0, PlayerPrefs.GetInt("UserID"));
		}

		[Fact]
		public void ADesignMadeOfflineIsKeptLocallyAndSyncedOnceOnline()
		{
			using var game = new Game();
			game.Launch();
			Assert.True(game.LogIn("demo", "demo123"));
			game.Click("SwitchToEditor", "Button (Create)");
			Assert.True(game.RunUntil(() => ShapeManager.Instance.isEditorEnabled));
			game.AddCube();
			Assert.True(game.RunUntil(() => ShapeManager.Instance.dataShapes.Count == 1));
			string id = ShapeManager.Instance.GetDesign().globalUID; // (the user's new hero, made at login, is saved too)
			// The toggle forces offline mode. The two Escape taps, each followed by a short run,
			// leave the editor, after which the design file must appear on disk.
			game.Click("onlineToggle");
			Assert.True(SocialManager.Instance.forcedOfflineMode);
			Shows(game, Text("ConnectionStatusNotConnected"));
			foreach (KeyCode key in new[] { KeyCode.Escape, KeyCode.Escape })
			{
				EngineHost.TapKey(key);
				game.RunUntil(() => false, 0.2f);
			}
			// Offline saves are written under persistentDataPath in the 127 folder, as a .psv file
			// named by the design's globalUID.
			string designs = Path.Combine(Application.persistentDataPath, "127", "Designs");
			Assert.True(game.RunUntil(() => File.Exists(Path.Combine(designs, id + ".psv"))));
			// One more second must pass without an upload; after the toggle turns the game online
			// again, the design must reach the store within the longer limit of 15.
			game.RunUntil(() => false, 1f);
			Assert.DoesNotContain(game.Store.Designs, d => d.Id == id);
			game.Click("onlineToggle");
			Assert.True(game.RunUntil(() => game.Store.Designs.Any(d => d.Id == id), 15f));
		}

		[Fact]
		public void TheHttpOptOutTurnsTheServiceAddressToHttp()
		{
			using var game = new Game();
			game.Launch();
			SocialManager sm = SocialManager.Instance;
			// With https set, the service URL keeps https; once https_opt_out is 1, SetServerUrls
			// builds it from http, the server address and serviceUrl.
			sm.protocol = "https://";
			sm.SetServerUrls();
			Assert.StartsWith("https://", sm.m_sServiceUrl);
			PlayerPrefs.SetInt("https_opt_out", 1);
			sm.SetServerUrls();
			Assert.Equal("http://" + Player.Scenes.ServerAddress + "/" + sm.serviceUrl, sm.m_sServiceUrl);
		}

		[Fact]
		public void ProxyDetailsAreKeptOnlyWithAnAddressAndAPort()
		{
			using var game = new Game();
			game.Launch();
			game.Click("proxyEnabledToggle");
			game.Type("proxyAddressInput", "proxy.school.example");
			game.Type("proxyUsernameInput", "SCHOOL\\kid");
			game.Click("proxyApplyButton");
			Shows(game, Text("PopupContentMissingProxyInput"));
			Assert.False(PlayerPrefs.HasKey("proxyHost"));
			game.Type("proxyPortInput", "3128");
			game.Click("proxyApplyButton");
			Assert.Equal((1, "proxy.school.example", "3128", "SCHOOL", "kid"), (PlayerPrefs.GetInt("proxyEnabled"), PlayerPrefs.GetString("proxyHost"),
				PlayerPrefs.GetString("proxyPort"), PlayerPrefs.GetString("proxyDomain"), PlayerPrefs.GetString("proxyUsername")));
			Assert.False(SocialManager.Instance._useWWW);
		}
	}
}
