// Stand-in for VkNet's method categories (users, friends, wall, photos, groups) the client calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using VkNet.Enums.Filters;
using VkNet.Model;
using VkNet.Model.RequestParams;
using VkNet.Utils;

namespace VkNet.Categories
{
    public abstract class Category
    {
        protected readonly VkApi Vk;
        protected Category(VkApi vk) => Vk = vk;

        /// <summary>A list answer, or the "items" of an object answer.</summary>
        protected static ReadOnlyCollection<T> Items<T>(JToken response)
        {
            if (response is JObject o) response = o["items"] ?? new JArray(o);
            return VkApi.Read<ReadOnlyCollection<T>>(response);
        }
    }

    public class UsersCategory : Category
    {
        public UsersCategory(VkApi vk) : base(vk) { }

        /// <summary>
        /// Only user_ids and fields are sent; VkNet's GetAsync also takes a name case.
        /// </summary>
        public async Task<ReadOnlyCollection<User>> GetAsync(IEnumerable<long> userIds, ProfileFields fields = null) =>
            Items<User>(await Vk.CallAsync("users.get", new VkParameters { { "user_ids", string.Join(",", userIds) }, { "fields", fields?.ToString() } }));
    }

    public class FriendsCategory : Category
    {
        public FriendsCategory(VkApi vk) : base(vk) { }

        public async Task<ReadOnlyCollection<AreFriendsResult>> AreFriendsAsync(IEnumerable<long> userIds) =>
            Items<AreFriendsResult>(await Vk.CallAsync("friends.areFriends", new VkParameters { { "user_ids", string.Join(",", userIds) } }));
    }

    public class WallCategory : Category
    {
        public WallCategory(VkApi vk) : base(vk) { }

        public async Task<WallGetObject> GetByIdAsync(IEnumerable<string> posts, bool? extended = null) =>
            new WallGetObject { WallPosts = Items<Post>(await Vk.CallAsync("wall.getById", new VkParameters { { "posts", string.Join(",", posts) }, { "extended", extended } })) };

        public async Task<WallGetCommentResult> GetCommentAsync(int ownerId, int commentId, bool? extended = null) =>
            new WallGetCommentResult { Comment = Items<Model.GroupUpdate.WallReply>(await Vk.CallAsync("wall.getComment", new VkParameters { { "owner_id", ownerId }, { "comment_id", commentId }, { "extended", extended } })) };

        public async Task<WallGetObject> GetAsync(WallGetParams @params)
        {
            // Only owner_id, count and filter are sent: offset, domain and extended from VkNet's
            // WallGetParams are not, so only the first page of a wall can be read.
            var response = await Vk.CallAsync("wall.get", new VkParameters
            {
                { "owner_id", @params.OwnerId }, { "count", @params.Count }, { "filter", @params.Filter?.ToString() }
            });
            return new WallGetObject { TotalCount = (ulong?)response["count"] ?? 0, WallPosts = Items<Post>(response) };
        }
    }

    public class PhotoCategory : Category
    {
        public PhotoCategory(VkApi vk) : base(vk) { }

        public async Task<ReadOnlyCollection<Photo>> GetByIdAsync(IEnumerable<string> photos, bool? extended = null, bool? photoSizes = null) =>
            Items<Photo>(await Vk.CallAsync("photos.getById", new VkParameters { { "photos", string.Join(",", photos) }, { "extended", extended }, { "photo_sizes", photoSizes } }));

        public async Task<VkCollection<Comment>> GetCommentsAsync(PhotoGetCommentsParams @params)
        {
            var response = await Vk.CallAsync("photos.getComments", new VkParameters
            {
                { "owner_id", @params.OwnerId }, { "photo_id", @params.PhotoId }, { "count", @params.Count }, { "offset", @params.Offset },
                { "sort", @params.Sort?.ToString() }, { "start_comment_id", @params.StartCommentId }, { "need_likes", @params.NeedLikes }, { "extended", @params.Extended }
            });
            return new VkCollection<Comment>((ulong?)response["count"] ?? 0, Items<Comment>(response));
        }
    }

    public class GroupsCategory : Category
    {
        public GroupsCategory(VkApi vk) : base(vk) { }

        public async Task<ReadOnlyCollection<GroupMember>> IsMemberAsync(string groupId, long? userId, IEnumerable<long> userIds, bool? extended = null) =>
            Items<GroupMember>(await Vk.CallAsync("groups.isMember", new VkParameters
            {
                { "group_id", groupId }, { "user_id", userId }, { "user_ids", userIds == null ? null : string.Join(",", userIds) }, { "extended", extended }
            }));
    }
}
