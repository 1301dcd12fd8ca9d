/*
 * A directory entry with a text label and a list of text/value children; the list is created
 * inline, so a new instance starts with it empty.
 */
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class PathFiles
    {
        /// <summary>
        /// 目录名
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// 目录列表
        /// </summary>
        public List<ChildFile> list { get; set; } = new List<ChildFile>();
    }

    public class ChildFile
    {
        public string text { get; set; }
        public string value { get; set; }
    }
}
