using System;

namespace DataTransferObjectsLib
{
    /// <summary>
    /// One public chat message; Id grows with each message, so the newest held Id asks for newer ones.
    /// </summary>
    public class ChatMessageDto
    {
        public int Id { get; set; }
        public string SenderId { get; set; }
        public string SenderName { get; set; }
        public string Message { get; set; }
        public DateTimeOffset DateCreated { get; set; }
    }
}
