/*
 * Carries a user's comment text tied to one offer by its integer id.
 */
namespace DataTransferObjectsLib
{
    public class CommentModerationDto
    {
        public string UserId { get; set; }
        public int OfferId { get; set; }
        public string Text { get; set; }
    }
}
