using System.Collections.Generic;
using System.Threading.Tasks;
using DataTransferObjectsLib;
using Library;
using Utils;

namespace Helpers
{
    /// <summary>
    /// Another user's order offered as a task. VkItemId names the VK object: a user id, a group id or
    /// screen name, "owner_post", "owner_photo", or either of the last two with ";comment".
    /// </summary>
    public class AvailableTask
    {
        public int OfferId { get; set; }
        public OfferType Type { get; set; }
        public string VkItemId { get; set; }
        public string VkItemLink { get; set; }
        public decimal Reward { get; set; }
        public string Comment { get; set; }
        public string CreatorsName { get; set; }

        public static async Task<IEnumerable<AvailableTask>> GetAvailableTasks(string userId, string jwt, string baseAddress, string appBuild, OfferType filter) =>
            await Backend.PostAsync(baseAddress, "userapi", "GetAvailableTasks",
                new AspNetUserDto { UserId = userId, AppVersion = appBuild, FilterOffer = filter }, jwt).ReadAsync<List<AvailableTask>>();
    }
}
