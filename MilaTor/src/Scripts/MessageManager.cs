/*
 * Keeps two built-in sample message threads in memory and hands them to the app. FetchMessagesData
 * awaits the shared web request manager, then returns the in-memory array. SaveMessageData writes
 * that array as indented JSON to messages.json in the app data folder. LoadMessageData reads the
 * file back into messageThreadList, so it needs a prior save or an existing file.
 */
using System.Collections.Generic;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using MilaTor.Scripts;

using Xamarin.Essentials;
using System.Linq;

namespace MilaTor.Scripts
{
    public class MessageManager
    {
        /// <summary>
        /// Each DateTime is converted implicitly to the DateTimeOffset parameter using the device's
        /// local offset.
        /// </summary>
        public MessageThread[] messageThreads = new MessageThread[]
        {
            new MessageThread
            (
                "Thread 1", "Trainer 1", "Subject 1", new MessageItem[]
                {
                    new MessageItem
                    (
                        "You", "Response 1", new DateTime(2019, 3, 11)
                    ),
                    new MessageItem
                    (
                        "Trainer 1", "Response 2", new DateTime(2019, 3, 12)
                    ),
                    new MessageItem
                    (
                        "You", "Response 3", new DateTime(2019, 3, 14)
                    ),
                    new MessageItem
                    (
                        "Trainer 1", "Response 4", new DateTime(2019, 3, 15)
                    ),
                }
            ),
            new MessageThread
            (
                "Thread 2", "Trainer 2", "Subject 2",new MessageItem[]
                {
                    new MessageItem
                    (
                        "You", "Response 1", new DateTime(2019, 4, 21)
                    ),
                    new MessageItem
                    (
                        "Trainer 2", "Response 2", new DateTime(2019, 4, 22)
                    ),
                    new MessageItem
                    (
                        "You", "Response 3", new DateTime(2019, 4, 24)
                    ),
                    new MessageItem
                    (
                        "Trainer 2", "Response 4", new DateTime(2019, 4, 24)
                    ),
                }
            ),
        };

        readonly string messageDataPath = Path.Combine(FileSystem.AppDataDirectory, "messages.json");

        public List<MessageThread> messageThreadList = new List<MessageThread>();

        public async Task<MessageThread[]> FetchMessagesData()
        {
            // The result of GetDataAsync is not used; what comes back is the messageThreads field.
            await App.webRequestManager.GetDataAsync();

            return messageThreads;
        }

        /// <summary>
        /// Writes messageThreads, not messageThreadList, and turns any exception from serializing
        /// or writing into false.
        /// </summary>
        public Boolean SaveMessageData()
        {
            try
            {
                // serialize JSON directly to a json file
                var json = JsonConvert.SerializeObject(messageThreads, Formatting.Indented);
                File.WriteAllText(messageDataPath, json);
                return true;
            }
            catch { return false; }
        }

        public MessageThread[] LoadMessageData()
        {
            // Has no catch, so a missing file or invalid JSON throws to the caller. MessageThread
            // has only a parameterized constructor, so Json.NET builds it by matching constructor
            // parameter names to JSON properties.
            messageThreadList = JsonConvert.DeserializeObject<List<MessageThread>>(File.ReadAllText(messageDataPath));
            return messageThreadList.ToArray();
        }
    }
}
