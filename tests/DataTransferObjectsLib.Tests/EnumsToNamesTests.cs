using Library;
using Xunit;

namespace DataTransferObjectsLib.Tests
{
    public class EnumsToNamesTests
    {
        [Theory]
        [InlineData(OfferType.Likes, "Поставить лайк")]
        [InlineData(OfferType.AddFriend, "Добавить в друзья")]
        [InlineData(OfferType.Subscription, "Вступить в группу")]
        [InlineData(OfferType.Commentary, "Прокомментировать")]
        [InlineData(OfferType.VkGroup, "Сделать репост")]
        [InlineData(OfferType.NotSpecified, "Тип задания не указан")]
        public void OfferTypeAliasesGiveThePagesNames(OfferType type, string name)
        {
            Assert.Equal(name, EnumsToNames.GetNameOfOfferType(type));
        }

        [Fact]
        public void EveryDepositReasonHasAName()
        {
            foreach (DepositReason reason in System.Enum.GetValues(typeof(DepositReason)))
                Assert.False(string.IsNullOrEmpty(EnumsToNames.GetNameOfDepositReason(reason)));
        }
    }
}
