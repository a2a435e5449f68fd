namespace Library
{
    /// <summary>
    /// The kind of VK action an order asks for; None is no kind (any task). The pickers rely on
    /// the values 0..5.
    /// </summary>
    public enum OfferType
    {
        None = 0,
        Like = 1,
        Friend = 2,
        Group = 3,
        Comment = 4,
        Repost = 5
    }

    /// <summary>
    /// Same numbering as VK's sex field, so a VK value casts straight to it.
    /// </summary>
    public enum Gender
    {
        ALL = 0,
        WOMAN = 1,
        MAN = 2
    }

    public enum PaymentCurrency
    {
        Coins = 0,
        InAppCurr = 1
    }

    public enum CompletionResult
    {
        NotCompleted = 0,
        CompletedSuccessfuly = 1
    }

    public enum DepositReason
    {
        BlockingPayment = 0,
        TaskCompletion = 1,
        ReferalReward = 2,
        DailyBonus = 3,
        PromoCode = 4,
        Purchase = 5,
        RewardedVideo = 6,
        OrderRefund = 7
    }

    public enum ReportOfferReason
    {
        Undefined = 0,
        InvalidAssignment = 1,
        InappropriateContent = 2,
        Skipping = 3
    }

    public enum PayoutProvider
    {
        Undefined = 0
    }

    public enum WithdrawalStatus
    {
        Undefined = 0
    }
}
