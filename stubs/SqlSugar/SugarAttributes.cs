// Stand-in for the SqlSugarCore package (not served here): the mapping attributes the entity classes carry.
using System;

namespace SqlSugar
{
    /// <summary>
    /// The table of an entity class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTable : Attribute
    {
        public SugarTable()
        {
        }

        public SugarTable(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; set; }
    }

    /// <summary>
    /// The column of a property: its name, key, identity, and whether it is mapped or updated at all.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public string ColumnName { get; set; }

        public bool IsPrimaryKey { get; set; }

        public bool IsIdentity { get; set; }

        public bool IsIgnore { get; set; }

        /// <summary>
        /// Only for creating tables from the classes; the mapping does not use it.
        /// </summary>
        public bool IsNullable { get; set; }

        public bool IsOnlyIgnoreUpdate { get; set; }
    }

    public enum NavigateType
    {
        OneToMany
    }

    /// <summary>
    /// A child list that Includes loads: Name is the child's key property, Name2 the parent's
    /// (its primary key when not given).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Navigate : Attribute
    {
        public Navigate(NavigateType navigatType, string name)
        {
            NavigateType = navigatType;
            Name = name;
        }

        public Navigate(NavigateType navigatType, string name, string name2) : this(navigatType, name)
        {
            Name2 = name2;
        }

        public NavigateType NavigateType { get; }

        public string Name { get; }

        public string Name2 { get; }
    }
}
