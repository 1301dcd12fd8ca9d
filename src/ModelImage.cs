/*
 * Pairs an integer ID with a model file held as raw bytes.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore
{
    public class ModelImage
    {
        [Column("ID")]
        public int ID { get; set; }

        [Column("模型文件")]
        public byte[] bytes { get; set; }
    }
}
