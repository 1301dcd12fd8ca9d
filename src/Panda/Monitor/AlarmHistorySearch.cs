/*
 * Holds the filters and paging for an alarm history query, with data-annotation Required marks on
 * the fields that validation must see.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor
{
    public class AlarmHistorySearch
    {
        [Required]
        public string deviceType { get; set; }

        [Required]
        public string level { get; set; }

        [Required]
        public string type { get; set; }

        [Required]
        public int pageIndex { get; set; }

        [Required]
        public int pageSize { get; set; }

        public int userID { get; set; }

        /// <summary>
        /// The date bounds are nullable, so Required rejects a request that leaves either out
        /// instead of letting it default to DateTime.MinValue.
        /// </summary>
        [Required]
        public DateTime? dateFrom { get; set; }

        [Required]
        public DateTime? dateTo { get; set; }

        public string deviceCode { get; set; }

        public string sensorName { get; set; }

        public string stationName { get; set; }

        public bool userAccess { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string status { get; set; }

        public bool getChild { get; set; }
    }
}
