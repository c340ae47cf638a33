/*
 * Holds one server reply: a list of course items plus a token and its expiry, both kept as
 * strings.
 */
using System.Collections.Generic;

namespace MilaTor.Models
{
    public class AppServerResponse
    {
        public List<CourseItem> courses { get; set; }
        public string token { get; set; }
        public string expiry { get; set; }
    }
}
