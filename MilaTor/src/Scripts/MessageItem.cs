/*
 * Holds one message of a thread: its sender, its text and when it was sent; the empty constructor
 * lets a deserializer create it before filling the properties.
 */
using System;
using MilaTor;

namespace MilaTor.Scripts
{
    public class MessageItem
    {
        public String Sender { get; set; }
        public String Message { get; set; }

        public DateTimeOffset Date { get; set; }
        public MessageItem(String sender, String message, DateTimeOffset date)
        {
            Sender = sender;
            Message = message;
            Date = date;
        }

        public MessageItem()
        {
        }
    }
}
