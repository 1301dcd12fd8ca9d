/*
 * Holds the name, device type, type and optional creator of an alarm scheme, three of them marked
 * Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor
{
    public class AlarmSchem
    {
        [Required]
        public string name { get; set; }

        [Required]
        public string deviceType { get; set; }

        public string creator { get; set; }

        [Required]
        public string type { get; set; }
    }
}
