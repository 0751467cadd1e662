// Stand-in for the game's app server: points, levels, tokens, tutorials, challenges, competitions and in-app notifications.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppServer
{
	internal partial class Actions
	{
		const int PointsPerCompletion = 10, TokensPerLevel = 5;

		void Progress()
		{
			On("AwardPoints", r =>
			{
				User u = r.User;
				string completion = r["completionName"];
				int points = r.Has("pointsValue") ? r.Int("pointsValue") : PointsPerCompletion;
				if (completion == "used_finish_process")
					u.HasUsedFinishProcess = true;
				var before = LevelOf(u.Points);
				u.Points = Math.Max(0, u.Points + points);
				var after = LevelOf(u.Points);
				int tokens = Math.Max(0, after.Level - before.Level) * TokensPerLevel;
				u.Tokens += tokens;
				Reply o = Ok();
				if (!r.Flag("silent"))
					o["new_points_info"] = new Reply
					{
						["points_added"] = points, ["current_points"] = u.Points, ["level_end"] = Str(after.End), ["points_required"] = Str(after.End - after.Start),
						["level"] = Str(after.Level), ["title"] = after.Title, ["tokens"] = tokens
					};
				if (completion == "challenge")
					o["challengeReward"] = "t";
				return o;
			});
			On("AwardTokens", r =>
			{
				int balance = r.User.Tokens + r.Int("tokens");
				if (balance < 0)
					return Fail("You don't have enough tokens");
				r.User.Tokens = balance;
				return With(Ok(), "tokens", balance);
			});
			On("UserHasSeenLevelUp", r => { r.User.SeenLevelUp = true; return Ok(); });
			On("UserCompletedTutorial", r =>
			{
				if (!r.User.Tutorials.Contains(r["tutorialName"]))
					r.User.Tutorials.Add(r["tutorialName"]);
				return Ok();
			});
			On("GetUsersActiveChallenges", r => With(Ok(), "challenges", Challenges(r.User, false)));
			On("GetUsersCompletedChallenges", r => With(Ok(), "challenges", Challenges(r.User, true)));
			On("UpdateUserChallenge", r =>
			{
				User u = r.User;
				Challenge c = S.Challenges.FirstOrDefault(x => x.Id == r.Int("challengeId"));
				if (c == null)
					return Fail("The challenge cannot be found");
				if (!u.Challenges.TryGetValue(c.Id, out UserChallenge uc))
					u.Challenges[c.Id] = uc = new UserChallenge();
				// The game sends this beside the design's first save, which may arrive after it: SaveDesign then marks the design.
				Design d = S.FindDesign(r["designId"]);
				if (r["designId"] != "" && (d == null || d.OwnerId == u.Id))
				{
					uc.DesignId = r["designId"];
					if (d != null)
						d.ChallengeId = c.Id;
				}
				if (uc.Status != "complete")
					uc.Status = r["status"] == "" ? "started" : r["status"];
				if (uc.Status == "complete" && u.NextChallengeUnlock < DateTime.UtcNow)
					u.NextChallengeUnlock = DateTime.UtcNow.AddHours(24);
				return Ok();
			});
			On("SubmitDesignToCompetition", r =>
			{
				User u = r.User;
				Competition c = S.Competitions.FirstOrDefault(x => x.Id == r.Int("competition_id") && x.End > DateTime.UtcNow);
				Design d = S.FindDesign(r["design_id"]);
				if (c == null)
					return Fail("This competition is closed");
				if (d == null || d.OwnerId != u.Id)
					return Fail("The design cannot be found");
				Submission existing = S.Submissions.FirstOrDefault(s => s.CompetitionId == c.Id && s.UserId == u.Id);
				Reply o = Ok();
				if (existing != null && existing.DesignId == d.Id)
				{
					existing.Description = r["description"];
					existing.AgeGroup = r["age_group"];
					o["updated"] = "t";
					o["submission_id"] = Str(existing.Id);
					o["description"] = existing.Description;
					return o;
				}
				// The client names the entry it replaces by its design, or (once asked) by the submission's id.
				if (existing != null && r["id_to_replace"] != Str(existing.Id) && r["id_to_replace"] != existing.DesignId)
				{
					o = new Reply { ["result"] = 0 };
					o["ExistingSubmissionId"] = Str(existing.Id);
					o["ExistingSubmissionName"] = S.Designs.FirstOrDefault(x => x.Id == existing.DesignId)?.Title ?? "";
					return o;
				}
				if (existing != null)
					S.Submissions.Remove(existing);
				Submission s = new Submission { Id = S.NextId(), CompetitionId = c.Id, UserId = u.Id, DesignId = d.Id, Description = r["description"], AgeGroup = r["age_group"] };
				S.Submissions.Add(s);
				o["submission_id"] = Str(s.Id);
				o["description"] = s.Description;
				return o;
			});
			On("FetchCompetitionEntryDescription", r =>
			{
				Submission s = S.Submissions.Where(x => x.DesignId == r["design_id"]).OrderByDescending(x => x.CompetitionId == r.Int("competition_id")).FirstOrDefault();
				if (s == null)
					return Fail("This design has no competition entry");
				Reply o = Ok();
				o["design_id"] = s.DesignId;
				o["description"] = s.Description;
				Competition c = S.Competitions.FirstOrDefault(x => x.Id == s.CompetitionId);
				if (s.Status != "" && c != null)
					o["hall_of_fame_array"] = new Reply { ["teacher_email_title"] = c.Title, ["judges_comment"] = s.JudgesComment };
				return o;
			});
			On("GetUserNotifications", r =>
			{
				List<Reply> list = S.Notifications.Where(n => n.UserId == r.User.Id && !n.Closed).Select(n => new Reply
				{
					["id"] = Str(n.Id), ["type_of"] = n.Type, ["image_url"] = n.ImageUrl, ["text"] = n.Text, ["text_argument"] = n.TextArgument,
					["design_id"] = n.DesignId, ["message"] = n.Message, ["message_argument"] = n.MessageArgument, ["message_argument_2"] = n.MessageArgument2,
					["tokens"] = Str(n.Tokens), ["is_localized"] = TF(n.Localized)
				}).ToList();
				return With(Ok(), "Notifications", list);
			});
			On("NotificationShownToUser", r => NotificationFlag(r, n => n.Shown = true));
			On("CloseInAppNotification", r => NotificationFlag(r, n => n.Closed = true));
			OnAnonymous("AddNotificationForUser", r =>
			{
				if (S.FindUser(r.Int("user_id")) == null)
					return Fail("User cannot be found");
				Notification n = Notify(r.Int("user_id"), r["type_of"], r["text"], r["text_argument"], r["target_id"]);
				n.ImageUrl = r["icon_url"];
				n.Message = r["message"];
				n.MessageArgument = r["message_argument"];
				n.Localized = r.Flag("is_localized");
				return With(Ok(), "id", Str(n.Id));
			});
		}

		Notification Notify(int userId, string type, string text, string argument, string designId)
		{
			Notification n = new Notification { Id = S.NextId(), UserId = userId, Type = type, Text = text, TextArgument = argument ?? "", DesignId = designId ?? "" };
			S.Notifications.Add(n);
			return n;
		}

		Reply NotificationFlag(Req r, Action<Notification> change)
		{
			Notification n = S.Notifications.FirstOrDefault(x => x.Id == r.Int("notification_id") && x.UserId == r.User.Id);
			if (n == null)
				return Fail("The notification cannot be found");
			change(n);
			return Ok();
		}

		/// <summary>The user's unlocked challenges with the given completion; one more unlocks per 24 hours while fewer than four are active.</summary>
		List<Reply> Challenges(User u, bool completed)
		{
			string Status(Challenge c) { return u.Challenges.TryGetValue(c.Id, out UserChallenge uc) ? uc.Status : "assigned"; }
			List<Challenge> all = S.Challenges.OrderBy(c => c.Id).ToList();
			int active = all.Take(u.ChallengesUnlocked).Count(c => Status(c) != "complete");
			if (!completed && active < 4 && u.ChallengesUnlocked < all.Count && DateTime.UtcNow >= u.NextChallengeUnlock)
			{
				u.ChallengesUnlocked++;
				u.NextChallengeUnlock = DateTime.UtcNow.AddHours(24);
			}
			return all.Where((c, i) => i < u.ChallengesUnlocked || u.Challenges.ContainsKey(c.Id)).Where(c => (Status(c) == "complete") == completed).Select(c => new Reply
			{
				["id"] = Str(c.Id), ["title"] = c.Title, ["sub_title"] = c.SubTitle, ["description"] = c.Description, ["module"] = Str(c.Module),
				["reward_type"] = Str(c.RewardType), ["reward_value"] = c.RewardValue, ["status"] = Status(c),
				["design_id"] = u.Challenges.TryGetValue(c.Id, out UserChallenge uc) ? uc.DesignId : ""
			}).ToList();
		}
	}
}
