/*
 * Maps one feedback entry to the SCADA_AlertFeedBack table through data-annotation attributes. It
 * stores who gave the feedback, when it was given, and the text, with the user capped at 100
 * characters and the content at 1000.
 */
using Panda.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{[Table("SCADA_AlertFeedBack")]
  public  class AlarmFeedBackEntity:BaseEntity
    {
        /// <summary>
        /// Key marks ID as the primary key, and Column binds it to the column named ID.
        /// </summary>
        [Key]
        [Column("ID")]
        public int ID { get; set; }
        /// <summary>
        /// 反馈人
        /// </summary>
        [Column("反馈人")]
        [StringLength(100)]
        public string FeedbackUser { get; set; }

        /// <summary>
        /// 反馈时间
        /// </summary>
        [Column("反馈时间")]
        public DateTime FeedbackTime { get; set; }

        /// <summary>
        /// 反馈内容
        /// </summary>
        [Column("反馈内容")]
        [StringLength(1000)]
        public string FeedbackContent { get; set; }

    }
}
