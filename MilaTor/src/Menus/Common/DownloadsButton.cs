/*
 * A clickable list button that carries a course item, a course record or a conversation, and
 * reports its clicks to the page that filled it. The constructor wires Clicked to SendToParent,
 * and each SetData overload stores the page to call back together with its payload.
 */
using System;
using MilaTor.Models;
using MilaTor.Scripts;
using TrainingSystem.Domain.Models;

namespace MilaTor.Menus.Common {
    public class DownloadsButton : DetailedButton {
        
        public DownloadsPage parent;

        public CourseData data;

        public CourseItem _courseItem;

        public ContactHistoryPage messageParent;
        public MessageThread messageThread;
        public Conversation conversation;
        public string subjectId;

        public DownloadsButton() {
            this.Clicked += SendToParent;
        }

        public void SetData(DownloadsPage page, CourseItem courseItem) {
            parent = page;
            _courseItem = courseItem;
        }
        public void SetData(DownloadsPage page, CourseData course) {
            parent = page;
            data = course;
        }

        public void SetData(ContactHistoryPage page, Conversation data) {
            messageParent = page;
            conversation = data;
            // The subject id is copied out when the button is filled; passing a null conversation
            // throws at this line.
            subjectId = data.SubjectId;
        }

        public void SendToParent(object sender, EventArgs e)
        {
            // The two checks are independent, so a button given both a downloads page and a
            // contact page notifies both; the downloads page receives _courseItem, which only the
            // CourseItem overload assigns.
            if(parent != null) {
                parent.DownloadButtonClicked(this,_courseItem);
            }
            if(messageParent != null) {
                messageParent.MessageButtonClicked(this,conversation);
            }
        }
    }
}
