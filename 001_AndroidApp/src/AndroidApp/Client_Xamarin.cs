/*
 * Keeps the signed-in account's identity, token and balances, talks to the server over HTTP, and
 * caches itself as JSON in a "UserInfo" file under the documents folder. The email/password, VK
 * and Apple sign-in paths each fill the fields from a returned AspNetUserDto. Later calls send
 * JwtToken as a bearer header and Id in the request body. After a successful change, methods call
 * WriteUserInfoOnDisk, and TryToRestore later loads that file back into the current instance. Some
 * requests turn failures into false, null or a message, while others let exceptions out or throw
 * their own.
 */
using DataTransferObjectsLib;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using Utils;
using VkNet.Enums;
using VkNet.Enums.Filters;

namespace AndroidApp
{
    public class Client_Xamarin
    {
        /// <summary>
        /// Public setters and the parameterless constructor let Newtonsoft.Json rebuild an instance
        /// in TryToRestore. Every public property, JwtToken included, is written to the cache file.
        /// </summary>
        public string Id { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string JwtToken { get; set; }
        public DateTimeOffset? DateCreated { get; set; }
        public decimal InAppCurrencyBalance { get; set; }
        public decimal ReservedInAppBalance { get; set; }
        public string UniqueId { get; set; }
        public long VkId { get; set; }
        public Library.Gender Sex { get; set; }
        public bool Authorized { get; set; }
        public bool IsSignedWithApple { get; set; }

        public Client_Xamarin() { }
        /// <summary>
        /// Used only by the static factories. It takes Authorized from its argument and leaves
        /// IsSignedWithApple at false.
        /// </summary>
        private Client_Xamarin(string id, string email, string name, string lastName,
            string jwtToken, decimal reservedInAppBalance, decimal inAppCurrencyBalance, string uniqueId, long vkId, Library.Gender sex,
            bool isAuthorized, DateTimeOffset dateCreated)
        {
            Id = id;
            Email = email;
            Name = name;
            LastName = lastName;
            JwtToken = jwtToken;
            ReservedInAppBalance = reservedInAppBalance;
            InAppCurrencyBalance = inAppCurrencyBalance;
            UniqueId = uniqueId;
            VkId = vkId;
            Sex = sex;
            Authorized = isAuthorized;
            DateCreated = dateCreated;
        }

        /// <summary>
        /// Fills this instance instead of returning a new one. On a success status it marks the
        /// client Authorized and IsSignedWithApple, then writes the cache. A failure status returns
        /// false, and because nothing is caught here, network or parse exceptions reach the caller.
        /// </summary>
        public async Task<bool> LogInWithApple(AppleAccount account)
        {
            var userDto = new AspNetUserDto
            {
                AppleJwtToken = account.Token,
                Email = account.Email,
                AppleUserIdNotVerified = account.UserId,
                FirstName = account.Name,
                LastName = account.LastName,
                AppleAuthCode = account.AuthCode
            };
            if (userDto is null) return false;

            using (HttpClient client = new HttpClient())
            {
                var result = await client.PostAsJsonAsync(MainMdp.BASEACCOUNTADDRESS + "SignInWithApple", userDto);
                if (result.IsSuccessStatusCode)
                {
                    var response = JsonConvert.DeserializeObject<AspNetUserDto>(await result.Content.ReadAsStringAsync());
                    // Both balances come from the nested BalanceDto: InApp maps to
                    // InAppCurrencyBalance and Reserved to ReservedInAppBalance.
                    InAppCurrencyBalance = response.BalanceDto.InApp;
                    DateCreated = response.DateCreated;
                    Email = response.Email;
                    Id = response.UserId;
                    JwtToken = response.JwtToken;
                    LastName = response.LastName;
                    Name = response.FirstName;
                    ReservedInAppBalance = response.BalanceDto.Reserved;
                    Sex = response.Sex;
                    Authorized = true;
                    UniqueId = response.UniqueId;
                    VkId = response.VkId;
                    IsSignedWithApple = true;
                    WriteUserInfoOnDisk();
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns the response body for both success and failure, so the caller shows whatever
        /// text the server sent. Only a success status updates Email, saves the cache and invokes
        /// MainMdp.LogInStateChanged. Any exception returns a fixed error text instead.
        /// </summary>
        public async Task<string> SetEmailAndPassword(string email, string password)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var response = await client.PostAsJsonAsync(MainMdp.BASEACCOUNTADDRESS + "AddEmailAndPass/",
                        new AspNetUserDto
                        {
                            UserId = Id,
                            Email = email,
                            Password = password,
                            VkId = VkId
                        });
                    if (response.IsSuccessStatusCode)
                    {
                        Email = email;
                        WriteUserInfoOnDisk();
                        MainMdp.LogInStateChanged.Invoke();
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
                return "Произошла какая-то ошибка";
            }

        }
        /// <summary>
        /// Delegates to Helpers.Helper with the current token and Id and passes its result through
        /// unchanged.
        /// </summary>
        public async Task<bool> SetCustomUniqueId(string customId) => await Helpers.Helper.SetCustomUniqueId(MainMdp.MainUri, JwtToken, customId, Id);

        /// <summary>
        /// Looks up the VK profile first, then posts its names, sex and the given access token. The
        /// client is built from the server's returned DTO, not from the VK data. A failure status
        /// throws with the response body as the message, and the new client is not written to disk
        /// here.
        /// </summary>
        public static async Task<Client_Xamarin> InitializeClientWithVk(long vkId, string token) //vkAccessToken
        {
            try
            {
                var vkUserResponse = await MainMdp.VkUser.Users.GetAsync(new[] { vkId }, ProfileFields.All);

                var vkUser = vkUserResponse.FirstOrDefault();

                // The enum cast maps by underlying number, so VK's sex values must line up with
                // Library.Gender.
                var user = new AspNetUserDto()
                {
                    VkId = vkId,
                    FirstName = vkUser.FirstName,
                    LastName = vkUser.LastName,
                    Sex = (Library.Gender)vkUser.Sex,
                    VkAccessToken = token
                };
                using (HttpClient client = new HttpClient())
                {
                    var response = await client.PostAsJsonAsync(MainMdp.BASEACCOUNTADDRESS + "SignInWithVk/", user);
                    if (!response.IsSuccessStatusCode) throw new Exception(await response.Content.ReadAsStringAsync());

                    var userDto = JsonConvert.DeserializeObject<AspNetUserDto>(await response.Content.ReadAsStringAsync());
                    return new Client_Xamarin(userDto.UserId, userDto.Email, userDto.FirstName, userDto.LastName, userDto.JwtToken,
                        userDto.BalanceDto.Reserved, userDto.BalanceDto.InApp, userDto.UniqueId, userDto.VkId, userDto.Sex, true, userDto.DateCreated);
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the token to TouchMe and returns true only when the plain-text reply equals VkId
        /// written as a number; with VkId 0 the reply must be "0". GetStringAsync throws on a
        /// failure status. That exception, like any other, shows a popup and is then replaced by a
        /// new exception.
        /// </summary>
        public async Task<bool> GetMe()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + JwtToken); //так надо
                    var response = await client.GetStringAsync(MainMdp.BASEADDRESS + "TouchMe");
                    if ($"{VkId}" != response) return false;
                    return true;
                }
            }
            catch
            {
                await PopupNavigation.Instance.PushAsync(new Controls.DisplayAlertPopUpPage("Что-то пошло не так",
                    MainMdp.SERVERERRORMESSAGE));
                throw new Exception("Не удалось связаться с сервером");
            }
        }

        /// <summary>
        /// Posts the login and password. A failure status throws with the server's body text. On
        /// success it returns a new Authorized client, which is not cached here.
        /// </summary>
        public static async Task<Client_Xamarin> InitializeClient(string login, string pass)
        {
            using (HttpClient client = new HttpClient())
            {
                var response = await client.PostAsJsonAsync(MainMdp.BASEACCOUNTADDRESS + "authorization/",
                     new RegisterDto
                     {
                         Email = login,
                         Password = pass,
                     });
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(await response.Content.ReadAsStringAsync());
                }

                var responseDto = JsonConvert.DeserializeObject<AspNetUserDto>(await response.Content.ReadAsStringAsync());
                return new Client_Xamarin(responseDto.UserId, responseDto.Email, responseDto.FirstName, responseDto.LastName, responseDto.JwtToken,
                    responseDto.BalanceDto.Reserved, responseDto.BalanceDto.InApp, responseDto.UniqueId, responseDto.VkId, responseDto.Sex, true, responseDto.DateCreated);
            }
        }

        internal async Task<bool> CheckIfDailyBonusAvailable()
        {
            try
            {
                // Any exception, including a network failure, is reported as no bonus being
                // available.
                return await IsDailyBonusAvailableRequest.IsDailyBonusAvailable(Id, JwtToken, MainMdp.MainUri);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The requested date travels in the DTO's DateCreated field. A failure status and an
        /// exception both return null, so the caller cannot tell them apart.
        /// </summary>
        public async Task<List<DepositDto>> GetDepositDtos(DateTime dateToLoad)
        {
            try
            {
                var userDto = new AspNetUserDto
                {
                    UserId = Id,
                    DateCreated = dateToLoad
                };
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + JwtToken); //так надо
                    var response = await client.PostAsJsonAsync(MainMdp.BASEADDRESS + "GetDepositsByDate/", userDto);
                    if (response.IsSuccessStatusCode)
                        return JsonConvert.DeserializeObject<List<DepositDto>>(await response.Content.ReadAsStringAsync());
                    else return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the server body whatever the status, so success and rejection both come back as
        /// text. Only an exception yields SERVERERRORMESSAGE.
        /// </summary>
        public static async Task<string> Register(string firstName, string email, string pass, string referralCode)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var response = await client.PostAsJsonAsync(MainMdp.BASEACCOUNTADDRESS + "register/",
                     new RegisterDto
                     {
                         Email = email,
                         Password = pass,
                         ReferralCode = referralCode,
                         Name = firstName
                     });
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
                return MainMdp.SERVERERRORMESSAGE;
            }
        }

        /// <summary>
        /// The result reflects only the HTTP status. Balances are not refreshed here;
        /// RefreshBalance does that.
        /// </summary>
        public async Task<bool> DailyBonus()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + JwtToken); //так надо
                    var response = await client.PostAsJsonAsync(MainMdp.BASEADDRESS + "GetDailyBonus/",
                        new AspNetUserDto
                        {
                            UserId = Id
                        });
                    if (!response.IsSuccessStatusCode) return false;

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// On success it sets VkId to 0, which this class uses for no linked account, rewrites the
        /// cache and calls VkValidation.ForgetVk. On failure it leaves every field as it was.
        /// </summary>
        public async Task<bool> ForgetVk()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + JwtToken); //так надо
                    var response = await client.PostAsJsonAsync(MainMdp.BASEADDRESS + "ForgetVk/",
                        new AspNetUserDto
                        {
                            UserId = Id,
                            VkId = VkId
                        });
                    if (!response.IsSuccessStatusCode) return false;

