/*
 * Maps the station attention table, where each row links a station ID to a user ID under an
 * integer key.
 */
using Panda.Common;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    [Table("SCADA_StationAttention")]
    public class StationAttention : BaseEntity
    {
        [Key]
        public int Id { get; set; }

        public int StationId { get; set; }

        public int UserId { get; set; }
    }

}
