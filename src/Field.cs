/*
 * Holds one form field's name, alias, group, layout spans, edit rules and unusual-value settings,
 * and decides how the field is shown and compared. ToString picks the display text from Alias and
 * Name. Equals checks most settings one by one but leaves out ID, StoreType, Order, ExceptionEvent
 * and ExceptionEventFields, so two fields that differ only in ID or order still count as equal.
 */
using System;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    /// <summary>
    /// 字段
    /// </summary>
    public class Field : IEquatable<Field>
    {
        /// <summary>
        /// 字段标识（MF）
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 字段名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 字段别名
        /// </summary>
        public string Alias { get; set; }
        /// <summary>
        /// 字段分组
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// 存储类型
        /// </summary>
        public string StoreType { get; set; }
        /// <summary>
        /// 字段形态
        /// </summary>
        public string Shape { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 独立配置项
        /// </summary>
        public string Config { get; set; }
        /// <summary>
        /// 默认值
        /// </summary>
        public string Preset { get; set; }

        /// <summary>
        /// 行跨度，在当前类的继承类中提供默认值
        /// </summary>
        public int RowSpan { get; set; } = 1;
        /// <summary>
        /// 列跨度，在当前类的继承类中提供默认值
        /// </summary>
        public int ColSpan { get; set; } = 1;
        /// <summary>
        /// 是否只读
        /// </summary>
        public bool ReadOnly { get; set; }
        /// <summary>
        /// 校验逻辑
        /// </summary>
        public string ValidationRule { get; set; }
        /// <summary>
        /// 处理后可编辑
        /// </summary>
        public bool EditableLater { get; set; }
        /// <summary>
        /// 是否同步到两个表
        /// </summary>
        public int SyncEvent { get; set; }

        /// <summary>
        /// 非常见值
        /// </summary>
        public string ExceptionValue { get; set; }
        /// <summary>
        /// 出现非常见值
        /// </summary>
        public string ExceptionEvent { get; set; }
        /// <summary>
        /// 出现非常见值字段
        /// </summary>
        public string ExceptionEventFields { get; set; }
        /// <summary>
        /// 顺序
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// 显示时优先显示名称
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null or empty alias falls back to Name; for example, Name "Flow" with Alias ""
            // shows "Flow".
            if (string.IsNullOrEmpty(Alias))
            {
                return Name;
            }
            if (Alias == Name)
            {
                return Name;
            }
            // Only a non-empty alias that differs from Name gets here; for example, Name "Flow"
            // with Alias "Inlet flow" shows "Inlet flow".
            return Alias;
        }

        /// <summary>
        /// 比较两个字段是否相等
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Field other)
        {
            // other is read without a null check, so callers must pass a non-null field. The
            // checks run in a fixed order and return false at the first difference. Name, Shape
            // and ValidationRule pass an extra true to DataConvert.CompareString, which the other
            // string checks do not.
            if (DataConvert.CompareString(Name, other.Name, true) != 0)
                return false;

            if (DataConvert.CompareString(Alias, other.Alias) != 0)
                return false;

            if (DataConvert.CompareString(Group, other.Group) != 0)
                return false;

            if (DataConvert.CompareString(Shape, other.Shape, true) != 0)
                return false;

            if (DataConvert.CompareString(Unit, other.Unit) != 0)
                return false;

            if (DataConvert.CompareString(Config, other.Config) != 0)
                return false;

            if (DataConvert.CompareString(Preset, other.Preset) != 0)
                return false;

            // Spans and flags are compared by value, so RowSpan 1 against RowSpan 2 returns false
            // even when every string matches.
            if (RowSpan != other.RowSpan)
                return false;

            if (ColSpan != other.ColSpan)
                return false;

            if (ReadOnly != other.ReadOnly)
                return false;

            if (DataConvert.CompareString(ValidationRule, other.ValidationRule, true) != 0)
                return false;

            if (EditableLater != other.EditableLater)
                return false;

            if (SyncEvent != other.SyncEvent)
                return false;

            // ExceptionValue uses the plain string != operator instead of
            // DataConvert.CompareString. That makes it an exact ordinal match in which null and ""
            // count as different.
            if (ExceptionValue != other.ExceptionValue)
                return false;

            // Reached only when every compared property matches.
            return true;
        }
    }
}
