/*
 * Checks through the VK API whether the account in vkUser has done what a task asks (befriend,
 * comment, join, like or repost) and returns true or false. A single switch on task.Type picks the
 * check. A "wall…_…" pattern in task.VkItemLink chooses between wall-post and photo handling, and
 * each branch splits task.VkItemId on '_', ';' or '%' to get the ids it needs. Comment checks can
 * also pass the found comment text on for moderation. Any exception thrown during a check reaches
 * the outer catch and yields false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Library;
using VkNet;
using VkNet.Enums;
using VkNet.Enums.Filters;
using VkNet.Enums.SafetyEnums;
using VkNet.Model;
using VkNet.Model.GroupUpdate;
using VkNet.Model.RequestParams;
using VkNet.Utils;

namespace Helpers
{
    /// <summary>
    /// Holds no state, so each call depends only on its arguments and on what the API returns.
    /// </summary>
    public static class Moderation
    {
        /// <summary>
        /// baseAddress, jwt and userId are used only for the moderation send, and only when
        /// enableModeration is true.
        /// </summary>
        public static async Task<bool> ModerateTask(AvailableTask task, VkApi vkUser, string userId, string baseAddress,string jwt, bool enableModeration = false)
        {
            // Bad ids, failed API calls and empty results that are then dereferenced all end here
            // and produce false.
            try
            {
                switch (task.Type)
                {
                    case OfferType.Friend:
                        // Only one id is queried, so only the first result matters; an empty
                        // result throws on the next line and leads to false.
                        var friendsResult = (await vkUser.Friends.AreFriendsAsync(new[] { Convert.ToInt64(task.VkItemId) })).FirstOrDefault();
                        // A pending outgoing friend request counts as done, as does an existing
                        // friendship.
                        if (friendsResult.FriendStatus == FriendStatus.Friend || friendsResult.FriendStatus == FriendStatus.OutputRequest) return true;
                        return false;
                    case OfferType.Comment:
                        var comments = new List<Comment>();
                        // A link containing "wall", then digits or minus signs, an underscore and
                        // more digits, is treated as a wall post; any other link falls through to
                        // the photo path.
                        if (Regex.IsMatch(task.VkItemLink, "wall([\\d-]*)_([\\d-]*)"))
                        {
                            var post = await vkUser.Wall.GetByIdAsync(new[] { task.VkItemId }, true);
                            // The post's comment count bounds the paging, so a post with no
                            // comments returns false without any comment request.
                            var countOfComments = post.WallPosts.FirstOrDefault().Comments.Count;
                            // Pages of 100 comments, newest first. For a post with 250 comments,
                            // offsets 0, 100 and 200 are read.
                            for (int i = 0; i < countOfComments; i += 100)
                            {
                                
                                // A failed page is skipped silently; the check still runs on the
                                // comments gathered so far, and the loop moves to the next offset.
                                try
                                {
                                    // owner_id and post_id come from the parts of VkItemId before
                                    // and after '_'. For example, "-5_10" gives owner -5 and post
                                    // 10.
                                    comments.AddRange((await vkUser.CallAsync<WallGetCommentsResult>("wall.getComments", new VkParameters
                                    {
                                        { "count", 100 },
                                        { "extended", false },
                                        { "need_likes", false },
                                        { "offset", i },
                                        { "owner_id", Convert.ToInt64(task.VkItemId.Split('_').First()) },
                                        { "post_id", Convert.ToInt64(task.VkItemId.Split('_').Last()) },
                                        { "sort", "desc" },
                                    })).Items);
                                    // Short pause between page requests.
                                    await Task.Delay(TimeSpan.FromMilliseconds(50));
                                }
                                catch (Exception)
                                {
                                }
                                
                                // Runs after every page over all comments gathered so far. A
                                // comment by this user made only of whitespace does not count.
                                if (comments.Any(comment => comment.FromId == vkUser.UserId && !string.IsNullOrWhiteSpace(comment.Text)))
                                {
                                    if (enableModeration)
                                    {
                                        try
                                        {
                                            // Sends the text of the first matching comment. Any
                                            // failure here is ignored, so the task still counts as
                                            // done.
                                            Utils.SendOnModerationRequest.SendOnModeration(baseAddress,jwt, userId, task.OfferId, comments.FirstOrDefault(c => c.FromId == vkUser.UserId && !string.IsNullOrWhiteSpace(c.Text)).Text);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    return true;
                                }

                                // The check comes after each page, so offsets 0 through 400 can be
                                // read (at most five pages) before giving up.
                                if (i > 300) return false;
                            }
                            return false;
                        }
                        // Same paging as the wall branch, but with the photo's comment count and
                        // the photo comments endpoint.
                        var photo = await vkUser.Photo.GetByIdAsync(new[] { task.VkItemId }, true);
                        var photoCountOfComments = photo.FirstOrDefault().Comments.Count;
                        for (int i = 0; i < photoCountOfComments; i += 100)
                        {
                            
                            try
                            {
                                // VkItemId is cut at '%' before splitting on '_'. For example,
                                // "1_2%x" gives owner 1 and photo 2.
                                comments.AddRange((await vkUser.Photo.GetCommentsAsync(new PhotoGetCommentsParams
                                {
                                    OwnerId = Convert.ToInt64(task.VkItemId.Split('%').First().Split('_').First()),
                                    PhotoId = Convert.ToUInt64(task.VkItemId.Split('%').First().Split('_').Last()),
                                    Count = 100,
                                    Sort = CommentsSort.Desc,
                                    Offset = Convert.ToUInt64(i),
                                })).ToList());
                                await Task.Delay(TimeSpan.FromMilliseconds(50));
                            }
                            catch (Exception)
                            {
                            }
                            
                            // The same rule as for wall comments: this user's comment with
                            // non-blank text.
                            if (comments.Any(comment => comment.FromId == vkUser.UserId && !string.IsNullOrWhiteSpace(comment.Text)))
                            {
                                if (enableModeration)
                                {
                                    try
                                    {
                                        Utils.SendOnModerationRequest.SendOnModeration(baseAddress,jwt, userId, task.OfferId, comments.FirstOrDefault(c => c.FromId == vkUser.UserId && !string.IsNullOrWhiteSpace(c.Text)).Text);
                                    }
                                    catch
                                    {
                                        
                                    }
                                }
                                return true;
                            }

                            // Same five-page limit as the wall branch.
                            if (i > 300) return false;
                        }
                        return false;
                    case OfferType.Group:
                        // The extended query is used so the result includes the request state as
                        // well as membership.
                        var areMembers = (await vkUser.Groups.IsMemberAsync(task.VkItemId, vkUser.UserId, null, true));
                        var isMember = areMembers.FirstOrDefault();
                        // Request is nullable, so it is compared with true. A pending join request
                        // passes, as does membership.
                        return isMember.Member || isMember.Request == true;
                    case OfferType.Like:
                        if (Regex.IsMatch(task.VkItemLink, "wall([\\d-]*)_([\\d-]*)"))
                        {
                            // Without "?reply=" in the link, the like is checked on the post
                            // itself rather than on a comment.
                            if (!task.VkItemLink.Contains("?reply="))
                            {
                                var post = await vkUser.Wall.GetByIdAsync(new[] { task.VkItemId }, null);
                                return post.WallPosts.FirstOrDefault().Likes.UserLikes;
                            }

                            // For a reply link such as id "5_7;9", the owner is 5 (before '_') and
                            // the comment is 9 (after the last ';').
                            var postOwnerId = int.Parse(task.VkItemId.Split('_').FirstOrDefault());
                            var commentId = int.Parse(task.VkItemId.Split(';').LastOrDefault());
                            var commentPost = await vkUser.Wall.GetCommentAsync(postOwnerId, commentId, true);
                            return (commentPost.Comment.FirstOrDefault() as Comment).Likes.UserLikes;

                        }

                        // Photo like checks use the same "?reply=" split as wall likes.
                        if (!task.VkItemLink.Contains("?reply="))
                        {
                            var photoPost = await vkUser.Photo.GetByIdAsync(new[] { task.VkItemId }, true, true);
                            return photoPost.FirstOrDefault().Likes.UserLikes;
                        }

                        // For id "5_7;9", these give owner 5, photo 7 and comment 9.
                        var photo_ownerId = Convert.ToInt64(task.VkItemId.Split('_').FirstOrDefault());
                        var photo_photoId = Convert.ToUInt64(task.VkItemId.Split('_').LastOrDefault().Split(';').FirstOrDefault());
                        var photo_commentId = Convert.ToUInt64(task.VkItemId.Split(';').LastOrDefault());

                        // StartCommentId makes the response begin at the target comment, and
                        // NeedLikes asks for its likes, so the first item returned is the one
                        // checked.
                        var photoPostWithComment = await vkUser.Photo.GetCommentsAsync(new PhotoGetCommentsParams()
                        {
                            OwnerId = photo_ownerId,
                            PhotoId = photo_photoId,
                            StartCommentId = photo_commentId,
                            NeedLikes = true,
                            Extended = true
                        });
                        return photoPostWithComment.FirstOrDefault().Likes.UserLikes;
                    case OfferType.Repost:
                        // Reposts of wall posts are read directly from the post's own repost flag.
                        if (Regex.IsMatch(task.VkItemLink, "wall([\\d-]*)_([\\d-]*)"))
                        {
                            var post = await vkUser.Wall.GetByIdAsync(new[] { task.VkItemId }, null);
                            return post.WallPosts.FirstOrDefault().Reposts.UserReposted;
                        }
                        // For photos, only the user's ten most recent wall posts are searched for
                        // a copy of the item.
                        var posts = (await vkUser.Wall.GetAsync(new WallGetParams()
                        {
                            Count = 10,
                            Filter = WallFilter.All,
                            OwnerId = vkUser.UserId
                        })).WallPosts.ToList();
                        // Needs the repost source author to equal the owner in VkItemId, and the
                        // source id to equal the item id in VkItemId.
                        return posts.Any(post => post.CopyHistory.Any(copyHistory => copyHistory.FromId == Convert.ToInt64(task.VkItemId.Split('_').FirstOrDefault()) && task.VkItemId.Split('%').First().Split('_').Last() == copyHistory.Id.ToString()));
                    // Task types not handled above are never counted as done.
                    default:
                        return false;
                }

            }
            catch (Exception)
            {
                // moderation exception 
                return false;
            }
        }
    }
}
