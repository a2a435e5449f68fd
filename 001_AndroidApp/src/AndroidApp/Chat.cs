/*
 * Client side of a chat. Every fetched message goes into one static SortedList keyed by message
 * id, so all Chat instances share the same history. GetMess loads the whole history.
 * StartReceiving then polls each second for messages newer than the highest stored id and raises
 * MessageReceived with how many arrived, and SendMessage posts new text. StopReceiving and a later
 * StartReceiving end a running poll loop through the IsOnline flag and the receivingRun counter,
 * which the loop rereads on each pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DataTransferObjectsLib;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace AndroidApp
{
    public sealed class Chat
    {
        /// <summary>
        /// Static and sorted by id, so the last entry always holds the highest id. SortedList.Add
        /// throws ArgumentException when an id is already present.
        /// </summary>
        static SortedList<int, Message> messages = new();
        private readonly string BaseChatAddress;
        bool IsOnline;
        /// <summary>
        /// Each StartReceiving increments this. A loop keeps running only while the value it
        /// captured still equals this one.
        /// </summary>
        int receivingRun;
        /// <summary>
        /// Raised from the polling task, not the UI thread. It carries the number of messages just
        /// added, or the whole count on a notifyAll start.
        /// </summary>
        public event Action<int> MessageReceived;
        public Chat(string baseChatAddress)
        {
            BaseChatAddress = baseChatAddress;
            IsOnline = false;
        }

        /// <summary>
        /// Returns the newest count messages in ascending id order: the values are reversed, the
        /// first count are taken, then the list is reversed back. With ids 1 to 5 and count 2 the
        /// result is 4, 5; a count of zero or less gives an empty list.
        /// </summary>
        public ICollection<Message> GetLatestMessages(int count)
        {
            List<Message> resultList = new List<Message>(messages.Values);
            resultList.Reverse();
            List<Message> returnList = new List<Message>();
            for (int i = 0; i < count && i < resultList.Count; i++)
            {
                returnList.Add(resultList[i]);
            }
            returnList.Reverse();
            return returnList;
        }

        /// <summary>
        /// Returns false on any non-success status, or when the server cannot be reached. The sender
        /// id and name come from the message, and the send time is set here in UTC.
        /// </summary>
        public async Task<bool> SendMessage(Message message, string jwtToken)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + jwtToken);
                HttpResponseMessage sendingResult;
                try { sendingResult = await client.PostAsJsonAsync(BaseChatAddress + "PostMessage/", new ChatMessageDto() { Message = message.MessageText, DateCreated = DateTimeOffset.UtcNow, SenderId = message.SenderId, SenderName = message.SenderName }); }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException) { return false; }
                if (!sendingResult.IsSuccessStatusCode)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Only sets the flag. If called within the one-second delay after StopReceiving, the old
        /// loop carries on. A loop that has already left its while condition is not restarted; that
        /// needs StartReceiving.
        /// </summary>
        public void ResumeReceiving()
        {
            IsOnline = true;
        }

        public void StopReceiving()
        {
            IsOnline = false;
        }

        public async Task<ICollection<Message>> GetMess()
        {
            using HttpClient client = new HttpClient();
            // Id 0 asks for the whole history, the same request the poll loop makes when nothing
            // is stored. If the reply holds an id already in messages, Add throws.
            var resultOfRequest = await client.PostAsJsonAsync(BaseChatAddress + "GetMessage/", new ChatMessageDto() { Id = 0 });
            var resultOfRequestString = await resultOfRequest.Content.ReadAsStringAsync();
            var messagesDeserialized = JsonConvert.DeserializeObject<ICollection<ChatMessageDto>>(resultOfRequestString);
            foreach (var message in messagesDeserialized)
            {
                messages.Add(message.Id, new Message(message.SenderId, message.SenderName, message.Message, message.DateCreated, message.Id));
            }
            return messages.Values.ToList();
        }

        /// <summary>
        /// Starts a background loop that polls until StopReceiving clears IsOnline or a later start
        /// replaces it. Each poll asks for messages after the newest held id; with an empty history,
        /// LastOrDefault gives key 0.
        /// </summary>
        public void StartReceiving(bool notifyAll = false)
        {
            IsOnline = true;
            var run = ++receivingRun;
            Task.Factory.StartNew(async () =>
            {
                int latestMessageAdded = messages.LastOrDefault().Key;
                while (IsOnline && run == receivingRun)
                {
                    if (notifyAll && messages.Count > 0)
                    {
                        MessageReceived.Invoke(messages.Count);
                        notifyAll = false;
                        // Skips the request and the delay once, so the first real poll follows at
                        // once.
                        continue;
                    }
                    notifyAll = false;                    
                    try
                    {
                        using HttpClient client = new HttpClient();
                        var response = await client.PostAsJsonAsync(BaseChatAddress + "GetMessage/", new ChatMessageDto() {Id = latestMessageAdded });
                        // A continue inside try still runs the finally block, so an empty or
                        // failed reply also waits one second before the next poll.
                        if (response.StatusCode == HttpStatusCode.NoContent || !response.IsSuccessStatusCode)
                            continue;
                        var messagesDeserialized = JsonConvert.DeserializeObject<ICollection<ChatMessageDto>>( await response.Content.ReadAsStringAsync());
                        // A newer StartReceiving may have begun during the awaits. This loop then
                        // exits without touching the shared list.
                        if (run != receivingRun)
                            break;
                        foreach(var message in messagesDeserialized)
                        {
                            messages.Add(message.Id, new Message(message.SenderId, message.SenderName, message.Message, message.DateCreated, message.Id));
                        }
                        // Moves the cursor to the highest stored id, so the next request asks only
                        // for later messages.
                        latestMessageAdded = messages.LastOrDefault().Key;
                        MessageReceived.Invoke(messagesDeserialized.Count);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Paces polling at about one request per second, including after the
                        // errors that the empty catch drops.
                        await Task.Delay(TimeSpan.FromSeconds(1));
                    }
                }
            });
        }
    }
}
