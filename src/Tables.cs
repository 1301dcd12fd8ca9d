/*
 * Describes a named table entry with alias, style, Office and web templates and an interface
 * string. ToString returns only the name, so a null Name gives null. Equality runs through
 * DataConvert.CompareString field by field.
 */
using Panda.Common;
using System;

namespace Panda.Monitor.ApplicationCore
{
    public class Tables : IEquatable<Tables>
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string Style { get; set; }
        public string OfficeTmpl { get; set; }
        public string WebTmpl { get; set; }
        public string Interface { get; set; }
        public override string ToString()
        {
            return this.Name;
        }
        /// <summary>
        /// Name is compared with true as the last argument, and Alias, OfficeTmpl, WebTmpl and
        /// Interface with false. ID and Style are never compared, so entries differing only there
        /// count as equal.
        /// </summary>
        public bool Equals(Tables other)
        {
            // A null argument returns false before any field is read.
            if (other == null)
                return false;
            if (DataConvert.CompareString(Name, other.Name, true) != 0)
                return false;
            if (DataConvert.CompareString(Alias, other.Alias, false) != 0)
                return false;
            if (DataConvert.CompareString(OfficeTmpl, other.OfficeTmpl, false) != 0)
                return false;
            if (DataConvert.CompareString(WebTmpl, other.WebTmpl, false) != 0)
                return false;
            if (DataConvert.CompareString(Interface, other.Interface, false) != 0)
                return false;
            return true;
        }
    }
}
