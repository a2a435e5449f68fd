// Stand-in for VkNet's VkApi: token sign-in and VK API calls as JSON over HTTP to the address in VK_API_URL.
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using VkNet.Categories;
using VkNet.Model;
using VkNet.Utils;

namespace VkNet
{
    public class VkApi
    {
        public const string Version = "5.131";
        static readonly HttpClient Http = new HttpClient();
        static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() }
        });

        public VkApi()
        {
            Users = new UsersCategory(this);
            Friends = new FriendsCategory(this);
            Wall = new WallCategory(this);
            Photo = new PhotoCategory(this);
            Groups = new GroupsCategory(this);
        }

        public string Token { get; private set; }
        public long? UserId { get; set; }
        public bool IsAuthorized => !string.IsNullOrEmpty(Token);

        public UsersCategory Users { get; }
        public FriendsCategory Friends { get; }
        public WallCategory Wall { get; }
        public PhotoCategory Photo { get; }
        public GroupsCategory Groups { get; }

        /// <summary>A token from the implicit OAuth flow is taken as it is; nothing is asked of VK.</summary>
        public Task AuthorizeAsync(IApiAuthParams @params)
        {
            Token = @params.AccessToken;
            UserId = @params.UserId;
            return Task.CompletedTask;
        }

        public Task LogOutAsync()
        {
            Token = null;
            UserId = null;
            return Task.CompletedTask;
        }

        public async Task<T> CallAsync<T>(string methodName, VkParameters parameters)
        {
            var response = await CallAsync(methodName, parameters);
            return response.ToObject<T>(Serializer);
        }

        /// <summary>GET {VK_API_URL}/method/{name}?{params}&amp;access_token=..&amp;v=..; answers VK's {"response"} or {"error"}.</summary>
        internal async Task<JToken> CallAsync(string methodName, VkParameters parameters)
        {
            var baseUrl = (Environment.GetEnvironmentVariable("VK_API_URL") ?? "https://api.vk.com").TrimEnd('/');
            var query = parameters.Where(p => p.Value != null).Select(p => $"{p.Key}={Uri.EscapeDataString(p.Value)}").ToList();
            if (Token != null) query.Add("access_token=" + Uri.EscapeDataString(Token));
            query.Add("v=" + Version);
            // Parameters and token travel in the query string of a GET, whereas VkNet posts them
            // as a form.
            var body = await Http.GetStringAsync($"{baseUrl}/method/{methodName}?{string.Join("&", query)}");
            var json = JObject.Parse(body);
            // Every VK error becomes an InvalidOperationException here; VkNet throws its own
            // VkApiException types, such as UserAuthorizationFailException for code 5.
            if (json["error"] is JObject error)
                throw new InvalidOperationException($"VK error {error["error_code"]}: {error["error_msg"]}");
            return json["response"];
        }

        internal static T Read<T>(JToken token) => token.ToObject<T>(Serializer);
    }
}
