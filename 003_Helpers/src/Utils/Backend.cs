using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Utils
{
    /// <summary>
    /// The backend call every request class makes: POST {base}/api/{controller}/{verb} with a JSON body,
    /// and the bearer token when one is given.
    /// </summary>
    public static class Backend
    {
        public static async Task<HttpResponseMessage> PostAsync(string baseAddress, string controller, string verb, object body, string jwt = null)
        {
            using (HttpClient client = new HttpClient())
            {
                if (jwt != null) client.DefaultRequestHeaders.Add("Authorization", "Bearer " + jwt);
                return await client.PostAsJsonAsync($"{baseAddress.TrimEnd('/')}/api/{controller}/{verb}", body ?? new object());
            }
        }

        /// <summary>The answer's body as T; a failure status throws.</summary>
        public static async Task<T> ReadAsync<T>(this Task<HttpResponseMessage> request)
        {
            var response = (await request).EnsureSuccessStatusCode();
            var text = await response.Content.ReadAsStringAsync();
            return typeof(T) == typeof(string) ? (T)(object)text : JsonConvert.DeserializeObject<T>(text);
        }

        /// <summary>The answer's text whatever its status: the server's own words are shown to the user.</summary>
        public static async Task<string> TextAsync(this Task<HttpResponseMessage> request) =>
            await (await request).Content.ReadAsStringAsync();

        public static async Task<bool> SucceedsAsync(this Task<HttpResponseMessage> request) =>
            (await request).IsSuccessStatusCode;
    }
}
