// Stand-in for the game's app server: meshes (add/edit, drawers, categories, shape packs, search, unlocks, lucky dip, sync, STL uploads).
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppServer
{
	internal partial class Actions
	{
		static readonly Random Dice = new Random();

		/// <summary>Pack type (0 shaper, 1 voxel, 2 hero) a mesh type belongs to.</summary>
		static int Kind(int meshType) { return meshType == 3 ? 1 : meshType >= 99 ? 2 : 0; }

		bool NoUnlocksLeft(User u, int kind)
		{
			List<Mesh> shop = S.Meshes.Where(m => m.Cost > 0 && m.IsPublic && Kind(m.Type) == kind).ToList();
			return shop.Count > 0 && shop.All(m => Unlocked(m, u));
		}

		bool Visible(Mesh m, User u) { return m.IsPublic || (u != null && (m.OwnerId == u.Id || u.Drawer.Any(e => e.MeshId == m.Id))); }

		Reply Meshes(IEnumerable<Mesh> meshes, User u) { return With(Ok(), "meshes", meshes.Select(m => MeshRecord(m, u)).ToList()); }

		void Meshes()
		{
			On("GetMeshInfoOnLogin", r =>
			{
				User u = r.User;
				DateTime since = DateTime.TryParse(r["sinceDate"], out DateTime d) ? d.ToUniversalTime() : DateTime.MinValue;
				// The hero editor's parts (every public one; the priced ones show locked) and the shapes of the user's current drawers come with the user's own meshes;
				// another's shape the user may use comes even when unchanged since the last login, as the device locks it until this list says so.
				IEnumerable<Mesh> mine = S.Meshes.Where(m => (m.OwnerId == u.Id || u.Drawer.Any(e => e.MeshId == m.Id) || u.UnlockedMeshes.Contains(m.Id) || (Kind(m.Type) == 2 && m.IsPublic)
					|| (Visible(m, u) && m.Category == (Kind(m.Type) == 1 ? u.CurrentDrawerVoxel : u.CurrentDrawer))) && (m.Modified >= since || m.OwnerId != u.Id && Unlocked(m, u)));
				List<string> owned = S.Meshes.Where(m => m.OwnerId == u.Id).Select(m => m.Id).ToList();
				owned.Sort();
				return With(Meshes(mine, u), "OwnedMeshesHash", Store.Md5(string.Join(",", owned)));
			});
			On("GetMeshInfoForCategory", r => Category(r, 0));
			On("GetMeshInfoForVoxelCategory", r => Category(r, 1));
			On("GetMeshInfoForHeroCategory", r => Category(r, 2));
			On("GetShapePacks", r =>
			{
				int type = r.Int("pack_type");
				return With(Ok(), "shapePacks", S.Packs.Where(p => p.Type == type).OrderBy(p => p.OrderBy).Select(p => PackRecord(p, r.User, true)).ToList());
			});
			OnOptional("GetMatchingMeshes", r =>
			{
				User u = r.User;
				int type = r.Int("Type", -1);
				IEnumerable<Mesh> q = r.Int("Owned") == 1 && u != null ? S.Meshes.Where(m => m.OwnerId == u.Id) : S.Meshes.Where(m => Visible(m, u));
				q = q.Where(m => type == -1 ? Kind(m.Type) == 0 : type >= 99 ? Kind(m.Type) == 2 : m.Type == type);
				foreach (string word in r["Keywords"].Split(' ', StringSplitOptions.RemoveEmptyEntries))
					q = q.Where(m => Contains(m.Name, word) || Contains(m.Description, word) || m.Tags.Any(t => Contains(t.Text, word)));
				int limit = r.Int("Limit") > 0 ? r.Int("Limit") : 20;
				return With(Meshes(q.Skip(Math.Max(0, r.Int("Offset"))).Take(limit), u), "searchTerms", r["Keywords"]);
			});
			On("GetBasicMeshInfo", r => Meshes(Csv(r["meshIds"]).Select(S.FindMesh).Where(m => m != null), r.User));
			OnOptional("GetMeshData", r =>
			{
				Mesh m = S.FindMesh(r["MeshUID"]);
				if (m == null || !S.Files.TryGetValue(Store.MeshPath(m.Id), out byte[] data))
					return Fail("The shape cannot be found");
				Reply o = MeshRecord(m, r.User);
				o["result"] = 1;
				o["encode"] = Convert.ToBase64String(data);
				return o;
			});
			OnAnonymous("GetMissingMeshes", r =>
			{
				List<string> ids = Csv(r["MeshIDs"]);
				List<Mesh> found = ids.Select(S.FindMesh).Where(m => m != null).ToList();
				Reply o = Meshes(found, null);
				o["DesignUID"] = r["DesignUID"];
				string[] missing = ids.Where(id => found.All(m => m.Id != id)).ToArray();
				if (missing.Length > 0)
					o["missingMeshes"] = missing;
				return o;
			});
			On("GetMeshesToSync", r =>
			{
				string[] missing = Csv(r["MeshIDs"]).Where(id => S.FindMesh(id) == null).ToArray();
				return missing.Length > 0 ? With(Ok(), "MissingMeshesOnServer", missing) : Ok();
			});
			On("GetMeshForLuckyDip", r =>
			{
				User u = r.User;
				int kind = r.Flag("isVoxelMesh") ? 1 : r.Flag("isHeroMesh") ? 2 : 0;
				Mesh m;
				if (r["forcedMeshId"] != "")
				{
					// A forced mesh is a challenge reward: only one of this user's challenges can give it.
					m = S.FindMesh(r["forcedMeshId"]);
					if (!S.Challenges.Any(c => c.RewardType == 2 && c.RewardValue == r["forcedMeshId"] && u.Challenges.ContainsKey(c.Id)))
						return Fail("This shape is not a reward of your challenges");
				}
				else
				{
					if (u.Tokens < 1)
						return Fail("You don't have enough tokens");
					List<Mesh> locked = S.Meshes.Where(x => x.Cost > 0 && x.IsPublic && Kind(x.Type) == kind && !Unlocked(x, u)).ToList();
					m = locked.Count == 0 ? null : locked[Dice.Next(locked.Count)];
					if (m != null)
						u.Tokens--;
				}
				if (m == null)
					return With(Fail("There are no shapes left to win"), "noUnlocksLeft", "t");
				u.UnlockedMeshes.Add(m.Id);
				Reply o = Meshes(new[] { m }, u);
				o["rarity"] = m.Rarity;
				if (NoUnlocksLeft(u, kind))
					o["noUnlocksLeft"] = "t";
				return o;
			});
			On("UnlockShapes", r =>
			{
				User u = r.User;
				List<Mesh> meshes = Csv(r["meshIds"]).Select(S.FindMesh).Where(m => m != null && !Unlocked(m, u)).ToList();
				// The stored price: the pack's, where the client buys a pack (all its locked shapes, at its price), else the shapes' own.
				Pack pack = S.Packs.FirstOrDefault(p => p.Cost == r.Int("cost") && meshes.All(m => m.Category == "_" + p.Id)
					&& S.Meshes.Count(m => m.Category == "_" + p.Id && !Unlocked(m, u)) == meshes.Count);
				int cost = pack != null ? pack.Cost : meshes.Sum(m => m.Cost);
				if (meshes.Count == 0)
					return Fail("Nothing to unlock");
				if (u.Tokens < cost)
					return Fail("You don't have enough tokens");
				u.Tokens -= cost;
				u.UnlockedMeshes.UnionWith(meshes.Select(m => m.Id));
				return With(Ok(), "tokens", u.Tokens);
			});
			OnOptional("AddMesh", AddMesh);
			On("EditMesh", r =>
			{
				Mesh m = S.FindMesh(r["MeshUID"]);
				if (m == null || m.OwnerId != r.User.Id)
					return Fail("The shape cannot be found");
				m.Name = r["DisplayName"];
				m.SourceLink = r["source_link"];
				if (r.Has("cost"))
					m.Cost = Math.Max(0, r.Int("cost"));
				if (r.Has("description"))
					m.Description = r["description"];
				if (r.Has("update_language"))
					m.Language = r.User.Language;
				if (r.Has("Data"))
					S.Files[Store.MeshPath(m.Id)] = Convert.FromBase64String(r["Data"]);
				SetTags(m, r.User.Id, Csv(r["Tags"]), true);
				m.Modified = DateTime.UtcNow;
				return With(Ok(), "MeshUID", m.Id);
			});
			OnOptional("EditMeshIcons", r =>
			{
				Mesh m = S.FindMesh(r["mesh_id"]);
				if (m == null || (r.User == null ? m.ImportId == 0 : m.OwnerId != r.User.Id))
					return Fail("The shape cannot be found");
				if (r.Has("image_data"))
					S.Files["meshes/" + m.Id + ".jpg"] = r.File("image_data");
				if (r.Has("large_image_data"))
					S.Files["meshes/" + m.Id + "_lrg.jpg"] = r.File("large_image_data");
				if (r.Has("mesh_data"))
					S.Files[Store.MeshPath(m.Id)] = Convert.FromBase64String(r["mesh_data"]);
				m.Modified = DateTime.UtcNow;
				Reply o = With(Ok(), "MeshUID", m.Id);
				o["mesh_id"] = m.Id;
				return o;
			});
			On("UpdateMeshInfo", r =>
			{
				Mesh m = S.FindMesh(r["meshId"]);
				if (m == null || m.OwnerId != r.User.Id)
					return Fail("The shape cannot be found");
				if (r["title"] != "")
					m.Name = r["title"];
				if (r["description"] != "")
					m.Description = r["description"];
				m.Modified = DateTime.UtcNow;
				return With(Ok(), "MeshUID", m.Id);
			});
			On("AddMeshToDrawer", r =>
			{
				Mesh m = S.FindMesh(r["MeshUID"]);
				if (m == null || !Visible(m, r.User))
					return Fail("The shape cannot be found");
				string kind = r.Flag("IsVoxel") ? "voxel" : r.Flag("IsToyDesigner") ? "toy" : Kind(m.Type) == 2 ? "hero" : "shaper";
				if (!r.User.Drawer.Any(e => e.MeshId == m.Id && e.Kind == kind))
					r.User.Drawer.Add(new DrawerEntry { Id = S.NextId(), MeshId = m.Id, Kind = kind });
				return With(Ok(), "MeshUID", m.Id);
			});
			On("RemoveMeshFromDrawer", r =>
			{
				string kind = r.Flag("IsToyDesigner") ? "toy" : null;
				r.User.Drawer.RemoveAll(e => e.MeshId == r["MeshUID"] && (kind == null ? e.Kind != "toy" : e.Kind == kind));
				Mesh m = S.FindMesh(r["MeshUID"]);
				if (m != null && m.OwnerId == r.User.Id && m.Category == "_drawn" && kind == null)
					m.Category = "";
				return With(Ok(), "MeshUID", r["MeshUID"]);
			});
			On("AddOrRemoveMeshTags", r =>
			{
				Mesh m = S.FindMesh(r["MeshUID"]);
				if (m == null || !Visible(m, r.User))
					return Fail("The shape cannot be found");
				SetTags(m, r.User.Id, Csv(r["Tags"]), r.Flag("adding"));
				return With(Ok(), "MeshUID", m.Id);
			});
			On("MakeMeshesPublic", r =>
			{
				foreach (Mesh m in Csv(r["MeshIDs"]).Select(S.FindMesh).Where(m => m != null && m.OwnerId == r.User.Id))
					m.IsPublic = true;
				return With(Ok(), "MeshIDs", r["MeshIDs"]);
			});
			On("UploadMeshForValidation", r =>
			{
				byte[] data = r.File("stl_data");
				if (data == null || data.Length == 0)
					return Fail("No file was sent");
				if (data.Length > 20 * 1024 * 1024)
					return Fail("The file is larger than 20 MB");
				WorkItem item = new WorkItem { Id = Str(S.NextId()), Kind = "import", UserId = r.User.Id, FileName = SafeName(r["filename"]) };
				S.Queue.Add(item);
				S.Files["stl/import/" + item.Id + "/" + item.FileName] = data;
				return With(Ok(), "import_id", item.Id);
			});
		}

		static string SafeName(string name)
		{
			string safe = new string((name ?? "").Where(c => char.IsLetterOrDigit(c) || c == '.' || c == '_' || c == '-').ToArray());
			return safe == "" ? "mesh.stl" : safe;
		}

		/// <summary>Adds (or removes) this user's tags; a tag starting with "_" also files the mesh under that category, unless the
		/// worker sends it (an imported mesh is filed when its owner completes it).</summary>
		static void SetTags(Mesh m, int userId, List<string> tags, bool adding, bool file = true)
		{
			foreach (string text in tags)
			{
				m.Tags.RemoveAll(t => t.UserId == userId && t.Text == text);
				if (adding)
					m.Tags.Add(new Tag { Text = text, UserId = userId });
				if (adding && file && text.StartsWith("_") && m.OwnerId == userId)
					m.Category = text;
			}
		}

		Reply Category(Req r, int kind)
		{
			User u = r.User;
			string category = r["category"];
			IEnumerable<Mesh> q = S.Meshes.Where(m => Kind(m.Type) == kind && Visible(m, u));
			q = category == "_mine" ? q.Where(m => m.OwnerId == u.Id)
				: category == "_shape_library" ? q.Where(m => u.Drawer.Any(e => e.MeshId == m.Id) || m.Category == category)
				: q.Where(m => m.Category == category && (category != "_drawn" || m.OwnerId == u.Id));
			if (kind == 0 && !r.Has("shapeExplorer"))
				u.CurrentDrawer = category;
			else if (kind == 1 && !r.Has("shapeExplorer"))
				u.CurrentDrawerVoxel = category;
			Reply o = Ok();
			o["meshesFound"] = new Reply { ["meshes"] = q.Select(m => MeshRecord(m, u)).ToList() };
			o["category"] = category;
			if (r.Has("shapeExplorer"))
				o["shapeExplorer"] = "1";
			return o;
		}

		Reply AddMesh(Req r)
		{
			string id = r["MeshUID"];
			WorkItem import = r.Has("ImportMeshID") ? S.Queue.FirstOrDefault(w => w.Kind == "import" && w.Id == r["ImportMeshID"]) : null;
			User owner = import != null ? S.FindUser(import.UserId) : r.User;
			if (owner == null)
				return r.User == null ? Expired() : Fail("The shape has no owner");
			if (id == "" || !r.Has("Data"))
				return Fail("The shape has no id or data");
			Mesh m = S.FindMesh(id);
			if (m != null && m.OwnerId != owner.Id)
				return Fail("This shape belongs to another user");
			if (m == null)
			{
				m = new Mesh { Id = id, OwnerId = owner.Id };
				S.Meshes.Add(m);
			}
			string name = r["DisplayName"];
			if (r.Flag("EnsureUniqueName"))
			{
				string baseName = name;
				for (int n = 2; S.Meshes.Any(x => x != m && x.OwnerId == owner.Id && x.Name == name); n++)
					name = baseName + " (" + n + ")";
			}
			m.Name = name;
			m.Description = r["Description"];
			m.Cost = Math.Max(0, r.Int("cost"));
			m.IsPublic = r.Flag("IsPublic");
			m.Type = r.Int("MeshType", 1);
			m.Scaled = r.Has("has_been_scaled");
			m.Language = owner.Language;
			m.Modified = DateTime.UtcNow;
			if (m.Category == "" && Kind(m.Type) == 1)
				m.Category = "_mine"; // a captured block shape is in its maker's "_mine" drawer, as the app files it
			else if (m.Category == "" && m.Type == 0 && r.Flag("IsInDrawer"))
				m.Category = "_drawn"; // and a drawn shape in its "_drawn" one, until it's taken out of the drawer
			SetTags(m, owner.Id, Csv(r["Tags"]), true, import == null);
			S.Files[Store.MeshPath(id)] = Convert.FromBase64String(r["Data"]);
			if (r.Has("ImageData"))
				S.Files["meshes/" + id + ".jpg"] = r.File("ImageData");
			if (r.Has("LargeImageData"))
				S.Files["meshes/" + id + "_lrg.jpg"] = r.File("LargeImageData");
			if (import != null)
			{
				m.ImportId = int.Parse(import.Id);
				import.MeshId = id;
			}
			string[] kinds = { r.Flag("IsInDrawer") ? "shaper" : null, r.Flag("IsInToyDesignerDrawer") ? "toy" : null, r.Flag("IsInVoxelDrawer") ? "voxel" : null };
			foreach (string kind in kinds.Where(k => k != null && !owner.Drawer.Any(e => e.MeshId == id && e.Kind == k)))
				owner.Drawer.Add(new DrawerEntry { Id = S.NextId(), MeshId = id, Kind = kind });
			return With(Ok(), "MeshUID", id);
		}
	}
}
