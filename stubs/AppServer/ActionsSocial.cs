// Stand-in for the game's app server: likes, favourites, views, comments, design photos, shared pictures and abuse reports.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppServer
{
	internal partial class Actions
	{
		void Social()
		{
			On("LikeDesign", r => Mark(r, d =>
			{
				if (d.Likes.Add(r.User.Id) && d.OwnerId != r.User.Id)
					Notify(d.OwnerId, "liked", "<arg> liked your design", r.User.Name, d.Id);
			}));
			On("UnlikeDesign", r => Mark(r, d => d.Likes.Remove(r.User.Id)));
			On("FavoriteDesign", r => Mark(r, d => d.Favourites.Add(r.User.Id)));
			On("UnfavoriteDesign", r => Mark(r, d => d.Favourites.Remove(r.User.Id)));
			OnAnonymous("IncrementViewCount", r =>
			{
				Design d = S.FindDesign(r["DesignUID"]);
				if (d == null)
					return Fail("The design cannot be found");
				d.Views++;
				return With(Ok(), "DesignUID", d.Id);
			});
			On("AddComment", r =>
			{
				Design d = S.FindDesign(r["DesignUID"]);
				if (d == null || !CanSee(d, r.User))
					return Fail("The design cannot be found");
				if (r["Text"].Trim() == "")
					return Fail("The comment is empty");
				Comment c = new Comment { Id = S.NextId(), DesignId = d.Id, UserId = r.User.Id, Text = r["Text"], Language = r.User.Language };
				if (r.Has("parent_id"))
					c.ParentId = r.Int("parent_id", -1);
				S.Comments.Add(c);
				if (d.OwnerId != r.User.Id)
					Notify(d.OwnerId, "comment", "<arg> commented on your design", r.User.Name, d.Id);
				int latest = r.Int("LatestID");
				return CommentsReply(d, r.User, S.Comments.Where(x => x.DesignId == d.Id && x.Id > latest));
			});
			OnOptional("GetComments", r =>
			{
				Design d = S.FindDesign(r["DesignUID"]);
				if (d == null || !CanSee(d, r.User))
					return Fail("The design cannot be found");
				List<string> known = Csv(r["existing_ids"]);
				int limit = r.Int("Limit") > 0 ? r.Int("Limit") : 10;
				IEnumerable<Comment> list = S.Comments.Where(c => c.DesignId == d.Id && !known.Contains(Str(c.Id)))
					.OrderByDescending(c => c.Rates.Values.Count(v => v > 0)).ThenByDescending(c => c.Date).Take(limit);
				return CommentsReply(d, r.User, list);
			});
			On("UpdateComment", r =>
			{
				Comment c = S.Comments.FirstOrDefault(x => x.Id == r.Int("comment_id"));
				if (c == null || c.UserId != r.User.Id)
					return With(Fail("The comment cannot be changed"), "comment_id", r["comment_id"]);
				c.Text = r["updated_text"];
				Reply o = Ok();
				o["comment_id"] = Str(c.Id);
				o["updated_text"] = c.Text;
				o["design_id"] = c.DesignId;
				return o;
			});
			On("DeleteComment", r =>
			{
				Comment c = S.Comments.FirstOrDefault(x => x.Id == r.Int("comment_id"));
				Design d = c == null ? null : S.FindDesign(c.DesignId);
				// A reply goes with its comment: the comment's author deletes it, and anyone an orphaned one (the client does both).
				Comment parent = c == null || c.ParentId <= 0 ? null : S.Comments.FirstOrDefault(x => x.Id == c.ParentId);
				bool reply = c != null && c.ParentId > 0 && (parent == null || parent.UserId == r.User.Id);
				if (c == null || (c.UserId != r.User.Id && d?.OwnerId != r.User.Id && !reply))
					return With(Fail("The comment cannot be deleted"), "comment_id", r["comment_id"]);
				S.Comments.Remove(c); // the client deletes the replies itself
				Reply o = Ok();
				o["comment_id"] = Str(c.Id);
				o["design_uid"] = c.DesignId;
				return o;
			});
			On("RateComment", r =>
			{
				Comment c = S.Comments.FirstOrDefault(x => x.Id == r.Int("CommentUID") && x.DesignId == r["DesignUID"]);
				if (c == null)
					return Fail("The comment cannot be found");
				int rate = Math.Sign(r.Int("MyRate"));
				if (rate == 0)
					c.Rates.Remove(r.User.Id);
				else
					c.Rates[r.User.Id] = rate;
				Reply o = Ok();
				o["DesignUID"] = c.DesignId;
				o["CommentUID"] = Str(c.Id);
				return o;
			});
			On("AddDesignPhoto", r =>
			{
				Design d = S.FindDesign(r["DesignUID"]);
				byte[] data = r.File("PhotoData");
				if (d == null || !CanSee(d, r.User))
					return Fail("The design cannot be found");
				if (data == null || data.Length == 0)
					return Fail("No photo was sent");
				Photo p = new Photo { Id = S.NextId(), DesignId = d.Id, UserId = r.User.Id, Accepted = d.OwnerId == r.User.Id };
				S.Photos.Add(p);
				S.Files["photos/" + p.Id + ".jpg"] = data;
				S.Files["photos/" + p.Id + "_thumb.jpg"] = r.File("ThumbnailData") ?? data;
				Reply o = PhotoRecord(p);
				o["result"] = 1;
				o["DesignUID"] = d.Id;
				return o;
			});
			On("RemoveDesignPhoto", r => PhotoAction(r, (d, p) =>
			{
				if (r.User.Id != d.OwnerId && r.User.Id != p.UserId)
					return 2;
				S.Photos.Remove(p);
				S.Files.Remove("photos/" + p.Id + ".jpg");
				S.Files.Remove("photos/" + p.Id + "_thumb.jpg");
				return 1;
			}));
			On("AcceptDesignPhoto", r => PhotoAction(r, (d, p) =>
			{
				if (r.User.Id != d.OwnerId)
					return 3;
				p.Accepted = true;
				return 1;
			}));
			OnOptional("GetMoreDesignPhotos", r =>
			{
				Design d = S.FindDesign(r["DesignUID"]);
				if (d == null || !CanSee(d, r.User))
					return Fail("The design cannot be found");
				List<string> skip = Csv(r["PhotosToSkip"]);
				int limit = r.Int("Limit") > 0 ? r.Int("Limit") : 10;
				Reply o = Ok();
				o["DesignUID"] = d.Id;
				o["DesignPhotos"] = VisiblePhotos(d, r.User).Where(p => !skip.Contains(Str(p.Id))).Take(limit).Select(PhotoRecord).ToList();
				return o;
			});
			OnAnonymous("SharePicture", r =>
			{
				byte[] data = r.File("file");
				if (data == null || data.Length == 0)
					return Fail("No picture was sent");
				string path = "shared/" + S.NextId() + ".jpg";
				S.Files[path] = data;
				return With(Ok(), "url", r.BaseUrl + path);
			});
			On("ShareOnActivityFeed", r =>
			{
				Design d = S.FindDesign(r["DesignUID"]);
				if (d == null || d.OwnerId != r.User.Id)
					return Fail("The design cannot be found");
				S.Outbox.Add(new Message { Kind = "activity_feed", UserId = r.User.Id, Text = d.Id + ": " + r["Description"] });
				return With(Ok(), "DesignUID", d.Id);
			});
			OnOptional("ReportAbuse", r =>
			{
				string what = "type " + r["type"] + " design " + r["DesignUID"] + (r.Has("CommentUID") ? " comment " + r["CommentUID"] : "") + (r.Has("AssetUID") ? " asset " + r["AssetUID"] : "");
				S.Outbox.Add(new Message { Kind = "report", UserId = r.User?.Id ?? 0, To = r["email"], Text = what + ": " + r["message"] });
				return Ok();
			});
		}

		Reply Mark(Req r, Action<Design> change)
		{
			Design d = S.FindDesign(r["DesignUID"]);
			if (d == null || !CanSee(d, r.User))
				return With(Fail("The design cannot be found"), "DesignUID", r["DesignUID"]);
			change(d);
			return With(Ok(), "DesignUID", d.Id);
		}

		Reply PhotoAction(Req r, Func<Design, Photo, int> change)
		{
			Design d = S.FindDesign(r["DesignUID"]);
			Photo p = S.Photos.FirstOrDefault(x => x.Id == r.Int("DesignPhotoUID") && x.DesignId == r["DesignUID"]);
			if (d == null || p == null)
				return Fail("The photo cannot be found");
			int result = change(d, p);
			Reply o = result == 1 ? Ok() : Fail(result == 2 ? "Only the designer or the photographer can remove this photo" : "Only the designer can accept this photo");
			o["result"] = result;
			o["DesignUID"] = d.Id;
			o["DesignPhotoUID"] = Str(p.Id);
			return o;
		}

		Reply CommentsReply(Design d, User viewer, IEnumerable<Comment> comments)
		{
			Reply o = Ok();
			o["DesignUID"] = d.Id;
			o["comments"] = comments.Select(c =>
			{
				User author = S.FindUser(c.UserId);
				return new Reply
				{
					["CommentUID"] = Str(c.Id), ["UserUID"] = Str(c.UserId), ["UserName"] = author?.Name ?? "", ["PictureUrl"] = UserPicture(author),
					["Text"] = c.Text, ["Date"] = Date(c.Date), ["Likes"] = Str(c.Rates.Values.Count(v => v > 0)), ["Dislikes"] = Str(c.Rates.Values.Count(v => v < 0)),
					["MyRate"] = Str(viewer != null && c.Rates.TryGetValue(viewer.Id, out int rate) ? rate : 0), ["language_code"] = c.Language,
					["parent_id"] = Str(Math.Max(c.ParentId, 0)) // 0: not a reply
				};
			}).ToList();
			return o;
		}
	}
}
