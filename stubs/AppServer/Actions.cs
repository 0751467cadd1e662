// Stand-in for the game's app server: method dispatch, session check, file GETs and the reply records shared by the actions.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text;

namespace AppServer
{
	internal partial class Actions
	{
		sealed class Handler { public Func<Req, Reply> Run; public bool Anonymous, Optional; }

		readonly Store S;
		readonly Dictionary<string, Handler> handlers = new Dictionary<string, Handler>();

		public Actions(Store store)
		{
			S = store;
			Account();
			Designs();
			Social();
			Meshes();
			Progress();
			Worker();
		}

		/// <summary>An action that needs a logged-in user.</summary>
		void On(string name, Func<Req, Reply> run) { handlers[name] = new Handler { Run = run }; }
		/// <summary>An action that works logged out and knows the user when credentials come with it.</summary>
		void OnOptional(string name, Func<Req, Reply> run) { handlers[name] = new Handler { Run = run, Optional = true }; }
		/// <summary>An action with no session (login, worker and anonymous calls).</summary>
		void OnAnonymous(string name, Func<Req, Reply> run) { handlers[name] = new Handler { Run = run, Anonymous = true }; }

		public Reply Handle(Req r)
		{
			string method = r["method"];
			if (!handlers.TryGetValue(method, out Handler handler))
				return Fail("Unknown method " + method);
			if (!handler.Anonymous)
			{
				string name = r["username"], password = r["password"];
				if (name != "" && password != "")
				{
					User user = S.FindUser(name);
					if (user == null || SessionOf(user, r) == null)
						return Expired();
					r.User = user;
				}
				if (r.User == null && !handler.Optional)
					return Expired();
			}
			return handler.Run(r);
		}

		/// <summary>Bytes for a GET of a kept file or an OAuth approval page; null when there is none.</summary>
		public byte[] Get(string path, NameValueCollection query)
		{
			if (S.Files.TryGetValue(path, out byte[] data))
				return data;
			if (path.StartsWith("videos/") && path.EndsWith(".mp4")) // a help video: a small placeholder stands for each
				return Encoding.UTF8.GetBytes("placeholder video " + path.Substring(7));
			if (S.Competitions.Any(c => path == "competitions/get_small_banner/" + c.Id + ".jpg") // a competition's banner, a pack's picture, or a seeded design's cover: a blank 1 x 1 PNG stands for each
				|| S.Packs.Any(p => path == "shape_packs/get_small_image/" + p.Id + ".jpg")
				|| S.Designs.Any(d => d.HasCover && (path == "covers/" + d.Id + ".jpg" || path == "covers/" + d.Id + "_thumb.jpg")))
				return Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mP4//8/AAX+Av4zEpUUAAAAAElFTkSuQmCC");
			string token = path == "soauth.php" ? query["oauth_token"] : path == "oauth/google" ? query["uid_ref"] : null;
			OAuthGrant grant = token == null ? null : S.Grants.FirstOrDefault(g => g.Token == token);
			if (grant == null)
				return null;
			grant.Approved = true;
			grant.Account = query["account"] ?? grant.Account;
			return Encoding.UTF8.GetBytes("<html><body>Signed in as " + grant.Account + ". You can return to the app.</body></html>");
		}

		/// <summary>The user's session the request's password names, either as is or as MD5(token + session).</summary>
		static string SessionOf(User user, Req r)
		{
			return user.Sessions.FirstOrDefault(s => r["password"] == s || r["password"] == Store.Md5(r["token"] + s));
		}

		static Reply Ok() { return new Reply { ["result"] = 1 }; }
		static Reply Fail(string msg) { return new Reply { ["result"] = 0, ["msg"] = msg }; }
		static Reply Expired() { return new Reply { ["result"] = -1, ["msg"] = "Your session has expired. Please log in again." }; }
		static Reply With(Reply reply, string key, object value) { reply[key] = value; return reply; }

		static string Date(DateTime d) { return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture); }
		static string TF(bool b) { return b ? "t" : "f"; }
		static string Bit(bool b) { return b ? "1" : "0"; }
		static string Str(int i) { return i.ToString(CultureInfo.InvariantCulture); }
		static List<string> Csv(string s) { return s.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList(); }

