/*
 * Groups one conversation's messages with its title, trainer and subject; Json.NET builds it
 * through this only constructor when saved threads are loaded.
 */
using System;
using MilaTor;

namespace MilaTor.Scripts
{
    public class MessageThread
    {
        public String Title { get; set; }
        public String Trainer { get; set; }
        public string Subject { get; set; }
        public MessageItem[] Messages { get; set; }
        public MessageThread(string title, string trainer, string subject, MessageItem[] messages)
        {
            Title = title;
            Trainer = trainer;
            Subject = subject;
            Messages = messages;
        }
    }
}
