/*
 * Holds a station type with an integer key, an SN string and a name.
 */
using Panda.Common;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.ApplicationCore
{
    public class SCADA_StationType : BaseEntity
    {
        [Key]
        public int ID { get; set; }

        public string SN { get; set; }

        public string Name { get; set; }
    }
}