		int Followers(User u) { return S.Users.Count(x => x.Following.Contains(u.Id)); }
		int CommentCount(Design d) { return S.Comments.Count(c => c.DesignId == d.Id); }
		static DateTime HotScore(Design d) { return d.Created.AddHours(6 * d.Likes.Count + 3 * d.Favourites.Count + d.Views); }

		bool CanSee(Design d, User viewer) { return d.IsShared || (viewer != null && viewer.Id == d.OwnerId); }

		Reply TagRecord(Tag t) { return new Reply { ["TagText"] = t.Text, ["user_id"] = Str(t.UserId), ["language_code"] = t.Language }; }

		Reply PhotoRecord(Photo p)
		{
			return new Reply
			{
				["DesignPhotoUID"] = Str(p.Id), ["UserUID"] = Str(p.UserId), ["IsAccepted"] = TF(p.Accepted),
				["PhotoUrl"] = "photos/" + p.Id + ".jpg", ["ThumbnailUrl"] = "photos/" + p.Id + "_thumb.jpg"
			};
		}

		IEnumerable<Photo> VisiblePhotos(Design d, User viewer)
		{
			return S.Photos.Where(p => p.DesignId == d.Id && (p.Accepted || (viewer != null && (viewer.Id == d.OwnerId || viewer.Id == p.UserId))));
		}

		/// <summary>A design as the gallery, preview and owned-design replies list it; Data and CameraData only when asked.</summary>
		Reply DesignRecord(Design d, User viewer, bool withData)
		{
			User owner = S.FindUser(d.OwnerId);
			Reply o = new Reply
			{
				["DesignUID"] = d.Id, ["DisplayName"] = d.Title, ["Description"] = d.Description, ["Type"] = Str(d.Type),
				["OtherData"] = d.OtherData, ["AppVersion"] = d.AppVersion, ["language_code"] = d.Language,
				["OwnerUID"] = Str(d.OwnerId), ["OwnerName"] = owner?.Name ?? "", ["OwnerPictureUrl"] = UserPicture(owner),
				["PictureUrl"] = d.HasCover ? "covers/" + d.Id + ".jpg" : "", ["ThumbnailUrl"] = d.HasCover ? "covers/" + d.Id + "_thumb.jpg" : "",
				["CreationDate"] = Date(d.Created), ["ModificationDate"] = Date(d.Modified),
				["IsShared"] = TF(d.IsShared), ["IsCustomisable"] = TF(d.IsCustomisable),
				["IsLikedByMe"] = Bit(viewer != null && d.Likes.Contains(viewer.Id)), ["IsFavorited"] = Bit(viewer != null && d.Favourites.Contains(viewer.Id)),
				["Likes"] = Str(d.Likes.Count), ["ViewCount"] = Str(d.Views), ["Comments"] = Str(CommentCount(d)), ["cost"] = Str(d.Cost),
				["ParentUID"] = d.ParentId, ["hot_score"] = Date(HotScore(d)),
				["follower_count"] = Str(owner == null ? 0 : Followers(owner)), ["following"] = Bit(viewer != null && viewer.Following.Contains(d.OwnerId)),
				["DesignTags"] = d.Tags.Select(TagRecord).ToList(),
				["DesignPhotos"] = VisiblePhotos(d, viewer).Select(PhotoRecord).ToList()
			};
			if (d.ParentId != "")
			{
				Design parent = S.Designs.FirstOrDefault(x => x.Id == d.ParentId);
				User parentOwner = parent == null ? null : S.FindUser(parent.OwnerId);
				o["ParentDisplayName"] = parent?.Title ?? "";
				o["ParentOwnerUID"] = Str(parent?.OwnerId ?? 0);
				o["ParentOwnerName"] = parentOwner?.Name ?? "";
				o["ParentLanguageCode"] = parent?.Language ?? "";
			}
			Submission prized = S.FindPrizedEntry(d.Id);
			if (prized != null)
				o["winner_status"] = prized.Status;
			if (d.Colors != null && d.Colors.Length == 5)
			{
				string[] names = { "ColorWheels", "ColorBearings", "ColorTrucks", "ColorBushings", "ColorBase" };
				for (int i = 0; i < 5; i++)
					o[names[i]] = d.Colors[i];
			}
			if (withData)
			{
				o["Data"] = d.Data ?? "";
				if (d.CameraData != null)
					o["CameraData"] = d.CameraData;
			}
			return o;
		}

