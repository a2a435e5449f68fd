/*
 * Checks Moderation.ModerateTask with one FakeHttp answering as the VK API and another as the
 * backend. Each test sets the JSON returned for a VK method path, asks whether user 7 did a task
 * of one type, and checks the outcome and, in places, what was sent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Library;
using VkNet;
using VkNet.Model;
using Xunit;

namespace Helpers.Tests
{
    /// <summary>
    /// Moderation decides from what VK answers whether the signed-in VK user did the task.
    /// </summary>
    public class ModerationTests : IDisposable
    {
        readonly FakeHttp _vk = new FakeHttp();
        readonly FakeHttp _backend = new FakeHttp();
        readonly VkApi _user = new VkApi();

        public ModerationTests()
        {
            // The tests rely on VK calls going to the address in VK_API_URL; Dispose clears it
            // again.
            Environment.SetEnvironmentVariable("VK_API_URL", _vk.Url);
            // Token token-7 and user id 7 are what the tests later find in queries and match
            // against from_id and owner_id.
            _user.AuthorizeAsync(new ApiAuthParams { AccessToken = "token-7", UserId = 7 }).Wait();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("VK_API_URL", null);
            _vk.Dispose();
            _backend.Dispose();
        }

        /// <summary>
        /// Every task has OfferId 3 and is checked for user-1 with jwt-1 against the backend fake;
        /// moderation stays off unless a test turns it on.
        /// </summary>
        Task<bool> Moderate(OfferType type, string itemId, string link, bool enableModeration = false) =>
            Moderation.ModerateTask(new AvailableTask { OfferId = 3, Type = type, VkItemId = itemId, VkItemLink = link },
                _user, "user-1", _backend.Url, "jwt-1", enableModeration);

        [Fact]
        public async Task LikeOnPostCountsOnlyWhenVkSaysTheUserLikesIt()
        {
            // user_likes 0 means not done even though the post has likes; user_likes 1 below means
            // done.
            _vk.Answers["/method/wall.getById"] = "{\"response\":[{\"id\":2,\"owner_id\":-1,\"likes\":{\"count\":4,\"user_likes\":0}}]}";
            Assert.False(await Moderate(OfferType.Like, "-1_2", "https://vk.com/wall-1_2"));

            _vk.Answers["/method/wall.getById"] = "{\"response\":[{\"id\":2,\"owner_id\":-1,\"likes\":{\"count\":5,\"user_likes\":1}}]}";
            Assert.True(await Moderate(OfferType.Like, "-1_2", "https://vk.com/wall-1_2"));

            var query = _vk.Requests.Last().Query;
            Assert.Contains("posts=-1_2", query);
            Assert.Contains("access_token=token-7", query);
        }

        [Fact]
        public async Task OwnCommentOnPostCountsAndGoesToModeration()
        {
            // Here wall.getById answers with items, profiles and groups instead of a bare array;
            // of the two comments only the one with from_id 7, great post, is the user's.
            _vk.Answers["/method/wall.getById"] = "{\"response\":{\"items\":[{\"id\":2,\"owner_id\":-1,\"comments\":{\"count\":2}}],\"profiles\":[],\"groups\":[]}}";
            _vk.Answers["/method/wall.getComments"] = "{\"response\":{\"count\":2,\"items\":[{\"id\":10,\"from_id\":8,\"text\":\"hi\"},{\"id\":11,\"from_id\":7,\"text\":\"great post\"}]}}";
            _backend.Answers["/api/userapi/SendOnModeration"] = "";

            Assert.True(await Moderate(OfferType.Comment, "-1_2", "https://vk.com/wall-1_2", enableModeration: true));

            // Polls up to 50 times at 100 ms, about five seconds, instead of expecting the backend
            // request to be there when ModerateTask returns.
            for (int i = 0; i < 50 && _backend.Requests.Count == 0; i++) await Task.Delay(100);
            var sent = Assert.Single(_backend.Requests);
            Assert.Contains("\"OfferId\":3", sent.Body);
            Assert.Contains("great post", sent.Body);
        }

        [Fact]
        public async Task BlankOwnCommentDoesNotCount()
        {
            _vk.Answers["/method/wall.getById"] = "{\"response\":[{\"id\":2,\"owner_id\":-1,\"comments\":{\"count\":1}}]}";
            _vk.Answers["/method/wall.getComments"] = "{\"response\":{\"count\":1,\"items\":[{\"id\":11,\"from_id\":7,\"text\":\"  \"}]}}";

            Assert.False(await Moderate(OfferType.Comment, "-1_2", "https://vk.com/wall-1_2"));
        }

        [Fact]
        public async Task SentFriendRequestCountsAsFriend()
        {
            // friend_status 1 counts as done, while friend_status 2 below does not.
            _vk.Answers["/method/friends.areFriends"] = "{\"response\":[{\"user_id\":5,\"friend_status\":1}]}";
            Assert.True(await Moderate(OfferType.Friend, "5", "https://vk.com/id5"));

            _vk.Answers["/method/friends.areFriends"] = "{\"response\":[{\"user_id\":5,\"friend_status\":2}]}";
            Assert.False(await Moderate(OfferType.Friend, "5", "https://vk.com/id5"));
        }

        [Fact]
        public async Task PendingJoinRequestCountsAsMember()
        {
            // member 0 with request 1 counts; without request it does not.
            _vk.Answers["/method/groups.isMember"] = "{\"response\":{\"member\":0,\"request\":1}}";
            Assert.True(await Moderate(OfferType.Group, "club1", "https://vk.com/club1"));

            _vk.Answers["/method/groups.isMember"] = "{\"response\":{\"member\":0}}";
            Assert.False(await Moderate(OfferType.Group, "club1", "https://vk.com/club1"));
        }

        [Fact]
        public async Task RepostOfPhotoIsFoundOnTheUsersOwnWall()
        {
            // The second post on user 7's wall copies item 34 of owner 12, which matches 12_34;
            // 13_34 below matches nothing on the same wall.
            _vk.Answers["/method/wall.get"] = "{\"response\":{\"count\":2,\"items\":[{\"id\":1,\"owner_id\":7},{\"id\":2,\"owner_id\":7,\"copy_history\":[{\"id\":34,\"owner_id\":12,\"from_id\":12}]}]}}";
            Assert.True(await Moderate(OfferType.Repost, "12_34", "https://vk.com/photo12_34"));
            Assert.Contains("owner_id=7", _vk.Requests.Last().Query);

            Assert.False(await Moderate(OfferType.Repost, "13_34", "https://vk.com/photo13_34"));
        }

        [Fact]
        public async Task VkErrorMeansNotDone()
        {
            // An error object in place of a response gives false rather than an exception.
            _vk.Answers["/method/wall.getById"] = "{\"error\":{\"error_code\":5,\"error_msg\":\"User authorization failed\"}}";
            Assert.False(await Moderate(OfferType.Like, "-1_2", "https://vk.com/wall-1_2"));
        }
    }
}
