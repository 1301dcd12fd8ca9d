/*
 * Holds a notice's integer id, its title and content text.
 */
namespace Panda.Monitor.ApplicationCore
{
    public class NoticeModel
    {
        public int id { get; set; }
        public string title { get; set; }
        public string content { get; set; }
    }
}