		bool Unlocked(Mesh m, User viewer) { return m.Cost == 0 || (viewer != null && (m.OwnerId == viewer.Id || viewer.UnlockedMeshes.Contains(m.Id))); }

		int UseCount(Mesh m)
		{
			return S.Designs.Count(d => !d.Deleted && Csv(d.MeshesUsed).Contains(m.Id)) + S.Users.Sum(u => u.Drawer.Count(e => e.MeshId == m.Id));
		}

		/// <summary>A mesh as the mesh-info replies list it, with the viewer's drawer ids, unlock state and tags.</summary>
		Reply MeshRecord(Mesh m, User viewer)
		{
			string Drawer(string kind) { return viewer?.Drawer.FirstOrDefault(e => e.MeshId == m.Id && e.Kind == kind)?.Id.ToString(CultureInfo.InvariantCulture); }
			// A shape of the user's current drawer is numbered by its place there, counted from the end (the client sorts a drawer
			// from the highest id), so the drawer keeps the order its category lists at every login.
			List<Mesh> drawer = viewer != null && Kind(m.Type) == 0 && m.Category == viewer.CurrentDrawer ? S.Meshes.Where(x => Kind(x.Type) == 0 && x.Category == m.Category).ToList() : null;
			User owner = S.FindUser(m.OwnerId);
			string picture = "meshes/" + m.Id + ".jpg", large = "meshes/" + m.Id + "_lrg.jpg";
			return new Reply
			{
				["MeshUID"] = m.Id, ["DisplayName"] = m.Name, ["description"] = m.Description, ["type"] = Str(m.Type), ["cost"] = Str(m.Cost),
				["rarity"] = m.Rarity, ["unlocked"] = TF(Unlocked(m, viewer)), ["IsPublic"] = TF(m.IsPublic),
				["OwnerUID"] = Str(m.OwnerId), ["OwnerName"] = owner?.Name ?? "", ["UseCount"] = Str(UseCount(m)),
				["ModificationDate"] = Date(m.Modified), ["source_link"] = m.SourceLink, ["category"] = m.Category, ["language_code"] = m.Language,
				["picture_url"] = S.Files.ContainsKey(picture) ? picture : "", ["large_picture_url"] = S.Files.ContainsKey(large) ? large : "",
				["has_been_scaled"] = TF(m.Scaled),
				["MyTags"] = m.Tags.Where(t => viewer != null && t.UserId == viewer.Id).Select(TagRecord).ToList(),
				["PopularTags"] = m.Tags.Where(t => viewer == null || t.UserId != viewer.Id).GroupBy(t => t.Text).OrderByDescending(g => g.Count()).Take(5).Select(g => TagRecord(g.First())).ToList(),
				["md_id"] = drawer != null ? Str(drawer.Count - drawer.IndexOf(m)) : Drawer("shaper"), ["vmd_id"] = Drawer("voxel"), ["hmd_id"] = Drawer("hero")
			};
		}

		/// <summary>Level from points: level 1 spans 0-100 and each next level is 50 points longer.</summary>
		static (int Level, int Start, int End, string Title) LevelOf(int points)
		{
			string[] titles = { "Beginner", "Apprentice", "Tinkerer", "Maker", "Builder", "Inventor", "Engineer", "Master" };
			int level = 1, start = 0, size = 100;
			while (points >= start + size)
			{
				start += size;
				size += 50;
				level++;
			}
			return (level, start, start + size, titles[Math.Min(level, titles.Length) - 1]);
		}

		int Medals(User u) { return u.Challenges.Values.Count(c => c.Status == "complete"); }

		Reply LevelInfo(User u)
		{
			var l = LevelOf(u.Points);
			return new Reply
			{
				["tokens"] = Str(u.Tokens), ["level"] = Str(l.Level), ["current_points"] = Str(u.Points), ["level_end"] = Str(l.End),
				["points_required"] = Str(l.End - l.Start), ["title"] = l.Title, ["medals"] = Str(Medals(u))
			};
		}
	}
}
