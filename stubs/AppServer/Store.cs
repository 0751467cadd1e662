// Stand-in for the game's app server: the in-memory store (users, designs, meshes, social data, queues), seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AppServer
{
	public class Tag { public string Text; public int UserId; public string Language = "en-GB"; }
	public class Category { public int Id; public string Name; }
	public class DrawerEntry { public int Id; public string MeshId; public string Kind = "shaper"; }
	public class UserChallenge { public string Status = "assigned"; public string DesignId = ""; }

	public class User
	{
		public int Id;
		public string Name;
		public string PasswordHash;
		public string Email = "", Description = "", Location = "", PictureUrl = "", DisplayName = "", SchoolName = "";
		public string Language = "en-GB", AppVersion = "";
		public DateTime Created = DateTime.UtcNow;
		public int Points, Tokens;
		public bool SeenLevelUp, HasCreatedDesign, HasUsedFinishProcess, IsTeacher;
		public int CodeId, CategoryId;
		public int SharingPolicy = 3, ViewingPolicy = 3;
		public HashSet<string> Exports = new HashSet<string>();
		public string QrCode = "";
		public string Group = "", ClassName = "";
		public HashSet<int> Following = new HashSet<int>();
		/// <summary>Open session tokens, newest last (a few devices may be logged in at once).</summary>
		public List<string> Sessions = new List<string>();
		public string CurrentDrawer, CurrentDrawerVoxel;
		public List<string> Tutorials = new List<string>();
		public HashSet<string> UnlockedMeshes = new HashSet<string>();
		public List<DrawerEntry> Drawer = new List<DrawerEntry>();
		public Dictionary<int, UserChallenge> Challenges = new Dictionary<int, UserChallenge>();
		public int ChallengesUnlocked = 4;
		public DateTime NextChallengeUnlock = DateTime.UtcNow;
	}

	public class Design
	{
		public string Id;
		public int OwnerId, Type, Cost, Views, SharingPolicy = -1;
		public string Title = "", Description = "", OtherData = "", Data, CameraData, AppVersion = "", ParentId = "", MeshesUsed = "";
		public string Language = "en-GB";
		public bool IsShared, IsCustomisable, HasCover, Deleted;
		public List<Tag> Tags = new List<Tag>();
		public DateTime Created = DateTime.UtcNow, Modified = DateTime.UtcNow;
		public HashSet<int> Likes = new HashSet<int>(), Favourites = new HashSet<int>();
		public int[] Colors;
	}

	public class Comment
	{
		public int Id, UserId, ParentId = -1;
		public string DesignId, Text, Language = "en-GB";
		public DateTime Date = DateTime.UtcNow;
		public Dictionary<int, int> Rates = new Dictionary<int, int>();
	}

	public class Photo { public int Id, UserId; public string DesignId; public bool Accepted; }

	public class Mesh
	{
		public string Id, Name = "", Description = "", Category = "", SourceLink = "", Language = "en-GB", Rarity = "Common";
		public int OwnerId = -1, Type = 1, Cost, ImportId;
		public bool IsPublic, Scaled;
		public List<Tag> Tags = new List<Tag>();
		public DateTime Modified = DateTime.UtcNow;
	}

	public class Pack
	{
		public int Id, Type, Cost, TextPosition, OrderBy;
		public string Name = "", Description = "";
		public DateTime ImageUpdated = DateTime.UtcNow;
	}

	public class Challenge
	{
		public int Id, Module, RewardType;
		public string Title = "", SubTitle = "", Description = "", RewardValue = "";
	}

	public class Competition
	{
		public int Id;
		public string Title = "", Description = "", Tips = "", Subject = "", SubjectExtended = "", Jury = "", Prize = "", Terms = "", EmailTitle = "", Language = "en-GB";
		public DateTime End;
	}

	public class Submission
	{
		public int Id, CompetitionId, UserId;
		public string DesignId, Description = "", AgeGroup = "", Status = "", JudgesComment = "";
	}

	public class LicenceCode
	{
		public int Id, SharingPolicy = 1, ViewingPolicy = 1;
		public string Code, Description = "";
		public List<Category> Categories = new List<Category>();
	}

	public class Notification
	{
		public int Id, UserId, Tokens;
		public string Type = "message", Text = "", TextArgument = "", DesignId = "", Message = "", MessageArgument = "", MessageArgument2 = "", ImageUrl = "";
		public bool Localized, Shown, Closed;
	}

	/// <summary>A queued job for the worker: kind is "render", "export", "babylon" or "import".</summary>
	public class WorkItem
	{
		public string Id, Kind, DesignId, Email = "", FileName = "", MeshId = "";
		public int UserId, Attempts;
		public string State = "pending";
		public DateTime ClaimedAt;
	}

	/// <summary>What the server would have e-mailed or filed (questions, reports, password links, exports).</summary>
	public class Message { public string Kind; public int UserId; public string To = ""; public string Text = ""; }

	public class OAuthGrant { public string Provider, Token, Account = ""; public bool Approved; }

	public class Store
	{
		public List<User> Users = new List<User>();
		public List<Design> Designs = new List<Design>();
		public List<Comment> Comments = new List<Comment>();
		public List<Photo> Photos = new List<Photo>();
		public List<Mesh> Meshes = new List<Mesh>();
		public List<Pack> Packs = new List<Pack>();
		public List<Challenge> Challenges = new List<Challenge>();
		public List<Competition> Competitions = new List<Competition>();
		public List<Submission> Submissions = new List<Submission>();
		public List<LicenceCode> Codes = new List<LicenceCode>();
		public List<Notification> Notifications = new List<Notification>();
		public List<WorkItem> Queue = new List<WorkItem>();
		public List<Message> Outbox = new List<Message>();
		public List<OAuthGrant> Grants = new List<OAuthGrant>();
		/// <summary>"provider:account" to user id.</summary>
		public Dictionary<string, int> OAuthLinks = new Dictionary<string, int>();
		/// <summary>Files served by GET, keyed by path without the leading slash (mesh data, covers, photos, uploads).</summary>
		public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
		/// <summary>Base64 mesh data of seeded meshes, keyed by mesh id; moved into Files on load.</summary>
		public Dictionary<string, string> MeshData = new Dictionary<string, string>();
		/// <summary>The deck variant's order options: each list (deckPrices, shipmentPrices, truckPrices, wheelPrices) names its items with their prices.</summary>
		public Dictionary<string, Dictionary<string, int>> BuyOptions = new Dictionary<string, Dictionary<string, int>>();
		public int LastId = 100;

		public static Store Load(string path)
		{
			JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
			Store store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), options);
			foreach (KeyValuePair<string, string> entry in store.MeshData)
				store.Files[MeshPath(entry.Key)] = Convert.FromBase64String(entry.Value);
			store.MeshData.Clear();
			return store;
		}

		public int NextId() { return ++LastId; }

		public User AddUser(string name, string password)
		{
			User user = new User { Id = NextId(), Name = name, PasswordHash = Md5(password) };
			Users.Add(user);
			return user;
		}

		/// <summary>By name, or by e-mail (the deck variant names its users by e-mail).</summary>
		public User FindUser(string name) { return Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase) || u.Email != "" && string.Equals(u.Email, name, StringComparison.OrdinalIgnoreCase)); }
		public User FindUser(int id) { return Users.FirstOrDefault(u => u.Id == id); }
		public Design FindDesign(string id) { return Designs.FirstOrDefault(d => d.Id == id && !d.Deleted); }
		public Mesh FindMesh(string id) { return Meshes.FirstOrDefault(m => m.Id == id); }
		public LicenceCode FindCode(int id) { return Codes.FirstOrDefault(c => c.Id == id); }
		/// <summary>The design's competition entry that was awarded (its status: winner, runner-up…), if any.</summary>
		public Submission FindPrizedEntry(string designId) { return Submissions.FirstOrDefault(s => s.DesignId == designId && s.Status != ""); }

		public static string MeshPath(string id) { return "stl/mesh/" + id.Substring(0, Math.Min(2, id.Length)) + "/" + id + ".msh"; }
		public static string StlPath(string id) { return "stl/" + id.Substring(0, Math.Min(2, id.Length)) + "/" + id + ".stl"; }

		/// <summary>Lower-case hex MD5 of the UTF-8 text, as the client hashes passwords and tokens.</summary>
		public static string Md5(string text)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)))
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}
}
