// Stands in for the promotion service's VK integration: token checks, link resolution and action checks through VK API methods.
using System.Text.RegularExpressions;
using Library;
using Newtonsoft.Json.Linq;

namespace PromotionBackend
{
    public class VkException : Exception
    {
        public VkException(string message) : base(message) { }
    }

    public sealed class VkClient
    {
        static readonly HttpClient http = new() { Timeout = TimeSpan.FromSeconds(20) };
        readonly string baseUrl;

        public VkClient(string baseUrl)
        {
            this.baseUrl = baseUrl ?? throw new HttpRequestException("VK_API_URL is not set");
        }

        public async Task<JToken> Call(string method, string token, params (string key, object value)[] ps)
        {
            var form = ps.Where(p => p.value != null).ToDictionary(p => p.key, p => p.value.ToString());
            form["v"] = "5.131";
            if (token != null) form["access_token"] = token;
            var response = await http.PostAsync($"{baseUrl}/method/{method}", new FormUrlEncodedContent(form));
            var json = JObject.Parse(await response.Content.ReadAsStringAsync());
            if (json["error"] is JObject e) throw new VkException($"{e["error_code"]}: {e["error_msg"]}");
            return json["response"];
        }

        /// <summary>The VK user the token belongs to (users.get without ids).</summary>
        public async Task<JToken> TokenOwner(string token) => (await Call("users.get", token, ("fields", "sex")))?.FirstOrDefault();

        /// <summary>Turns an order link into the item id the tasks carry: "owner_post" / "owner_photo" (";comment" for a liked comment), a user id or a group id; null when the link does not fit the type.</summary>
        public async Task<string> Target(OfferType type, string link)
        {
            var item = Regex.Match(link, @"(wall|photo)(-?\d+)_(\d+)");
            switch (type)
            {
                case OfferType.Like:
                case OfferType.Comment:
                case OfferType.Repost:
                    if (!item.Success) return null;
                    var reply = Regex.Match(link, @"[?&]reply=(\d+)");
                    return $"{item.Groups[2].Value}_{item.Groups[3].Value}" + (type == OfferType.Like && reply.Success ? ";" + reply.Groups[1].Value : "");
                case OfferType.Friend:
                case OfferType.Group:
                    var path = link.Split('?', '#')[0].TrimEnd('/');
                    var name = path[(path.LastIndexOf('/') + 1)..];
                    var direct = Regex.Match(name, type == OfferType.Friend ? @"^id(\d+)$" : @"^(?:club|public|event)(\d+)$");
                    if (direct.Success) return direct.Groups[1].Value;
                    if (name.Length == 0) return null;
                    var resolved = await Call("utils.resolveScreenName", null, ("screen_name", name));
                    var kind = (resolved as JObject)?["type"]?.ToString();
                    return kind == "user" && type == OfferType.Friend || kind is "group" or "page" or "event" && type == OfferType.Group
                        ? resolved["object_id"].ToString() : null;
                default:
                    return null;
            }
        }

        /// <summary>Whether the VK user of the token has done the order's action, checked the way the client's moderation checks it.</summary>
        public async Task<bool> IsDone(OfferType type, string target, string link, string token, long vkId)
        {
            bool isPost = Regex.IsMatch(link ?? "", @"wall([\d-]*)_([\d-]*)");
            var parts = target.Split(';');
            var ownerItem = parts[0].Split('_');
            string owner = ownerItem[0], item = ownerItem.Length > 1 ? ownerItem[1] : null;
            switch (type)
            {
                case OfferType.Friend:
                    var status = (int?)(await Call("friends.areFriends", token, ("user_ids", target)))?.FirstOrDefault()?["friend_status"];
                    return status is 1 or 3;
                case OfferType.Group:
                    var member = await Call("groups.isMember", token, ("group_id", target), ("user_id", vkId), ("extended", 1));
                    return (int?)member?["member"] == 1 || (int?)member?["request"] == 1;
                case OfferType.Like:
                    JToken liked;
                    if (parts.Length > 1)
                        liked = isPost ? (await Call("wall.getComment", token, ("owner_id", owner), ("comment_id", parts[1])))?["items"]?.FirstOrDefault()
                            : (await Call("photos.getComments", token, ("owner_id", owner), ("photo_id", item), ("start_comment_id", parts[1]), ("need_likes", 1), ("count", 1)))?["items"]?.FirstOrDefault();
                    else
                        liked = isPost ? (await Call("wall.getById", token, ("posts", target)))?.FirstOrDefault()
                            : (await Call("photos.getById", token, ("photos", target), ("extended", 1)))?.FirstOrDefault();
                    return (int?)liked?["likes"]?["user_likes"] == 1;
                case OfferType.Comment:
                    for (int offset = 0; ; offset += 100)
                    {
                        var page = isPost ? await Call("wall.getComments", token, ("owner_id", owner), ("post_id", item), ("count", 100), ("offset", offset), ("sort", "desc"))
                            : await Call("photos.getComments", token, ("owner_id", owner), ("photo_id", item), ("count", 100), ("offset", offset), ("sort", "desc"));
                        if (page["items"].Any(c => (long?)c["from_id"] == vkId && !string.IsNullOrWhiteSpace((string)c["text"]))) return true;
                        if (offset + 100 >= (int)page["count"]) return false;
                    }
                case OfferType.Repost:
                    if (isPost) return (int?)(await Call("wall.getById", token, ("posts", target)))?.FirstOrDefault()?["reposts"]?["user_reposted"] == 1;
                    var wall = await Call("wall.get", token, ("owner_id", vkId), ("count", 10), ("filter", "all"));
                    return wall["items"].Any(p => p["copy_history"]?.Any(c => (string)c["owner_id"] == owner && (string)c["id"] == item) == true);
                default:
                    return false;
            }
        }
    }
}
