// Stand-in for VkNet's models, enums and parameter types that the client reads; fields follow VK's JSON names.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using VkNet.Enums;
using VkNet.Enums.SafetyEnums;

namespace VkNet.Enums
{
    public enum Sex { Unknown = 0, Female = 1, Male = 2 }

    public enum FriendStatus { NotFriend = 0, OutputRequest = 1, InputRequest = 2, Friend = 3 }
}

namespace VkNet.Enums.Filters
{
    public sealed class ProfileFields
    {
        readonly string _value;
        ProfileFields(string value) => _value = value;
        /// <summary>
        /// All lists six fields here; VkNet's ProfileFields.All requests every profile field it
        /// knows.
        /// </summary>
        public static readonly ProfileFields All = new ProfileFields("sex,bdate,city,country,photo_100,screen_name");
        public override string ToString() => _value;
    }
}

namespace VkNet.Enums.SafetyEnums
{
    public sealed class WallFilter
    {
        readonly string _value;
        WallFilter(string value) => _value = value;
        public static readonly WallFilter All = new WallFilter("all");
        public override string ToString() => _value;
    }

    public sealed class CommentsSort
    {
        readonly string _value;
        CommentsSort(string value) => _value = value;
        public static readonly CommentsSort Desc = new CommentsSort("desc");
        public override string ToString() => _value;
    }
}

namespace VkNet.Utils
{
    /// <summary>Method parameters; values go to VK as text (bools as 1/0), null values are left out.</summary>
    public class VkParameters : Dictionary<string, string>
    {
        public void Add<T>(string name, T value)
        {
            object v = value;
            this[name] = v switch
            {
                null => null,
                bool b => b ? "1" : "0",
                IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                _ => v.ToString()
            };
        }
    }

    public class VkCollection<T> : ReadOnlyCollection<T>
    {
        public VkCollection(ulong totalCount, IList<T> items) : base(items) => TotalCount = totalCount;
        public ulong TotalCount { get; }
    }
}

namespace VkNet.Model
{
    public interface IApiAuthParams
    {
        string AccessToken { get; }
        long UserId { get; }
    }

    public class ApiAuthParams : IApiAuthParams
    {
        public int TokenExpireTime { get; set; }
        public string AccessToken { get; set; }
        public long UserId { get; set; }
    }

    /// <summary>
    /// Only id, names and sex are read; the answer's other fields, such as screen_name, are
    /// dropped, while VkNet's User holds many more.
    /// </summary>
    public class User
    {
        public long Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Sex Sex { get; set; }
    }

    public class AreFriendsResult
    {
        public long UserId { get; set; }
        public FriendStatus FriendStatus { get; set; }
    }

    public class Likes
    {
        public int Count { get; set; }
        public bool UserLikes { get; set; }
    }

    public class Reposts
    {
        public int Count { get; set; }
        public bool UserReposted { get; set; }
    }

    public class Comments
    {
        public int Count { get; set; }
    }

    public class Post
    {
        public long? Id { get; set; }
        public long? OwnerId { get; set; }
        public long? FromId { get; set; }
        public string Text { get; set; }
        public Comments Comments { get; set; }
        public Likes Likes { get; set; }
        public Reposts Reposts { get; set; }
        public ReadOnlyCollection<Post> CopyHistory { get; set; } = new ReadOnlyCollection<Post>(new List<Post>());
    }

    public class Photo
    {
        public long? Id { get; set; }
        public long? OwnerId { get; set; }
        public Comments Comments { get; set; }
        public Likes Likes { get; set; }
    }

    public class Comment
    {
        public long Id { get; set; }
        public long? FromId { get; set; }
        public string Text { get; set; }
        public Likes Likes { get; set; }
    }

    public class GroupMember
    {
        public long? UserId { get; set; }
        public bool Member { get; set; }
        public bool? Request { get; set; }
    }

    /// <summary>
    /// An extended answer's profiles and groups are not kept, unlike VkNet's WallGetObject, which
    /// has Profiles and Groups.
    /// </summary>
    public class WallGetObject
    {
        public ulong TotalCount { get; set; }
        public ReadOnlyCollection<Post> WallPosts { get; set; }
    }

    public class WallGetCommentsResult
    {
        public int Count { get; set; }
        public ReadOnlyCollection<Comment> Items { get; set; }
    }

    public class WallGetCommentResult
    {
        public ReadOnlyCollection<GroupUpdate.WallReply> Comment { get; set; }
    }
}

namespace VkNet.Model.GroupUpdate
{
    public class WallReply : Comment { }
}

namespace VkNet.Model.RequestParams
{
    /// <summary>
    /// Only owner, count and filter exist here; VkNet's WallGetParams also has Offset, Domain,
    /// Extended and Fields.
    /// </summary>
    public class WallGetParams
    {
        public long? OwnerId { get; set; }
        public ulong Count { get; set; }
        public WallFilter Filter { get; set; }
    }

    public class PhotoGetCommentsParams
    {
        public long? OwnerId { get; set; }
        public ulong PhotoId { get; set; }
        public ulong? Count { get; set; }
        public ulong? Offset { get; set; }
        public CommentsSort Sort { get; set; }
        public ulong? StartCommentId { get; set; }
        public bool? NeedLikes { get; set; }
        public bool? Extended { get; set; }
    }
}
