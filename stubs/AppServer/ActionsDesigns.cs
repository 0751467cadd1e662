// Stand-in for the game's app server: designs (save, delete, preview, data, owned list, gallery search, share, tags, purchase, deck order options, STL export).
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppServer
{
	internal partial class Actions
	{
		const string NoParent = "00000000-0000-0000-0000-000000000000";

		void Designs()
		{
			On("SaveDesign", r =>
			{
				User u = r.User;
				string id = r["DesignUID"];
				if (id == "")
					return Fail("The design has no id");
				Design d = S.Designs.FirstOrDefault(x => x.Id == id);
				if (d != null && d.OwnerId != u.Id)
					return Fail("This design belongs to another user");
				if (d == null)
				{
					d = new Design { Id = id, OwnerId = u.Id };
					S.Designs.Add(d);
				}
				d.Deleted = false;
				if (r.Has("ParentUID"))
					d.ParentId = r["ParentUID"] == NoParent ? "" : r["ParentUID"];
				d.Title = r["DisplayName"];
				d.Description = r["Description"];
				d.Cost = r.Int("Cost");
				d.Type = r.Int("Type");
				d.OtherData = r["OtherData"];
				d.MeshesUsed = r["MeshesUsed"];
				d.IsShared = r.Flag("IsShared");
				d.IsCustomisable = r.Flag("IsCustomisable");
				d.SharingPolicy = r.Int("SharingPolicy", -1);
				if (r.Has("Data"))
					d.Data = r["Data"];
				if (r.Has("CameraData"))
					d.CameraData = r["CameraData"];
				d.Tags.RemoveAll(t => t.UserId == u.Id);
				d.Tags.AddRange(Csv(r["Tags"]).Distinct().Select(t => new Tag { Text = t, UserId = u.Id, Language = u.Language }));
				d.Language = u.Language;
				d.AppVersion = u.AppVersion;
				d.Modified = DateTime.UtcNow;
				if (r.Has("Data") || !d.HasCover)
					Enqueue("render", d, u);
				if (d.IsShared)
					Enqueue("babylon", d, u);
				Reply o = Ok();
				o["DesignUID"] = d.Id;
				o["title"] = d.Title;
				return o;
			});
			On("DeleteLevel", r =>
			{
				Design d = S.FindDesign(r["LevelUID"]);
				if (d == null || d.OwnerId != r.User.Id)
					return With(Fail("The design cannot be found"), "LevelUID", r["LevelUID"]);
				d.Deleted = true;
				return With(Ok(), "LevelUID", d.Id);
			});
			OnOptional("PreviewDesign", r =>
			{
				Design d = S.FindDesign(r["DesignUID"]);
				bool worker = r.User == null && r.Flag("Force");
				if (d == null || (!worker && !CanSee(d, r.User)))
					return Fail("This design is not available");
				Reply o = DesignRecord(d, r.User, true);
				o["result"] = 1;
				return o;
			});
			OnOptional("GetDesignData", r =>
			{
				Design d = S.FindDesign(r["DesignUID"]);
				if (d == null || !CanSee(d, r.User))
					return Fail("This design is not available");
				Reply o = Ok();
				o["DesignUID"] = d.Id;
				o["encode"] = d.Data ?? "";
				o["OtherData"] = d.OtherData;
				o["CameraData"] = d.CameraData;
				o["AppVersion"] = d.AppVersion;
				return o;
			});
			On("GetOwnedDesigns", r =>
			{
				List<Reply> designs = S.Designs.Where(d => d.OwnerId == r.User.Id && !d.Deleted).Select(d => DesignRecord(d, r.User, false)).ToList();
				designs.ForEach(d => d.Remove("DesignPhotos")); // they come with GetAdditionalDesignInfo, which adds them to the owned design
				return With(Ok(), "designs", designs);
			});
			OnOptional("GetAdditionalDesignInfo", r =>
			{
				List<Reply> designs = Csv(r["designIds"]).Select(S.FindDesign).Where(d => d != null && CanSee(d, r.User)).Select(d => DesignRecord(d, r.User, false)).ToList();
				return With(Ok(), "designs", designs);
			});
			OnOptional("GetMatchingLevels", GetMatchingLevels);
			On("ShareDesign", r =>
			{
				Design d = S.FindDesign(r["LevelUID"]);
				if (d == null || d.OwnerId != r.User.Id)
					return With(Fail("The design cannot be found"), "LevelUID", r["LevelUID"]);
				d.IsShared = r.Flag("IsShared");
				if (d.IsShared)
					Enqueue("babylon", d, r.User);
				Reply o = Ok();
				o["LevelUID"] = d.Id;
				o["IsShared"] = d.IsShared ? "True" : "False";
				return o;
			});
			On("AddOrRemoveTags", r =>
			{
				Design d = S.FindDesign(r["DesignUID"]);
				if (d == null || !CanSee(d, r.User))
					return Fail("The design cannot be found");
				foreach (string text in Csv(r["Tags"]))
				{
					d.Tags.RemoveAll(t => t.UserId == r.User.Id && t.Text == text);
					if (r.Flag("Adding"))
						d.Tags.Add(new Tag { Text = text, UserId = r.User.Id, Language = r.User.Language });
				}
				return With(Ok(), "DesignUID", d.Id);
			});
			On("AddOrRemoveParentId", r =>
			{
				Design d = S.FindDesign(r["design_id"]);
				if (d == null || d.OwnerId != r.User.Id)
					return Fail("The design cannot be found");
				d.ParentId = r["parent_id"] == NoParent ? "" : r["parent_id"];
				return With(Ok(), "design_id", d.Id);
			});
			OnAnonymous("GetBuyOptions", r =>
			{
				Reply o = Ok();
				foreach (KeyValuePair<string, Dictionary<string, int>> list in S.BuyOptions)
					o[list.Key] = list.Value.Select(item => new Reply { ["name"] = item.Key, ["price"] = item.Value }).ToList();
				return o;
			});
			On("PurchaseDesign", r =>
			{
				User u = r.User;
				Design d = S.FindDesign(r["originalUID"]);
				if (d == null || !CanSee(d, u))
					return Fail("The design cannot be found");
				if (d.OwnerId == u.Id)
					return Fail("You already own this design");
				if (d.Cost < 0)
					return Fail("This design is not for sale");
				if (u.Tokens < d.Cost)
					return Fail("You don't have enough tokens");
				u.Tokens -= d.Cost;
				User seller = S.FindUser(d.OwnerId);
				if (seller != null)
					seller.Tokens += d.Cost;
				Design copy = new Design
				{
					Id = Guid.NewGuid().ToString(), OwnerId = u.Id, Title = d.Title, Description = d.Description, Type = d.Type,
					OtherData = d.OtherData, Data = d.Data, CameraData = d.CameraData, AppVersion = d.AppVersion, ParentId = d.Id,
					IsCustomisable = d.IsCustomisable, MeshesUsed = d.MeshesUsed, SharingPolicy = r.Int("SharingPolicy", -1), Language = d.Language, HasCover = d.HasCover,
					Tags = d.Tags.Select(t => new Tag { Text = t.Text, UserId = u.Id, Language = t.Language }).GroupBy(t => t.Text).Select(g => g.First()).ToList()
				};
				foreach (string suffix in new[] { ".jpg", "_thumb.jpg" })
					if (S.Files.TryGetValue("covers/" + d.Id + suffix, out byte[] cover))
						S.Files["covers/" + copy.Id + suffix] = cover;
				S.Designs.Add(copy);
				Reply o = Ok();
				o["originalUID"] = d.Id;
				o["newUID"] = copy.Id;
				return o;
			});
			On("UserEditingDesign", r => Ok());
			On("UserCreatedFirstDesign", r => { r.User.HasCreatedDesign = true; return Ok(); });
			On("UpdateModelColors", r =>
			{
				Design d = S.FindDesign(r["DesignUID"]);
				if (d == null || d.OwnerId != r.User.Id)
					return Fail("The design cannot be found");
				d.Colors = new[] { r.Int("ColorWheels"), r.Int("ColorBearings"), r.Int("ColorTrucks"), r.Int("ColorBushings"), r.Int("ColorBase") };
				return With(Ok(), "DesignUID", d.Id);
			});
			On("ExportDesignToSTL", r =>
			{
				Design d = S.FindDesign(r["DesignUID"]);
				if (d == null || !CanSee(d, r.User))
					return Fail("The design cannot be found");
				string module = d.Type switch { 1 => "Keychain", 2 => "Doodler", 3 => "Avatar", 4 => "Blocker", 6 => "ToyDesigner", 7 => "Gears", _ => null };
				if (module != null && !r.User.Exports.Contains(module))
					return Fail("STL export is not unlocked for this module");
				string email = r["ReceiverEmail"].Trim();
				if (!email.Contains('@'))
					return Fail("Please enter a valid e-mail address");
				Enqueue("export", d, r.User, email);
				Reply o = Ok();
				if (r["PurchaseToken"] != "")
					o["PurchaseToken"] = r["PurchaseToken"];
				return o;
			});
		}

		static int ScopeLevel(string scope) { return scope == "Class" ? 0 : scope == "School" ? 1 : 3; }

		/// <summary>Whether the owner's sharing policy and the asked scope let the viewer see a shared design.</summary>
		bool InScope(Design d, User viewer, int scope)
		{
			User owner = S.FindUser(d.OwnerId);
			if (owner == null || (viewer != null && viewer.Id == owner.Id))
				return true;
			int sharing = Math.Min(d.SharingPolicy >= 0 ? d.SharingPolicy : Policies(owner).Sharing, 3);
			bool sameCode = viewer != null && owner.CodeId != 0 && owner.CodeId == viewer.CodeId;
			bool sameClass = sameCode && owner.CategoryId == viewer.CategoryId;
			int level = Math.Min(sharing, scope);
			return level >= 3 || (level == 2 && viewer != null && viewer.CodeId != 0) || (level == 1 && sameCode) || (level == 0 && sameClass);
		}

		Reply GetMatchingLevels(Req r)
		{
			User v = r.User;
			IEnumerable<Design> q = S.Designs.Where(d => !d.Deleted);
			string keywords = r["Keywords"].Trim();
			if (keywords.StartsWith("_challenge") && int.TryParse(keywords.Substring(10), out int challenge))
			{
				q = q.Where(d => S.FindUser(d.OwnerId)?.Challenges.GetValueOrDefault(challenge)?.DesignId == d.Id);
				keywords = "";
			}
			else if (keywords.StartsWith("_cid") && int.TryParse(keywords.Substring(4), out int competition)) // a competition's current entries
			{
				q = q.Where(d => S.Submissions.Any(s => s.DesignId == d.Id && s.CompetitionId == competition));
				keywords = "";
			}
			bool mine = v != null && (r.Flag("MyDesigns") || r.Int("OwnerUID", -1) == v.Id);
			q = mine ? q.Where(d => d.OwnerId == v.Id) : q.Where(d => d.IsShared);
			if (r.Has("OwnerUID"))
				q = q.Where(d => d.OwnerId == r.Int("OwnerUID"));
			if (r.Has("Type"))
				q = q.Where(d => d.Type == r.Int("Type"));
			q = q.Where(d => d.Type != 5 || r.Int("Type") == 5);   // a user's hero is their profile's, not a gallery design
			if (r.Flag("IsFavorited"))
				q = q.Where(d => v != null && (d.Likes.Contains(v.Id) || d.Favourites.Contains(v.Id)));
			if (r.Flag("HallOfFame"))
				q = q.Where(d => S.FindPrizedEntry(d.Id) != null);
			if (r.Has("competitionId"))
				q = q.Where(d => S.Submissions.Any(s => s.DesignId == d.Id && s.CompetitionId == r.Int("competitionId")));
			int scope = Math.Min(ScopeLevel(r["Scope"]), v == null || v.CodeId == 0 ? 3 : Policies(v).Viewing);
			q = q.Where(d => InScope(d, v, scope));
			foreach (string word in keywords.Split(' ', StringSplitOptions.RemoveEmptyEntries))
				q = q.Where(d => Contains(d.Title, word) || Contains(d.Description, word) || d.Tags.Any(t => Contains(t.Text, word)) || Contains(S.FindUser(d.OwnerId)?.Name, word));
			Func<Design, object> key = r["OrderBy"] switch
			{
				"views" => d => d.Views,
				"likes" => d => d.Likes.Count,
				"dates" => d => d.Created,
				_ => d => HotScore(d)
			};
			List<Design> sorted = (r["ShowBy"] == "asc" ? q.OrderBy(key) : q.OrderByDescending(key)).ToList();
			int offset = Math.Max(0, r.Int("Offset")), limit = r.Int("Limit") > 0 ? r.Int("Limit") : 10;
			Reply o = Ok();
			o["designs"] = sorted.Skip(offset).Take(limit).Select(d => DesignRecord(d, v, false)).ToList();
			o["offset"] = offset;
			o["Date"] = Date(DateTime.UtcNow);
			return o;
		}

		static bool Contains(string text, string word) { return text != null && text.Contains(word, StringComparison.OrdinalIgnoreCase); }
	}
}
