/*
 * Display model for one chat message, built from server data in Chat. It stores the text, the
 * sender and a preformatted send time, and picks a row colour from the sender id.
 */
using Xamarin.Forms;
using System;

namespace AndroidApp
{
    public class Message
    {
        public int Id { get; set; }
        public string SenderId { get; set; }
        public string SenderName { get; set; }
        public string MessageText { get; set; }
        public string SenderAndText { get; set; }
        public string ColorToHighlighting { get; set; }
        public string DateCreated { get; set; }
        public Message(string senderId, string senderName, string message, DateTimeOffset dateCreated, int messageId = 0)
        {
            SenderId = senderId;
            SenderName = senderName;
            MessageText = message;
            // The pattern gives day, month and four-digit year separated by colons, then hour and
            // minute in 24-hour form.
            DateCreated = dateCreated.ToString("dd:MM:yyyy, HH:mm");
            // Holds only the message text, with null turned into an empty string; the sender name
            // is not added.
            SenderAndText = message ?? "";
            // Messages from one fixed sender id get #BBC5D2; every other sender gets white.
            ColorToHighlighting = SenderId == "94ca70c0-9704-4a1e-ab33-c3008355219d" ? "#BBC5D2" : "#ffffff";
            Id = messageId;
            
        }

        void GetMessFrameColor()
        {

        }
    }
}