                    VkId = 0;
                    WriteUserInfoOnDisk();
                    VkValidation.ForgetVk();
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// True only for a success status, so a refusal, a failure status and a network exception
        /// all give false.
        /// </summary>
        public async Task<bool> CanAuthorizeThisVkForTheClient(long vkId)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + JwtToken); //так надо
                    var response = await client.PostAsJsonAsync(MainMdp.BASEADDRESS + "IsVkAccountAssociatedWithAnotherAppAccount/",
                        new AspNetUserDto
                        {
                            VkId = vkId,
                            UserId = Id
                        });
                    if (!response.IsSuccessStatusCode)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// VkId and the VK name fields change in memory before the server call and are restored
        /// if it fails. The cache is rewritten only after a success status. Exceptions from the VK
        /// lookup reach the caller.
        /// </summary>
        public async Task<bool> VkAuthorize(long vkId)
        {
            // The snapshot is taken before anything changes, so each failure path can roll back
            // the same four fields.
            var (oldVkId, oldName, oldLastName, oldSex) = (VkId, Name, LastName, Sex);
            void RestoreUnconfirmed() => (VkId, Name, LastName, Sex) = (oldVkId, oldName, oldLastName, oldSex);
            try
            {
                VkId = vkId;
                var vkUserResponse = await MainMdp.VkUser.Users.GetAsync(new[] { vkId }, ProfileFields.All);

                var vkUser = vkUserResponse.FirstOrDefault();
                // If VK returns no user, the old name and sex are kept and sent together with the
                // new VkId.
                if (vkUser != null)
                {
                    Name = vkUser.FirstName;
                    LastName = vkUser.LastName;
                    Sex = (Library.Gender)vkUser.Sex;
                }
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + JwtToken); //так надо
                        var response = await client.PostAsJsonAsync(MainMdp.BASEADDRESS + "SyncVkAccount/",
                            new AspNetUserDto
                            {
                                UserId = Id,
                                Sex = Sex,
                                FirstName = Name,
                                LastName = LastName,
                                VkId = VkId
                            });
                        if (!response.IsSuccessStatusCode) { RestoreUnconfirmed(); return false; }
                    }
                }
                catch (Exception e)
                {
                    // A network exception during the sync is treated like a rejected status:
                    // values are restored and false is returned instead of throwing.
                    RestoreUnconfirmed();
                    return false;
                }
                WriteUserInfoOnDisk();
                return true;
            }
            catch (Exception e)
            {
                RestoreUnconfirmed();
                throw;
            }
        }

        /// <summary>
        /// Deletes only the cache file. Instances already in memory keep their fields.
        /// </summary>
        public static void ForgetMe()
        {
            string path = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "UserInfo");
            if (System.IO.File.Exists(path))
                System.IO.File.Delete(path);
        }

        /// <summary>
        /// Copies field by field into this instance rather than replacing it, so references held
        /// elsewhere see the restored values. Authorized is set to true for any file found, with no
        /// server check. Read or parse errors return false.
        /// </summary>
        public async Task<bool> TryToRestore()
        {
            try
            {
                string path = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "UserInfo");
                if (System.IO.File.Exists(path))
                {
                    var tempClient = JsonConvert.DeserializeObject<Client_Xamarin>(System.IO.File.ReadAllText(path));

                    Email = tempClient.Email;
                    Id = tempClient.Id;
                    InAppCurrencyBalance = tempClient.InAppCurrencyBalance;
                    JwtToken = tempClient.JwtToken;
                    LastName = tempClient.LastName;
                    Name = tempClient.Name;
                    ReservedInAppBalance = tempClient.ReservedInAppBalance;
                    Sex = tempClient.Sex;
                    UniqueId = tempClient.UniqueId;
                    VkId = tempClient.VkId;
                    Authorized = true;
                    DateCreated = tempClient.DateCreated;
                    IsSignedWithApple = tempClient.IsSignedWithApple;
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// On success it updates both balances and rewrites the cache. A failure status or
        /// exception returns false and keeps the old values.
        /// </summary>
        public async Task<bool> RefreshBalance()
        {
            try
            {

                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + JwtToken); //так надо
                    var response = await client.PostAsJsonAsync(MainMdp.BASEADDRESS + "GetBalanceWithReserved/",
                        new AspNetUserDto
                        {
                            UserId = Id,
                        });
                    if (response.IsSuccessStatusCode)
                    {
                        var balanceDto = JsonConvert.DeserializeObject<BalanceDto>(await response.Content.ReadAsStringAsync());
                        InAppCurrencyBalance = balanceDto.InApp;
                        ReservedInAppBalance = balanceDto.Reserved;
                        WriteUserInfoOnDisk();
                        return true;
                    }
                    else return false;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Serializes this instance's public properties and overwrites the previous file. IO errors
        /// go to the caller: inside RefreshBalance's try they become false, while in LogInWithApple
        /// they escape.
        /// </summary>
        public void WriteUserInfoOnDisk()
        {
            string path = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "UserInfo");
            System.IO.File.WriteAllText(path, JsonConvert.SerializeObject(this));
        }
    }
}
