/*
 * Request body for a password change: the account email with its old and new password, as sent by
 * Helper.ChangePassword.
 */
namespace DataTransferObjectsLib
{
    public class ChangePasswordDto
    {
        public string Email { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
