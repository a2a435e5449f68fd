namespace Library
{
    /// <summary>
    /// The kind of VK action an order asks for. The files name each kind in several generations;
    /// every alias shares its kind's value (the pickers rely on 0..5).
    /// </summary>
    public enum OfferType
    {
        None = 0, Any = None, Random = None, NotSpecified = None,
        Like = 1, Likes = Like, FavoriteMarkLike = Like,
        Friend = 2, Friends = Friend, AddFriend = Friend, Subscription = Friend,
        Group = 3, Groups = Group, JoinGroup = Group, SubscribeVkGroup = Group, Member = Group, Subscriber = Group,
        Comment = 4, Comments = Comment, Commentary = Comment, FavoriteMarkComment = Comment,
        Repost = 5, FavoriteMarkRepost = Repost
    }

    /// <summary>
    /// Same numbering as VK's sex field, so a VK value casts straight to it.
    /// </summary>
    public enum Gender
    {
        ALL = 0, Both = ALL,
        WOMAN = 1, Woman = WOMAN, Female = WOMAN,
        MAN = 2, Man = MAN, Male = MAN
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
