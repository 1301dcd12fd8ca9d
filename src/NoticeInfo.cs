/*
 * Adds read and unread counts to a notice's id, title and content.
 */
namespace Panda.Monitor.ApplicationCore
{
    public class NoticeInfo : NoticeModel
    {
        public int read { get; set; }
        public int unread { get; set; }
    }
}
