/*
 * Handles the VK side of sign-in. It takes access_token, user_id and expires_in out of the
 * redirect link from VK's authorization page, authorizes a VkNet VkApi with them, and stores them
 * as JSON in a VkUserInfo file under MyDocuments. TryRestoreVk reads that file on a later start
 * and deletes it when it no longer works, and ForgetVk removes it. The two parsing methods differ
 * in checks and order: sign-in authorizes before saving, while linking checks the client's bound
 * VK id and the server, then saves and authorizes.
 */
using Xamarin.Forms;
using VkNet;
using VkNet.Model;
using VkNet.Enums.Filters;
using System.Threading.Tasks;
using System;
using System.IO;
using Library;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Web;
using DataTransferObjectsLib;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using Newtonsoft.Json.Serialization;

namespace AndroidApp
{
    public static class VkValidation
    {
        /// <summary>
        /// Overwrites any earlier file, so only one VK account is remembered. TryRestoreVk reads
        /// back this ApiAuthParams JSON shape.
        /// </summary>
        public static void WriteVkUser( int tokenExpTime, string token, long id )
        {
            var vkUser = new ApiAuthParams() { TokenExpireTime = tokenExpTime, AccessToken = token, UserId = id };
            var serializedVkUser = JsonConvert.SerializeObject(vkUser);
            var vkUserFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "VkUserInfo");
            System.IO.File.WriteAllText(vkUserFilePath, serializedVkUser);
        }
        public static async Task<Client_Xamarin> SignInToRennoRioWithVk(string redirectLink, Client_Xamarin clientToAuthorizeVkFor, VkApi vkToAuthorize)
        {
            // Four decodes undo up to four layers of URL encoding. Replacing '#' with '&' then
            // lets ParseQueryString read the fragment's key=value pairs.
            redirectLink = HttpUtility.UrlDecode(redirectLink); // redirectLink - link that received after vk authorization(contains hash where we store access token)
            redirectLink = HttpUtility.UrlDecode(redirectLink);
            redirectLink = HttpUtility.UrlDecode(redirectLink);
            redirectLink = HttpUtility.UrlDecode(redirectLink).Replace('#', '&');
            var token = HttpUtility.ParseQueryString(redirectLink).Get("access_token");
            // A missing user_id or expires_in becomes 0 through Convert's null handling; a
            // non-numeric value throws FormatException.
            var id = Convert.ToInt64(HttpUtility.ParseQueryString(redirectLink).Get("user_id"));
            var tokenExpTime = Convert.ToInt32(HttpUtility.ParseQueryString(redirectLink).Get("expires_in"));
            // The VkApi is authorized before the file is written, so if AuthorizeAsync throws,
            // nothing is saved.
            await vkToAuthorize.AuthorizeAsync(new ApiAuthParams { TokenExpireTime = tokenExpTime, AccessToken = token, UserId = id });

            WriteVkUser(tokenExpTime, token, id);
            return await Client_Xamarin.InitializeClientWithVk(id, token);
        }
        /// <summary>
        /// Returns false when the link's VK id differs from one already bound to the client (VkId 0
        /// means none is bound), or when the client reports it cannot use that id. Otherwise it
        /// saves, authorizes and returns the client's VkAuthorize result.
        /// </summary>
        public static async Task<bool> CheckIfTheUserCanUseThisVkAccountAndAuthorize(string redirectLink, Client_Xamarin clientToAuthorizeVkFor, VkApi vkToAuthorize)
        {
            redirectLink = HttpUtility.UrlDecode(redirectLink); // redirectLink - link that received after vk authorization(contains hash where we store access token)
            redirectLink = HttpUtility.UrlDecode(redirectLink);
            redirectLink = HttpUtility.UrlDecode(redirectLink);
            redirectLink = HttpUtility.UrlDecode(redirectLink).Replace('#', '&');
            var token = HttpUtility.ParseQueryString(redirectLink).Get("access_token");
            var id = Convert.ToInt64(HttpUtility.ParseQueryString(redirectLink).Get("user_id"));
            var tokenExpTime = Convert.ToInt32(HttpUtility.ParseQueryString(redirectLink).Get("expires_in"));
            if (clientToAuthorizeVkFor.VkId != id && clientToAuthorizeVkFor.VkId != 0)
            {
                return false;
            }
            if (!await clientToAuthorizeVkFor.CanAuthorizeThisVkForTheClient(id))
            {
                return false;
            }
            // Here the file is written before AuthorizeAsync, so it stays on disk even if that
            // call throws.
            WriteVkUser(tokenExpTime, token, id);
            await vkToAuthorize.AuthorizeAsync(new ApiAuthParams { TokenExpireTime = tokenExpTime, AccessToken = token, UserId = id });
            return await clientToAuthorizeVkFor.VkAuthorize(id);
        }

        /// <summary>
        /// Only removes the saved file; a missing file is not an error.
        /// </summary>
        public static void ForgetVk()
        {
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "VkUserInfo");
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static async Task<bool> TryRestoreVk(VkApi vkToRestore, Client_Xamarin clientFor)
        {
            var docsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            string pathWithFileName = Path.Combine(docsFolderPath, "VkUserInfo");
            if (!File.Exists(pathWithFileName))
            {
                return false;
            }
            try
            {
                var vkInfoString = File.ReadAllText(pathWithFileName);
                var apiAuthParams = JsonConvert.DeserializeObject<ApiAuthParams>(vkInfoString);
                // Throwing moves control to the catch, so an account this client may not use is
                // forgotten and logged out just like a broken file.
                if (!await clientFor.CanAuthorizeThisVkForTheClient(apiAuthParams.UserId))
                {
                    throw new Exception("Нельзя использовать этот VK с этим AnyBoost аккаунтом");
                }
                await vkToRestore.AuthorizeAsync(apiAuthParams);
                // A users.get call for id 1 that returns any user counts as a working token. An
                // empty reply falls through to false but keeps the file.
                if ((await vkToRestore.Users.GetAsync(new List<long>() { 1 })).FirstOrDefault() is not null)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure deletes the file and logs the VkApi out: reading, JSON, the server
                // check, authorization or the probe. An exception from LogOutAsync itself is not
                // caught.
                File.Delete(pathWithFileName);
                await vkToRestore.LogOutAsync();
                return false;
            }
            return false;
        }
    }
}
