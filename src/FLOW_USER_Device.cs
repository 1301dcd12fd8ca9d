/*
 * Maps rows of the FLOW_USER_Device table, each linking a device code to an integer station ID and
 * user ID, with column names matching the property names.
 */
using Panda.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    [Table("FLOW_USER_Device")]
    public class FLOW_USER_Device
    {
        [Column("DeviceCode")]
        public string DeviceCode { get; set; }

        [Column("StationId")]
        public int StationId { get; set; }

        [Column("UserId")]
        public int UserId { get; set; }
    }
}
