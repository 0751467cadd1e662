// Stand-in for the game's app server: the worker ("product creator") queues for covers, STL exports, web-3D scenes and mesh imports.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppServer
{
	internal partial class Actions
	{
		const int DefaultMaxAttempts = 4;
		static readonly TimeSpan ClaimTimeout = TimeSpan.FromMinutes(10);

		/// <summary>Queues a job; a design keeps at most one open render or web-3D job.</summary>
		void Enqueue(string kind, Design d, User u, string email = "")
		{
			if (kind != "export" && S.Queue.Any(w => w.Kind == kind && w.DesignId == d.Id && (w.State == "pending" || w.State == "claimed")))
				return;
			S.Queue.Add(new WorkItem { Id = Guid.NewGuid().ToString(), Kind = kind, DesignId = d.Id, UserId = u.Id, Email = email });
		}

		List<WorkItem> Claim(Req r, string kind, int limit)
		{
			int max = r.Int("MaxAttempts", DefaultMaxAttempts);
			List<WorkItem> items = S.Queue.Where(w => w.Kind == kind && w.Attempts < max
				&& (w.State == "pending" || (w.State == "claimed" && DateTime.UtcNow - w.ClaimedAt > ClaimTimeout))
				&& (kind == "import" || S.FindDesign(w.DesignId) != null)).Take(limit).ToList();
			foreach (WorkItem w in items)
			{
				w.State = "claimed";
				w.ClaimedAt = DateTime.UtcNow;
				w.Attempts++;
			}
			return items;
		}

		Reply Claimed(List<WorkItem> items, string key, Func<WorkItem, Reply> record)
		{
			return items.Count == 0 ? new Reply { ["result"] = 0 } : new Reply { ["result"] = items.Count, [key] = items.Select(record).ToList() };
		}

		WorkItem Item(string kind, string id) { return S.Queue.FirstOrDefault(w => w.Kind == kind && w.Id == id); }

		/// <summary>A job the worker could not finish goes back to the queue until it has used up its attempts.</summary>
		Reply Release(string kind, string id)
		{
			WorkItem w = Item(kind, id);
			if (w == null)
				return Fail("The request cannot be found");
			if (w.State == "claimed")
				w.State = w.Attempts >= DefaultMaxAttempts ? "failed" : "pending";
			return Ok();
		}

		Reply Finish(string kind, string id, Action<WorkItem, Design> store)
		{
			WorkItem w = Item(kind, id);
			Design d = w == null ? null : S.Designs.FirstOrDefault(x => x.Id == w.DesignId);
			if (w == null || d == null)
				return Fail("The request cannot be found");
			store(w, d);
			w.State = "done";
			return Ok();
		}

		void Worker()
		{
			OnAnonymous("GetDesignsToRender", r => Claimed(Claim(r, "render", 1), "designs",
				w => new Reply { ["RequestUID"] = w.Id, ["DesignUID"] = w.DesignId, ["Frame"] = "0", ["IsCover"] = "t" }));
			OnAnonymous("GetDesignsToExport", r => Claimed(Claim(r, "export", 1), "designs",
				w => new Reply { ["RequestUID"] = w.Id, ["DesignUID"] = w.DesignId, ["IsShared"] = TF(S.FindDesign(w.DesignId)?.IsShared == true) }));
			OnAnonymous("GetDesignsToBabylonify", r => Claimed(Claim(r, "babylon", 1), "designs",
				w => new Reply { ["id"] = w.Id, ["design_id"] = w.DesignId }));
			OnAnonymous("GetMeshesToImport", r => Claimed(Claim(r, "import", Math.Max(1, r.Int("limit", 1))), "import_meshes",
				w => new Reply { ["id"] = w.Id, ["filename"] = w.FileName, ["user_id"] = Str(w.UserId) }));
			OnAnonymous("RefreshRenderRequest", r => Release("render", r["RequestUID"]));
			OnAnonymous("RefreshExportRequest", r => Release("export", r["RequestUID"]));
			OnAnonymous("RefreshBabylonRequest", r => Release("babylon", r["RequestUID"]));
			OnAnonymous("RefreshImportedMeshRequest", r =>
			{
				WorkItem w = Item("import", r["imported_mesh_id"]);
				if (w == null || !r.Flag("success"))
					return Release("import", r["imported_mesh_id"]);
				w.State = "done";
				Notify(w.UserId, "mesh_ready", "Your shape <arg> is ready", w.FileName, w.MeshId);
				return Ok();
			});
			OnAnonymous("SetDesignCover", r =>
			{
				byte[] snapshot = r.File("SnapshotData");
				if (snapshot == null || snapshot.Length == 0)
					return Fail("No snapshot was sent");
				return Finish("render", r["RequestUID"], (w, d) =>
				{
					S.Files["covers/" + d.Id + ".jpg"] = snapshot;
					S.Files["covers/" + d.Id + "_thumb.jpg"] = r.File("ThumbnailData") ?? snapshot;
					d.HasCover = true;
				});
			});
			OnAnonymous("SendExportedDesign", r =>
			{
				byte[] data = r.File("STLData");
				if (data == null || data.Length == 0)
					return Fail("No STL data was sent");
				return Finish("export", r["RequestUID"], (w, d) =>
				{
					S.Files[Store.StlPath(d.Id)] = data;
					S.Outbox.Add(new Message { Kind = "stl_export", UserId = w.UserId, To = w.Email, Text = d.Title + ": " + r.BaseUrl + Store.StlPath(d.Id) + (r.Flag("IsZip") ? " (zip)" : "") });
				});
			});
			OnAnonymous("SendBabylonDesign", r =>
			{
				byte[] data = r.File("data");
				if (data == null || data.Length == 0)
					return Fail("No scene data was sent");
				return Finish("babylon", r["RequestUID"], (w, d) =>
				{
					S.Files["babylon/" + d.Id + "/scene.babylon"] = data;
					if (r.Has("albedo") && r.Has("reflectivity"))
					{
						S.Files["babylon/" + d.Id + "/albedo.png"] = r.File("albedo");
						S.Files["babylon/" + d.Id + "/reflectivity.png"] = r.File("reflectivity");
					}
				});
			});
			OnAnonymous("GetGeneratorData", r =>
			{
				string[][] generators = { new[] { "image", "render" }, new[] { "stl", "export" }, new[] { "babylon", "babylon" }, new[] { "mesh", "import" } };
				return With(Ok(), "servers", generators.Select(g =>
				{
					int queued = S.Queue.Count(w => w.Kind == g[1] && w.State == "pending");
					return new Reply { ["type"] = g[0], ["status"] = queued > 0 ? "busy" : "idle", ["queued"] = Str(queued) };
				}).ToList());
			});
			OnAnonymous("GetTestMeshId", r =>
			{
				Mesh m = S.Meshes.Where(x => x.Type == r.Int("type") && S.Files.ContainsKey(Store.MeshPath(x.Id))).OrderBy(x => x.Id, StringComparer.Ordinal).Skip(Math.Max(0, r.Int("offset"))).FirstOrDefault();
				if (m == null)
					return Fail("There are no more meshes of this type");
				Reply o = Ok();
				o["MeshUID"] = m.Id;
				o["MeshName"] = m.Name;
				o["encode"] = Convert.ToBase64String(S.Files[Store.MeshPath(m.Id)]);
				o["LargePictureUrl"] = S.Files.ContainsKey("meshes/" + m.Id + "_lrg.jpg") ? "meshes/" + m.Id + "_lrg.jpg" : "";
				return o;
			});
			OnAnonymous("DeleteMeshIfNotUsed", r =>
			{
				Mesh m = S.FindMesh(r["MeshUID"]);
				if (m == null)
					return Fail("The shape cannot be found");
				if (UseCount(m) > 0)
					return Fail("The shape is in use");
				S.Meshes.Remove(m);
				foreach (string path in new[] { Store.MeshPath(m.Id), "meshes/" + m.Id + ".jpg", "meshes/" + m.Id + "_lrg.jpg" })
					S.Files.Remove(path);
				return With(Ok(), "MeshUID", m.Id);
			});
		}
	}
}
