/*
 * Base for the HTTP services. The constructor records the base URL from Constants, and Post sends
 * an object as JSON and turns the reply into a typed result or an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Lib.Service
{
    public class BaseService
    {
        protected string mBaseUrl;

        public BaseService()
        {
            mBaseUrl = Constants.GetUrl;
        }

        protected async Task<T> Post<T>(string url, object postdata, CancellationToken ct)
        {
            // A new HttpClient is created on every call and disposed with its response.
            using var client = new HttpClient();
            var jsonString = JsonConvert.SerializeObject(postdata);
            StringContent sc;
            // A null payload is sent as an empty body with no JSON content type; the serialized
            // text is only used when there is data.
            if (postdata != null)
                sc = new StringContent(jsonString, Encoding.UTF8, "application/json");
            else
                sc = new StringContent(string.Empty);

            using HttpResponseMessage response = await client.PostAsync(url, sc, ct);

            // The body is read before the status check so that it is also available for the error
            // case.
            var str = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<T>(str);
            }

            // A non-success status throws with the raw response body as its message; for example,
            // a 400 reply whose body is an error text surfaces as that text.
            throw new Exception(str);

        }
    }
}
