namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// Alarm limits for each code. Every limit is nullable, so a code can carry only some of the
    /// four.
    /// </summary>
    public class T_Alarm_Dto
    {
        /// <summary>
        ///  编码
        /// </summary>
        public string Code { get; set; }//编码

        /// <summary>
        ///  阈值详细级别
        /// </summary>
        public int AlarmCount { get; set; }//阈值详细级别

        /// <summary>
        ///  下限
        /// </summary>
        public float? LowerLimit { get; set; }//下限

        /// <summary>
        ///  下下限
        /// </summary>
        public float? LowLowerLimit { get; set; }//下下限

        /// <summary>
        ///  上限
        /// </summary>
        public float? UpperLimit { get; set; }//上限

        /// <summary>
        ///  上上限
        /// </summary>
        public float? UpUpperLimit { get; set; }//上上限
    }
}
