// Stand-in for the game's app server: accounts (login, group/QR/OAuth login, registration, profile, licence codes, follows, support mail).
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppServer
{
	internal partial class Actions
	{
		static readonly string[] ExportModules = { "Keychain", "Doodler", "Avatar", "Blocker", "ToyDesigner", "Gears" };

		void Account()
		{
			OnAnonymous("LoginUser", r =>
			{
				User u = S.FindUser(r["username"]);
				if (u == null)
					return Fail("User " + r["username"] + " cannot be found", "ServerMessageUserNotFound");
				bool ok = r["password"] == Store.Md5(r["token"] + u.PasswordHash);
				User group = r["groupUsername"] == "" ? null : S.FindUser(r["groupUsername"]);
				if (!ok && group != null && string.Equals(u.Group, group.Name, StringComparison.OrdinalIgnoreCase))
					ok = r["password"] == Store.Md5(r["token"] + group.PasswordHash);
				return ok ? LoginFields(u, r) : Fail("Password incorrect", "MMPasswordIncorrect");
			});
			OnAnonymous("CreateAccountWithUsername", r =>
			{
				string name = r["username"].Trim();
				if (name.Length < 2)
					return Fail("The username is too short", "PopupContent74");
				User group = null;
				if (r["groupUsername"] != "")
				{
					group = S.FindUser(r["groupUsername"]);
					if (group == null || r["password"] != Store.Md5(r["token"] + group.PasswordHash))
						return Fail("Password incorrect", "MMPasswordIncorrect");
				}
				User existing = S.FindUser(name);
				if (existing != null && group == null && existing.PasswordHash == Store.Md5(r["password"]))
					return With(LoginFields(existing, r), "creatingExistingUser", "t");
				if (existing != null)
					return Taken(name);
				string hash = Store.Md5(r["password"]);
				if (group != null)
					hash = r["newPasswordMd5"] == "" || r["newPasswordMd5"] == Store.Md5("") ? group.PasswordHash : r["newPasswordMd5"];
				User u = new User { Id = S.NextId(), Name = name, PasswordHash = hash, Language = r["language_code"] == "" ? "en-GB" : r["language_code"] };
				if (group != null)
				{
					u.Group = group.Name;
					u.DisplayName = r["nickname"];
					u.ClassName = r["categoryName"];
				}
				S.Users.Add(u);
				return LoginFields(u, r);
			});
			OnAnonymous("LoginWithQR", r =>
			{
				User u = r["qrString"] == "" ? null : S.Users.FirstOrDefault(x => x.QrCode == r["qrString"]);
				if (u == null)
					return Fail("Invalid QR code");
				Reply o = Ok();
				o["username"] = u.Name;
				o["password"] = u.PasswordHash;
				return o;
			});
			OnAnonymous("GoogleAuthPreLogin", r =>
			{
				OAuthGrant g = NewGrant("google");
				Reply o = Ok();
				o["url"] = r.BaseUrl + "oauth/google?uid_ref=" + g.Token;
				o["uid_ref"] = g.Token;
				return o;
			});
			OnAnonymous("SchoologyAuthPreLogin", r => With(Ok(), "request_token", NewGrant("schoology").Token));
			OnAnonymous("LoginWithGoogle", r => OAuthLogin(r, "google", r["uid_ref"]));
			OnAnonymous("LoginWithSchoology", r => OAuthLogin(r, "schoology", r["request_token"]));
			OnAnonymous("GoogleCreateAccount", r => OAuthCreate(r, "google", r["uid_ref"]));
			OnAnonymous("SchoologyCreateAccount", r => OAuthCreate(r, "schoology", r["request_token"]));
			OnAnonymous("LogoutUser", r =>
			{
				User u = S.FindUser(r["username"]);
				string session = u == null ? null : u.Sessions.FirstOrDefault(x => r["password"] == Store.Md5(r["token"] + x));
				if (session == null)
					return Fail("Not logged in");
				u.Sessions.Remove(session);
				return Ok();
			});
			OnAnonymous("SendForgetPasswordLink", r =>
			{
				User u = S.FindUser(r["username"]);
				if (u == null)
					return Fail("User " + r["username"] + " cannot be found");
				if (u.Email == "")
					return Fail("There is no e-mail address for this account");
				S.Outbox.Add(new Message { Kind = "password_link", UserId = u.Id, To = u.Email, Text = "Password reset link for " + u.Name });
				return Ok();
			});
			On("ChangePassword", r =>
			{
				if (r["newPassword"].Length < 6)
					return Fail("Password must be at least 6 characters long.");
				r.User.PasswordHash = Store.Md5(r["newPassword"]);
				return Ok();
			});
			On("SetUserInfo", SetUserInfo);
			On("SetUserPicture", r => { r.User.PictureUrl = r["PictureUrl"]; return Ok(); });
			On("SetLanguage", r => { r.User.Language = r["language_code"]; return Ok(); });
			OnOptional("GetUserInfo", r =>
			{
				User u = S.FindUser(r.Int("UserUID"));
				if (u == null)
					return Fail("User cannot be found");
				List<Design> designs = S.Designs.Where(d => d.OwnerId == u.Id && !d.Deleted && d.Type != 5 && CanSee(d, r.User)).ToList(); // as the galleries, without the hero
				var level = LevelOf(u.Points);
				Reply o = Ok();
				o["UserUID"] = Str(u.Id);
				o["UserName"] = u.Name;
				o["Description"] = u.Description;
				o["Location"] = u.Location;
				o["AccountCreationDate"] = Date(u.Created);
				o["PictureUrl"] = UserPicture(u);
				o["LevelNum"] = Str(level.Level);
				o["LevelName"] = level.Title;
				o["MedalCount"] = Str(Medals(u));
				o["Designs"] = designs.Count;
				o["Likes"] = designs.Sum(d => d.Likes.Count);
				o["Views"] = designs.Sum(d => d.Views);
				o["Comments"] = designs.Sum(CommentCount);
				o["Downloads"] = S.Designs.Count(d => !d.Deleted && d.OwnerId != u.Id && designs.Any(x => x.Id == d.ParentId));
				o["Followers"] = Str(Followers(u));
				o["IsFollowedByMe"] = Bit(r.User != null && r.User.Following.Contains(u.Id));
				return o;
			});
			On("SetCategory", r =>
			{
				LicenceCode code = S.FindCode(r.User.CodeId);
				if (code == null || !code.Categories.Any(c => c.Id == r.Int("CategoryUID")))
					return Fail("This category is not part of your licence");
				r.User.CategoryId = r.Int("CategoryUID");
				return CategoryReply(r.User);
			});
			// The licence server is not rebuilt: every code is refused (the client shows its cross), so only a test's own call gives a user a school licence.
			On("VerifyCode", r => Fail("This licence key is not valid"));
			On("FollowUser", r => Follow(r, true));
			On("UnfollowUser", r => Follow(r, false));
			// Purchases are never verified here (billing stays unpaid), so the client cannot grant itself an export licence.
			On("SetExportFlag", r => Fail("The purchase could not be verified."));
			OnAnonymous("GetShouldCensor", r => With(Ok(), "censor", false));
			On("EmailUserQuestion", r => Mail(r, r.Flag("feedback") ? "feedback" : "question", r["email_address"], r["question"]));
			OnAnonymous("EmailExceptionDetails", r => Mail(r, "exception", "", r["condition"] + "\n" + r["stack_trace"]));
			OnAnonymous("EmailCrashReport", r => Mail(r, "crash", "", r["output_data"]));
			On("SendSchoolDetails", r => Mail(r, "school_details", r["contact_email"], r["contact_name"] + " / " + r["school_name"]));
		}

		Reply Mail(Req r, string kind, string to, string text)
		{
			S.Outbox.Add(new Message { Kind = kind, UserId = r.User?.Id ?? r.Int("user_id"), To = to, Text = text });
			return Ok();
		}

		/// <summary>A failure the client shows in its sign-in popup: the text, and the key of its text in the client's language file.</summary>
		static Reply Fail(string msg, string msgKey) { return With(Fail(msg), "msgKey", msgKey); }

		/// <summary>An OAuth sign-in the user did not approve (Schoology's reply also says so in its own field).</summary>
		static Reply NotApproved(string provider)
		{
			Reply o = Fail("Sign-in was not approved", "ServerMessageSignInNotApproved");
			return provider == "schoology" ? With(o, "schoology_error", "not approved") : o;
		}

		Reply Taken(string name)
		{
			Reply o = Fail("An account with selected username already exists in the database", "ServerMessageUsernameTaken");
			o["requested_username"] = name;
			o["suggested_username"] = FreeName(name);
			return o;
		}

		string FreeName(string name)
		{
			int n = 1;
			while (S.FindUser(name + n) != null)
				n++;
			return name + n;
		}

		Reply SetUserInfo(Req r)
		{
			User u = r.User;
			if (r["newPassword"] != "")
				u.PasswordHash = Store.Md5(r["newPassword"]);
			switch (r["option"])
			{
				case "1":
					if (r["DisplayName"] != "")
						u.DisplayName = r["DisplayName"];
					LicenceCode code = S.FindCode(u.CodeId);
					if (code == null)
						return Fail("A valid licence key is needed first");
					if (code.Categories.Any(c => c.Id == r.Int("CategoryUID")))
						u.CategoryId = r.Int("CategoryUID");
					Reply o = CategoryReply(u);
					Reply competition = ValidCompetition(u);
					if (competition != null)
						o["ValidCompetition"] = competition;
					return o;
				case "2":
					u.Email = r["Email"];
					if (r["schoolName"] != "")
						u.SchoolName = r["schoolName"];
					return Ok();
				case "3":
					u.Description = r["Description"];
					return Ok();
				default:
					if (r["DisplayName"] != "")
						u.DisplayName = r["DisplayName"];
					u.Description = r["Description"];
					return Ok();
			}
		}

		Reply Follow(Req r, bool follow)
		{
			User target = S.FindUser(r.Int("UserUID"));
			if (target == null || target == r.User)
				return Fail("User cannot be followed");
			if (follow)
				r.User.Following.Add(target.Id);
			else
				r.User.Following.Remove(target.Id);
			return With(Ok(), "UserUID", Str(target.Id));
		}

		(int Sharing, int Viewing) Policies(User u)
		{
			LicenceCode code = S.FindCode(u.CodeId);
			return code == null ? (u.SharingPolicy, u.ViewingPolicy) : (code.SharingPolicy, code.ViewingPolicy);
		}

		Reply CategoryReply(User u)
		{
			Reply o = Ok();
			o["CategoryUID"] = Str(u.CategoryId);
			o["SharingPolicy"] = Str(Policies(u).Sharing);
			o["ViewingPolicy"] = Str(Policies(u).Viewing);
			return o;
		}

		static List<Reply> CategoryRecords(LicenceCode code)
		{
			return code.Categories.Select(c => new Reply { ["CategoryUID"] = Str(c.Id), ["CategoryName"] = c.Name }).ToList();
		}

		Design Hero(User u) { return S.Designs.Where(d => d.OwnerId == u.Id && !d.Deleted && d.Type == 5).OrderByDescending(d => d.Modified).FirstOrDefault(); }

		/// <summary>The user's picture: one that was set, else the cover thumbnail of their hero design.</summary>
		string UserPicture(User u)
		{
			if (u == null)
				return "";
			Design hero = Hero(u);
			return u.PictureUrl != "" ? u.PictureUrl : hero != null && hero.HasCover ? "covers/" + hero.Id + "_thumb.jpg" : "";
		}

		OAuthGrant NewGrant(string provider)
		{
			OAuthGrant g = new OAuthGrant { Provider = provider, Token = Guid.NewGuid().ToString("N") };
			S.Grants.Add(g);
			return g;
		}

		OAuthGrant ApprovedGrant(string provider, string token)
		{
			OAuthGrant g = S.Grants.FirstOrDefault(x => x.Provider == provider && x.Token == token && token != "");
			if (g != null && g.Approved && g.Account == "")
				g.Account = provider + "-" + token.Substring(0, Math.Min(8, token.Length));
			return g != null && g.Approved ? g : null;
		}

		Reply OAuthLogin(Req r, string provider, string token)
		{
			OAuthGrant g = ApprovedGrant(provider, token);
			if (g == null)
				return NotApproved(provider);
			if (S.OAuthLinks.TryGetValue(provider + ":" + g.Account, out int id) && S.FindUser(id) != null)
				return LoginFields(S.FindUser(id), r);
			Reply o = new Reply { ["result"] = 0 };
			o["user_name_suggestion"] = S.FindUser(g.Account) == null ? g.Account : FreeName(g.Account);
			return o;
		}

		Reply OAuthCreate(Req r, string provider, string token)
		{
			OAuthGrant g = ApprovedGrant(provider, token);
			string name = r["username"].Trim();
			if (g == null)
				return NotApproved(provider);
			if (name.Length < 2)
				return Fail("The username is too short", "PopupContent74");
			if (S.FindUser(name) != null)
				return Taken(name);
			User u = new User { Id = S.NextId(), Name = name, PasswordHash = Store.Md5(token), Language = r["language"] == "" ? "en-GB" : r["language"] };
			S.Users.Add(u);
			S.OAuthLinks[provider + ":" + g.Account] = u.Id;
			return LoginFields(u, r);
		}

		Reply PackRecord(Pack p, User viewer, bool withMeshes)
		{
			Reply o = new Reply
			{
				["category"] = "_" + p.Id, ["name"] = p.Name, ["cost"] = Str(p.Cost), ["text_position"] = Str(p.TextPosition),
				["description"] = p.Description, ["image_updated_at"] = Date(p.ImageUpdated), ["order_by"] = Str(p.OrderBy)
			};
			if (withMeshes)
				o["meshes"] = new Reply { ["meshes"] = S.Meshes.Where(m => m.Category == "_" + p.Id).Select(m => MeshRecord(m, viewer)).ToList() };
			return o;
		}

		Reply ValidCompetition(User u)
		{
			List<Competition> open = S.Competitions.Where(c => c.End > DateTime.UtcNow).ToList();
			if (open.Count == 0)
				return null;
			Reply o = new Reply
			{
				["Competition"] = open.Select(c => new Reply
				{
					["id"] = Str(c.Id), ["title"] = c.Title, ["description"] = c.Description, ["email_tips"] = c.Tips, ["email_subject"] = c.Subject,
					["email_subject_extended"] = c.SubjectExtended, ["email_jury"] = c.Jury, ["email_prize"] = c.Prize,
					["terms_and_conditions"] = c.Terms, ["email_title"] = c.EmailTitle, ["language"] = c.Language, ["end_time"] = Date(c.End)
				}).ToList()
			};
			List<Submission> mine = S.Submissions.Where(s => s.UserId == u.Id && open.Any(c => c.Id == s.CompetitionId)).ToList();
			if (mine.Count > 0)
				o["CurrentUserSubmission"] = mine.Select(s => new Reply { ["id"] = Str(s.Id), ["design_id"] = s.DesignId, ["description"] = s.Description }).ToList();
			return o;
		}

		/// <summary>Starts a session and answers every field the client reads after a login or an account creation.</summary>
		Reply LoginFields(User u, Req r)
		{
			string session = Guid.NewGuid().ToString("N");
			u.Sessions.Add(session);
			if (u.Sessions.Count > 5)
				u.Sessions.RemoveAt(0);
			if (r["version"] != "")
				u.AppVersion = r["version"];
			Reply o = Ok();
			o["UserUID"] = Str(u.Id);
			o["UserName"] = u.Name;
			o["Email"] = u.Email;
			o["SessionToken"] = session;
			o["PictureUrl"] = UserPicture(u);
			o["Description"] = u.Description;
			o["Location"] = u.Location;
			o["AccountCreationDate"] = Date(u.Created);
			o["hasCreatedDesign"] = u.HasCreatedDesign ? 1 : 0;
			if (u.HasUsedFinishProcess)
				o["HasUsedFinishProcess"] = "t";
			o["language_code"] = u.Language;
			foreach (string module in ExportModules)
				o["CanExport" + module] = TF(u.Exports.Contains(module));
			o["SharingPolicy"] = Str(Policies(u).Sharing);
			o["ViewingPolicy"] = Str(Policies(u).Viewing);
			LicenceCode code = S.FindCode(u.CodeId);
			o["UnlockCode"] = code == null ? null : Str(code.Id);
			if (code != null)
			{
				o["CodeDescription"] = code.Description;
				o["CodeCategory"] = Str(u.CategoryId);
				o["Categories"] = CategoryRecords(code);
			}
			if (u.IsTeacher)
				o["isTeacher"] = "t";
			o["level_info"] = LevelInfo(u);
			o["tokens"] = u.Tokens;
			o["has_seen_level_up"] = TF(u.SeenLevelUp);
			if (NoUnlocksLeft(u, 0))
				o["noUnlocksLeft"] = "t";
			if (NoUnlocksLeft(u, 1))
				o["noVoxelUnlocksLeft"] = "t";
			if (NoUnlocksLeft(u, 2))
				o["noHeroUnlocksLeft"] = "t";
			if (u.CurrentDrawer != null)
				o["current_drawer"] = u.CurrentDrawer;
			if (u.CurrentDrawerVoxel != null)
				o["current_drawer_voxel"] = u.CurrentDrawerVoxel;
			string[] packKeys = { "currentShapeCategories", "currentVoxelCategories", "currentHeroCategories" };
			for (int type = 0; type < 3; type++)
			{
				List<Reply> packs = S.Packs.Where(p => p.Type == type).OrderBy(p => p.OrderBy).Select(p => PackRecord(p, u, false)).ToList();
				if (packs.Count > 0)
					o[packKeys[type]] = packs;
			}
			string[] reserved = { "_imported", "_drawn", "_shape_library", "_mine", "_offline" };
			string[] myTags = S.Meshes.Where(m => m.OwnerId == u.Id && m.Category.StartsWith("_") && !reserved.Contains(m.Category) && !S.Packs.Any(p => "_" + p.Id == m.Category))
				.Select(m => m.Category).Distinct().ToArray();
			if (myTags.Length > 0)
				o["myShapeTags"] = myTags;
			o["next_challenge_unlock"] = Date(u.NextChallengeUnlock);
			Design hero = Hero(u);
			if (hero != null)
			{
				o["heroUID"] = hero.Id;
				o["heroUpdatedAt"] = Date(hero.Modified);
			}
			else
				o["newToHeroes"] = "t";
			Reply competition = ValidCompetition(u);
			if (competition != null)
				o["ValidCompetition"] = competition;
			List<User> members = S.Users.Where(x => string.Equals(x.Group, u.Name, StringComparison.OrdinalIgnoreCase)).ToList();
			if (members.Count > 0)
				o["UserInfos"] = members.Select(m => new Reply
				{
					["UserUID"] = Str(m.Id), ["UserName"] = m.Name, ["PictureUrl"] = UserPicture(m), ["Level"] = Str(LevelOf(m.Points).Level),
					["NumDesigns"] = Str(S.Designs.Count(d => d.OwnerId == m.Id && !d.Deleted)), ["CategoryName"] = m.ClassName
				}).ToList();
			return o;
		}
	}
}
