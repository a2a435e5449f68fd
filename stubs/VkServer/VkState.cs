// Stands in for VK's stored data: users and their tokens, friend requests, groups, wall posts, photos, likes, reposts, comments.
using Newtonsoft.Json;

namespace VkStandIn
{
    public class VkUser
    {
        public long Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int Sex { get; set; }
        public string ScreenName { get; set; }
        public string Password { get; set; }
    }

    public class VkGroup
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string ScreenName { get; set; }
        public bool IsClosed { get; set; }
        public HashSet<long> Members { get; set; } = new();
        public HashSet<long> Requests { get; set; } = new();
    }

    /// <summary>A wall post or a photo; reposting adds a post with CopyHistory to the reposter's wall.</summary>
    public class VkItem
    {
        public string Kind { get; set; }
        public long OwnerId { get; set; }
        public long Id { get; set; }
        public long FromId { get; set; }
        public string Text { get; set; }
        public long Date { get; set; }
        public HashSet<long> Likes { get; set; } = new();
        public HashSet<long> Reposts { get; set; } = new();
        public List<VkCopy> CopyHistory { get; set; } = new();
    }

    public class VkCopy
    {
        public string Kind { get; set; }
        public long Id { get; set; }
        public long OwnerId { get; set; }
        public long FromId { get; set; }
    }

    /// <summary>A comment under a post or a photo (Kind says which).</summary>
    public class VkComment
    {
        public long Id { get; set; }
        public string Kind { get; set; }
        public long OwnerId { get; set; }
        public long ItemId { get; set; }
        public long FromId { get; set; }
        public string Text { get; set; }
        public long Date { get; set; }
        public HashSet<long> Likes { get; set; } = new();
    }

    public class VkState
    {
        public List<VkUser> Users { get; set; } = new();
        public List<VkGroup> Groups { get; set; } = new();
        public List<VkItem> Items { get; set; } = new();
        public List<VkComment> Comments { get; set; } = new();
        public Dictionary<string, long> Tokens { get; set; } = new();
        /// <summary>Friend requests as "from:to"; a request both ways is a friendship.</summary>
        public HashSet<string> FriendRequests { get; set; } = new();
        public long NextId { get; set; } = 1;
        [JsonIgnore] public string File { get; set; }

        /// <summary>
        /// With no folder the state lives only in memory: File stays null, so Save writes nothing
        /// and everything is lost when the process ends, unlike VK, which keeps its data. With a
        /// folder, vk.json is read if present; otherwise a freshly seeded state is used and is
        /// first written on the next Save.
        /// </summary>
        public static VkState Load(string folder)
        {
            if (string.IsNullOrEmpty(folder)) return Seed(new VkState());
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "vk.json");
            var state = System.IO.File.Exists(file) ? JsonConvert.DeserializeObject<VkState>(System.IO.File.ReadAllText(file)) : Seed(new VkState());
            state.File = file;
            return state;
        }

        // The client probes a token with users.get for id 1, so that user always exists.
        static VkState Seed(VkState s)
        {
            s.Users.Add(new VkUser { Id = 1, FirstName = "Служебный", LastName = "Профиль", Sex = 2, ScreenName = "id1" });
            s.NextId = 2;
            return s;
        }

        public void Save()
        {
            if (File != null) System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(this));
        }

        public long NewId() => NextId++;

        public VkUser User(string idOrName)
        {
            if (string.IsNullOrWhiteSpace(idOrName)) return null;
            idOrName = idOrName.Trim();
            if (idOrName.StartsWith("id") && long.TryParse(idOrName[2..], out var n)) idOrName = n.ToString();
            return long.TryParse(idOrName, out var id) ? Users.FirstOrDefault(u => u.Id == id)
                : Users.FirstOrDefault(u => string.Equals(u.ScreenName, idOrName, StringComparison.OrdinalIgnoreCase));
        }

        public VkGroup Group(string idOrName)
        {
            if (string.IsNullOrWhiteSpace(idOrName)) return null;
            idOrName = idOrName.Trim().TrimStart('-');
            foreach (var prefix in new[] { "club", "public", "event" })
                if (idOrName.StartsWith(prefix) && long.TryParse(idOrName[prefix.Length..], out var n)) idOrName = n.ToString();
            return long.TryParse(idOrName, out var id) ? Groups.FirstOrDefault(g => g.Id == id)
                : Groups.FirstOrDefault(g => string.Equals(g.ScreenName, idOrName, StringComparison.OrdinalIgnoreCase));
        }

        public VkItem Item(string kind, long ownerId, long id) => Items.FirstOrDefault(i => i.Kind == kind && i.OwnerId == ownerId && i.Id == id);

        /// <summary>VK's friend_status: 0 none, 1 request sent, 2 request received, 3 friends.</summary>
        public int FriendStatus(long me, long other)
        {
            bool sent = FriendRequests.Contains($"{me}:{other}"), received = FriendRequests.Contains($"{other}:{me}");
            return sent && received ? 3 : sent ? 1 : received ? 2 : 0;
        }
    }
}
