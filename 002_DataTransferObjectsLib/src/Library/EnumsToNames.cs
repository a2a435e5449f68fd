/*
 * Maps OfferType and DepositReason values to Russian display texts through switch expressions;
 * Helper uses the offer type text when building offer view models. An offer type outside the
 * listed cases, such as a value cast from an unlisted number, gets a fallback text. An unlisted
 * deposit reason gives null instead, which callers must allow for.
 */
namespace Library
{
    /// <summary>
    /// Display names of the enums; the pages compare against these texts.
    /// </summary>
    public static class EnumsToNames
    {
        public static string GetNameOfOfferType(OfferType offerType)
        {
            return offerType switch
            {
                OfferType.Like => "Поставить лайк",
                OfferType.Friend => "Добавить в друзья",
                OfferType.Group => "Вступить в группу",
                OfferType.Comment => "Прокомментировать",
                OfferType.Repost => "Сделать репост",
                _ => "Тип задания не указан"
            };
        }

        public static string GetNameOfDepositReason(DepositReason depositReason)
        {
            return depositReason switch
            {
                DepositReason.BlockingPayment => "Оплата заказа",
                DepositReason.TaskCompletion => "Выполнение задания",
                DepositReason.ReferalReward => "Доход от реферала",
                DepositReason.DailyBonus => "Ежедневный бонус",
                DepositReason.PromoCode => "Бонус за промокод",
                DepositReason.Purchase => "Покупка монет",
                DepositReason.RewardedVideo => "Просмотр рекламы",
                DepositReason.OrderRefund => "Возврат резерва",
                _ => null
            };
        }
    }
}
