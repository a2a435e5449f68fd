/*
 * One notification as GetNotifications returns them: id, title, detail, text and the creation time
 * with its offset.
 */
using System;

namespace DataTransferObjectsLib
{
    public class NotificationDto
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public string Text { get; set; }
        public DateTimeOffset DateCreated { get; set; }
    }
}
