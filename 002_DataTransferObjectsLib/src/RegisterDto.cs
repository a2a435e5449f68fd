namespace DataTransferObjectsLib
{
    /// <summary>
    /// Email sign-in (Email, Password) and registration (all four fields).
    /// </summary>
    public class RegisterDto
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string ReferralCode { get; set; }
        public string Name { get; set; }
    }
}
