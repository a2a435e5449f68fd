// Stands in for VK: the API methods the client and the backend call (/method/...), the OAuth sign-in page, a user's actions on the site, and test admin calls.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace VkStandIn
{
    public class VkError : Exception
    {
        public int Code { get; }
        public VkError(int code, string message) : base(message) { Code = code; }
    }

    public sealed class VkHost : IDisposable
    {
        readonly WebApplication app;
        public string Url { get; }
        public VkState State { get; }
        internal VkHost(WebApplication app, VkState state) { this.app = app; State = state; Url = app.Urls.First(); }
        public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();
        public void Dispose() { app.StopAsync().GetAwaiter().GetResult(); ((IDisposable)app).Dispose(); }
    }

    public static class VkServer
    {
        const string TokenCookie = "vk_token";

        /// <summary>Starts the stand-in on 127.0.0.1:port (0 picks a free port); state is kept in dataFolder/vk.json when a folder is given.</summary>
        public static VkHost Start(int port, string dataFolder = null)
        {
            var state = VkState.Load(dataFolder);
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();

            app.MapMethods("/method/{name}", new[] { "GET", "POST" }, async (HttpContext c, string name) =>
                Json(await Handle(c, state, r => Method(state, name, r), false)));
            app.MapMethods("/site/{action}", new[] { "GET", "POST" }, async (HttpContext c, string action) =>
            {
                var p = await Params(c);
                var result = await Handle(c, state, r => SiteAction(state, action, r), true, p);
                // With a back path the browser returns to the page even when the action failed, so
                // an error shows only as an unchanged page; VK would send a visitor who is not
                // signed in to its login page.
                return p.TryGetValue("back", out var back) && back.StartsWith("/") ? Results.Redirect(back) : Json(result);
            });
            app.MapPost("/admin/{what}", async (HttpContext c, string what) => Json(await Handle(c, state, r => Admin(state, what, r), true)));
            app.MapGet("/authorize", async Task<IResult> (HttpContext c) => SignIn(c, state, await Params(c), false));
            app.MapPost("/authorize", async Task<IResult> (HttpContext c) => SignIn(c, state, await Params(c), true));
            app.MapGet("/blank.html", () => Results.Content("<html><body></body></html>", "text/html"));
            app.MapGet("/{slug}", (HttpContext c, string slug) => ObjectPage(c, state, slug));

            app.Start();
            return new VkHost(app, state);
        }

        sealed class Req
        {
            public Dictionary<string, string> P;
            public long? Me;
            public string Str(string key) => P.TryGetValue(key, out var v) && !string.IsNullOrWhiteSpace(v) ? v.Trim() : null;
            public string Need(string key) => Str(key) ?? throw new VkError(100, $"One of the parameters specified was missing or invalid: {key} is undefined");
            public long NeedLong(string key) => long.TryParse(Need(key), out var v) ? v : throw new VkError(100, $"One of the parameters specified was missing or invalid: {key} not integer");
            public int Int(string key, int def) => int.TryParse(Str(key), out var v) ? v : def;
            public bool Flag(string key) => Str(key) is "1" or "true" or "True";
            public long User => Me ?? throw new VkError(5, "User authorization failed: no access_token passed.");
        }

        static async Task<Dictionary<string, string>> Params(HttpContext c)
        {
            var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var q in c.Request.Query) p[q.Key] = q.Value.ToString();
            if (c.Request.HasFormContentType)
                foreach (var f in await c.Request.ReadFormAsync()) p[f.Key] = f.Value.ToString();
            return p;
        }

        /// <summary>Resolves the token (parameter, else site cookie), runs the call under the state lock, and wraps VK's response/error shape.</summary>
        static async Task<object> Handle(HttpContext c, VkState state, Func<Req, object> call, bool save, Dictionary<string, string> p = null)
        {
            p ??= await Params(c);
            lock (state)
            {
                try
                {
                    var token = p.GetValueOrDefault("access_token");
                    if (string.IsNullOrEmpty(token)) token = c.Request.Cookies[TokenCookie];
                    long? me = null;
                    if (!string.IsNullOrEmpty(token))
                        me = state.Tokens.TryGetValue(token, out var id) ? id : throw new VkError(5, "User authorization failed: invalid access_token (4).");
                    var response = call(new Req { P = p, Me = me });
                    if (save) state.Save();
                    return new { response };
                }
                catch (Exception e) when (e is VkError or FormatException or OverflowException)
                {
                    var code = (e as VkError)?.Code ?? 100;
                    var message = e is VkError ? e.Message : "One of the parameters specified was missing or invalid";
                    return new
                    {
                        error = new
                        {
                            error_code = code, error_msg = message,
                            request_params = p.Where(kv => kv.Key != "access_token").Select(kv => new { key = kv.Key, value = kv.Value })
                        }
                    };
                }
            }
        }

        static IResult Json(object o) => Results.Content(JsonConvert.SerializeObject(o), "application/json", Encoding.UTF8);

        static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static (long owner, long id) Pair(string s)
        {
            var m = Regex.Match(s ?? "", @"^(-?\d+)_(\d+)");
            if (!m.Success) throw new VkError(100, $"One of the parameters specified was missing or invalid: {s}");
            return (long.Parse(m.Groups[1].Value), long.Parse(m.Groups[2].Value));
        }

        static object Method(VkState s, string name, Req r)
        {
            switch (name.ToLowerInvariant())
            {
                case "users.get":
                {
                    var ids = r.Str("user_ids") ?? r.Str("user_id");
                    if (ids == null) return new[] { UserJson(s.User(r.User.ToString())) };
                    var found = ids.Split(',').Select(s.User).Where(u => u != null).Select(UserJson).ToList();
                    return found.Count > 0 ? found : throw new VkError(113, "Invalid user id");
                }
                case "friends.arefriends":
                    return r.Need("user_ids").Split(',').Select(long.Parse).Select(id => new { user_id = id, friend_status = s.FriendStatus(r.User, id) }).ToList();
                case "groups.ismember":
                {
                    var g = s.Group(r.Need("group_id")) ?? throw new VkError(125, "Invalid group id");
                    object Member(long u) => r.Flag("extended")
                        ? new { member = g.Members.Contains(u) ? 1 : 0, request = g.Requests.Contains(u) ? 1 : 0, invitation = 0, user_id = u }
                        : new { member = g.Members.Contains(u) ? 1 : 0, user_id = u };
                    if (r.Str("user_ids") is string many) return many.Split(',').Select(long.Parse).Select(Member).ToList();
                    var one = r.Str("user_id") is string u ? long.Parse(u) : r.User;
                    return r.Flag("extended") ? Member(one) : g.Members.Contains(one) ? 1 : 0;
                }
                case "wall.getbyid":
                {
                    var posts = r.Need("posts").Split(',').Select(Pair).Select(p => s.Item("post", p.owner, p.id)).Where(i => i != null)
                        .Select(i => ItemJson(s, i, r.Me)).ToList();
                    return r.Flag("extended") ? Extended(s, posts) : posts;
                }
                case "wall.get":
                {
                    var owner = r.Str("owner_id") is string o ? long.Parse(o) : r.Str("domain") is string d ? s.User(d)?.Id ?? -(s.Group(d)?.Id ?? 0) : r.User;
                    // Filters other than owner and others return every post here, where VK's
                    // postponed or suggests would return only such posts.
                    var filter = r.Str("filter") ?? "all";
                    var posts = s.Items.Where(i => i.Kind == "post" && i.OwnerId == owner
                        && (filter != "owner" || i.FromId == owner) && (filter != "others" || i.FromId != owner)).OrderByDescending(i => i.Id).ToList();
                    var items = posts.Skip(r.Int("offset", 0)).Take(Math.Min(r.Int("count", 20), 100)).Select(i => ItemJson(s, i, r.Me)).ToList();
                    return r.Flag("extended") ? Extended(s, items, posts.Count) : new { count = posts.Count, items };
                }
                case "wall.getcomments":
                    return Comments(s, r, "post", r.NeedLong("owner_id"), r.NeedLong("post_id"));
                case "photos.getcomments":
                    return Comments(s, r, "photo", r.NeedLong("owner_id"), r.NeedLong("photo_id"));
                case "wall.getcomment":
                {
                    long owner = r.NeedLong("owner_id"), id = r.NeedLong("comment_id");
                    var c = s.Comments.FirstOrDefault(x => x.Kind == "post" && x.OwnerId == owner && x.Id == id) ?? throw new VkError(100, "One of the parameters specified was missing or invalid: comment_id is invalid");
                    var items = new List<object> { CommentJson(c, r.Me) };
                    return r.Flag("extended") ? Extended(s, items) : new { items };
                }
                case "photos.getbyid":
                    // extended and photo_sizes are ignored: likes and comment counts always come
                    // back, while VK adds them only for extended=1.
                    return r.Need("photos").Split(',').Select(x => Pair(x)).Select(p => s.Item("photo", p.owner, p.id)).Where(i => i != null)
                        .Select(i => ItemJson(s, i, r.Me)).ToList();
                case "utils.resolvescreenname":
                {
                    var n = r.Need("screen_name");
                    if (s.User(n) is VkUser u) return new { type = "user", object_id = u.Id };
                    if (s.Group(n) is VkGroup g) return new { type = "group", object_id = g.Id };
                    return new object[0];
                }
                default:
                    throw new VkError(3, "Unknown method passed");
            }
        }

        static object Comments(VkState s, Req r, string kind, long owner, long itemId)
        {
            if (s.Item(kind, owner, itemId) == null) throw new VkError(100, $"One of the parameters specified was missing or invalid: {kind} not found");
            var all = s.Comments.Where(c => c.Kind == kind && c.OwnerId == owner && c.ItemId == itemId).OrderBy(c => c.Id).ToList();
            if (r.Str("sort") == "desc") all.Reverse();
            var offset = r.Int("offset", 0);
            if (r.Str("start_comment_id") is string start) offset = Math.Max(0, all.FindIndex(c => c.Id.ToString() == start));
            var items = all.Skip(offset).Take(Math.Min(r.Int("count", 20), 100)).Select(c => CommentJson(c, r.Me)).ToList();
            // Comments have no threads here, so current_level_count always equals count, and
            // can_post is always 1 whatever the item's settings.
            return r.Flag("extended") ? Extended(s, items, all.Count) : new { count = all.Count, items, current_level_count = all.Count, can_post = 1 };
        }

        /// <summary>
        /// profiles and groups list every user and group held, not only those the items refer to,
        /// as VK returns them.
        /// </summary>
        static object Extended(VkState s, List<object> items, int? count = null) => new
        {
            count = count ?? items.Count, items,
            profiles = s.Users.Select(UserJson),
            groups = s.Groups.Select(g => new { id = g.Id, name = g.Name, screen_name = g.ScreenName, is_closed = g.IsClosed ? 1 : 0, type = "group" })
        };

        static object UserJson(VkUser u) => new { id = u.Id, first_name = u.FirstName, last_name = u.LastName, sex = u.Sex, screen_name = u.ScreenName, can_access_closed = true, is_closed = false };

        static object ItemJson(VkState s, VkItem i, long? me)
        {
            // can_like and can_publish are fixed at 1, whereas VK works them out for the caller.
            var likes = new { count = i.Likes.Count, user_likes = me is long m && i.Likes.Contains(m) ? 1 : 0, can_like = 1, can_publish = 1 };
            var reposts = new { count = i.Reposts.Count, user_reposted = me is long n && i.Reposts.Contains(n) ? 1 : 0 };
            var d = new Dictionary<string, object>
            {
                ["id"] = i.Id, ["owner_id"] = i.OwnerId, ["date"] = i.Date, ["text"] = i.Text ?? "", ["likes"] = likes, ["reposts"] = reposts,
                ["comments"] = new { count = s.Comments.Count(c => c.Kind == i.Kind && c.OwnerId == i.OwnerId && c.ItemId == i.Id), can_post = 1 }
            };
            // Photos come back with album_id 0 and no sizes, so there is no image address, unlike
            // VK's photo objects.
            if (i.Kind == "photo") { d["album_id"] = 0; d["sizes"] = new object[0]; return d; }
            d["from_id"] = i.FromId; d["post_type"] = "post";
            // A copy keeps only ids and post_type, without the text and date VK sends for each
            // copied post.
            if (i.CopyHistory.Count > 0)
                d["copy_history"] = i.CopyHistory.Select(c => new { id = c.Id, owner_id = c.OwnerId, from_id = c.FromId, post_type = c.Kind });
            return d;
        }

        static object CommentJson(VkComment c, long? me) => new
        {
            id = c.Id, from_id = c.FromId, owner_id = c.OwnerId, post_id = c.ItemId, date = c.Date, text = c.Text ?? "",
            likes = new { count = c.Likes.Count, user_likes = me is long m && c.Likes.Contains(m) ? 1 : 0, can_like = 1 }
        };

        /// <summary>What a signed-in VK user does on the site: like, repost, comment, join a group, add a friend.</summary>
        static object SiteAction(VkState s, string action, Req r)
        {
            var me = r.User;
            switch (action.ToLowerInvariant())
            {
                case "like":
                {
                    var type = r.Str("type") ?? "post";
                    long owner = r.NeedLong("owner_id"), id = r.NeedLong("item_id");
                    HashSet<long> likes = type switch
                    {
                        "post" or "photo" => (s.Item(type, owner, id) ?? throw new VkError(100, "object not found")).Likes,
                        "comment" or "photo_comment" => (s.Comments.FirstOrDefault(c => c.Kind == (type == "comment" ? "post" : "photo") && c.OwnerId == owner && c.Id == id)
                            ?? throw new VkError(100, "object not found")).Likes,
                        _ => throw new VkError(100, "One of the parameters specified was missing or invalid: type")
                    };
                    likes.Add(me);
                    return new { likes = likes.Count };
                }
                case "repost":
                {
                    var m = Regex.Match(r.Need("object"), @"^(wall|photo)(-?\d+)_(\d+)$");
                    var kind = m.Groups[1].Value == "wall" ? "post" : "photo";
                    var item = m.Success ? s.Item(kind, long.Parse(m.Groups[2].Value), long.Parse(m.Groups[3].Value)) : null;
                    if (item == null) throw new VkError(100, "One of the parameters specified was missing or invalid: object");
                    item.Reposts.Add(me);
                    // A repost always lands on the user's own wall with a new id; VK's share
                    // dialog also offers a group's wall or a private message.
                    var post = new VkItem { Kind = "post", OwnerId = me, FromId = me, Id = s.NewId(), Date = Now, Text = r.Str("message") ?? "" };
                    post.CopyHistory.Add(new VkCopy { Kind = kind, Id = item.Id, OwnerId = item.OwnerId, FromId = kind == "post" ? item.FromId : item.OwnerId });
                    s.Items.Add(post);
                    return new { success = 1, post_id = post.Id, reposts_count = item.Reposts.Count };
                }
                case "comment":
                {
                    var kind = r.Str("type") == "photo" ? "photo" : "post";
                    long owner = r.NeedLong("owner_id"), id = r.NeedLong("item_id");
                    if (s.Item(kind, owner, id) == null) throw new VkError(100, "object not found");
                    var c = new VkComment { Id = s.NewId(), Kind = kind, OwnerId = owner, ItemId = id, FromId = me, Text = r.Need("message"), Date = Now };
                    s.Comments.Add(c);
                    return new { comment_id = c.Id };
                }
                case "join":
                {
                    var g = s.Group(r.Need("group_id")) ?? throw new VkError(125, "Invalid group id");
                    if (g.IsClosed && !g.Members.Contains(me)) g.Requests.Add(me); else g.Members.Add(me);
                    return 1;
                }
                case "friend":
                {
                    var other = s.User(r.Need("user_id")) ?? throw new VkError(113, "Invalid user id");
                    if (other.Id == me) throw new VkError(174, "Cannot add user himself as friend");
                    s.FriendRequests.Add($"{me}:{other.Id}");
                    return s.FriendStatus(me, other.Id) == 3 ? 2 : 1;
                }
                default:
                    throw new VkError(3, "Unknown method passed");
            }
        }

        /// <summary>Test setup: create users (with a token), groups, wall posts and photos.</summary>
        static object Admin(VkState s, string what, Req r)
        {
            switch (what.ToLowerInvariant())
            {
                case "user":
                {
                    var id = r.Str("id") is string i ? long.Parse(i) : s.NewId();
                    if (s.Users.Any(u => u.Id == id)) throw new VkError(100, "user exists");
                    var u = new VkUser { Id = id, FirstName = r.Str("first_name") ?? "", LastName = r.Str("last_name") ?? "", Sex = r.Int("sex", 0), ScreenName = r.Str("screen_name") ?? $"id{id}", Password = r.Str("password") };
                    s.Users.Add(u);
                    return new { id, access_token = Issue(s, id) };
                }
                case "group":
                {
                    var g = new VkGroup { Id = s.NewId(), Name = r.Str("name") ?? "", IsClosed = r.Flag("is_closed") };
                    g.ScreenName = r.Str("screen_name") ?? $"club{g.Id}";
                    s.Groups.Add(g);
                    return new { id = g.Id };
                }
                case "post":
                case "photo":
                {
                    var owner = r.NeedLong("owner_id");
                    var item = new VkItem { Kind = what.ToLowerInvariant(), OwnerId = owner, Id = s.NewId(), Date = Now, Text = r.Str("text") ?? "" };
                    item.FromId = r.Str("from_id") is string f ? long.Parse(f) : owner;
                    s.Items.Add(item);
                    return new { owner_id = owner, id = item.Id };
                }
                default:
                    throw new VkError(3, "Unknown method passed");
            }
        }

        static string Issue(VkState s, long userId)
        {
            var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            s.Tokens[token] = userId;
            return token;
        }

        /// <summary>The OAuth implicit-flow page: a form of login (id or screen name) and password; success redirects to redirect_uri#access_token=..&amp;expires_in=0&amp;user_id=..</summary>
        static IResult SignIn(HttpContext c, VkState s, Dictionary<string, string> p, bool submitted)
        {
            string error = null;
            lock (s)
            {
                VkUser user = null;
                // Without a submitted form, a known sign-in cookie skips the form at once; no page
                // asks the user to let the app in, which VK shows before a first grant.
                if (submitted)
                {
                    user = s.User(p.GetValueOrDefault("login"));
                    // A user stored without a password gets in with any password typed; VK checks
                    // every account's password.
                    if (user == null || !string.IsNullOrEmpty(user.Password) && user.Password != p.GetValueOrDefault("password"))
                    {
                        user = null;
                        error = "Неверный логин или пароль.";
                    }
                }
                else if (c.Request.Cookies[TokenCookie] is string t && s.Tokens.TryGetValue(t, out var known))
                    user = s.User(known.ToString());
                if (user != null)
                {
                    // client_id, scope and response_type are not checked, and the token works for
                    // every method, where VK limits it to the scope asked.
                    var token = Issue(s, user.Id);
                    s.Save();
                    // VK's sign-in cookie outlives the browser's session, as VK's own does.
                    c.Response.Cookies.Append(TokenCookie, token, new CookieOptions { Expires = DateTimeOffset.UtcNow.AddYears(1) });
                    var redirect = p.GetValueOrDefault("redirect_uri");
                    if (string.IsNullOrEmpty(redirect)) redirect = $"{c.Request.Scheme}://{c.Request.Host}/blank.html";
                    var state = p.TryGetValue("state", out var st) ? "&state=" + Uri.EscapeDataString(st) : "";
                    return Results.Redirect($"{redirect}#access_token={token}&expires_in=0&user_id={user.Id}{state}");
                }
            }
            var hidden = string.Concat(p.Where(kv => kv.Key is not ("login" or "password"))
                .Select(kv => $"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(kv.Key)}\" value=\"{WebUtility.HtmlEncode(kv.Value)}\">"));
            return Page("Вход ВКонтакте", (error == null ? "" : $"<p>{error}</p>") +
                $"<form method=\"post\" action=\"/authorize\">{hidden}<input name=\"login\" placeholder=\"id или короткое имя\">" +
                "<input name=\"password\" type=\"password\" placeholder=\"Пароль\"><button type=\"submit\">Войти</button></form>");
        }

        /// <summary>The page behind a task link (/wall-1_2, /photo1_2, /club1, /id1 or a screen name) with the buttons of the actions it allows.</summary>
        static IResult ObjectPage(HttpContext c, VkState s, string slug)
        {
            string Form(string action, string label, string fields) =>
                $"<form method=\"post\" action=\"/site/{action}\"><input type=\"hidden\" name=\"back\" value=\"/{WebUtility.HtmlEncode(slug)}\">{fields}<button type=\"submit\">{label}</button></form>";
            string Hidden(string name, object value) => $"<input type=\"hidden\" name=\"{name}\" value=\"{value}\">";
            lock (s)
            {
                var m = Regex.Match(slug, @"^(wall|photo)(-?\d+)_(\d+)$");
                if (m.Success)
                {
                    var kind = m.Groups[1].Value == "wall" ? "post" : "photo";
                    var item = s.Item(kind, long.Parse(m.Groups[2].Value), long.Parse(m.Groups[3].Value));
                    if (item == null) return Results.NotFound();
                    var ids = Hidden("owner_id", item.OwnerId) + Hidden("item_id", item.Id);
                    var comments = string.Concat(s.Comments.Where(x => x.Kind == kind && x.OwnerId == item.OwnerId && x.ItemId == item.Id)
                        .Select(x => $"<p>{x.FromId}: {WebUtility.HtmlEncode(x.Text)}</p>" + Form("like", "Нравится комментарий",
                            Hidden("owner_id", item.OwnerId) + Hidden("item_id", x.Id) + Hidden("type", kind == "post" ? "comment" : "photo_comment"))));
                    return Page(slug, $"<p>{WebUtility.HtmlEncode(item.Text)}</p><p>♥ {item.Likes.Count}</p>{comments}" +
                        Form("like", "Нравится", ids + Hidden("type", kind)) + Form("repost", "Поделиться", Hidden("object", slug)) +
                        Form("comment", "Отправить", ids + Hidden("type", kind) + "<input name=\"message\">"));
                }
                if (s.User(slug) is VkUser u)
                    return Page($"{u.FirstName} {u.LastName}", Form("friend", "Добавить в друзья", Hidden("user_id", u.Id)));
                if (s.Group(slug) is VkGroup g)
                    return Page(g.Name, Form("join", g.IsClosed ? "Подать заявку" : "Вступить в группу", Hidden("group_id", g.Id)));
                return Results.NotFound();
            }
        }

        static IResult Page(string title, string body) =>
            Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head><body><h3>{WebUtility.HtmlEncode(title)}</h3>{body}</body></html>", "text/html", Encoding.UTF8);
    }
}
