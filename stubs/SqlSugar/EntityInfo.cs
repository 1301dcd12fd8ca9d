// Stand-in for the SqlSugarCore package (not served here): how an entity class maps to its table. Names come
// from [SugarTable]/[SugarColumn], else [Table]/[Column], else the class/property name; ignored, [NotMapped] and
// navigation properties are not columns; keys from IsPrimaryKey or [Key]; identity from IsIdentity,
// [DatabaseGenerated(Identity)], or (as EF does) a lone [Key] of type int or long that sets neither.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SqlSugar
{
    internal sealed class EntityColumn
    {
        public PropertyInfo Property { get; set; }

        public string ColumnName { get; set; }

        public bool IsPrimaryKey { get; set; }

        public bool IsIdentity { get; set; }

        public bool IsOnlyIgnoreUpdate { get; set; }
    }

    /// <summary>
    /// Internal here, while SqlSugar's own EntityInfo is public and exposes DbTableName and a list
    /// of EntityColumnInfo, so code written against those members finds nothing matching in this
    /// stub.
    /// </summary>
    internal sealed class EntityInfo
    {
        private static readonly ConcurrentDictionary<Type, EntityInfo> Cache = new ConcurrentDictionary<Type, EntityInfo>();

        private EntityInfo(Type type)
        {
            Type = type;
            TableName = NotEmpty(type.GetCustomAttribute<SugarTable>()?.TableName)
                ?? NotEmpty(type.GetCustomAttribute<TableAttribute>()?.Name)
                ?? type.Name;
            Properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name)
                .Select(g => g.First())
                .ToList();
            var keys = Properties.Where(p => p.GetCustomAttribute<KeyAttribute>() != null).ToList();
            Columns = new List<EntityColumn>();
            foreach (var p in Properties)
            {
                var sugar = p.GetCustomAttribute<SugarColumn>();
                if (p.GetSetMethod() == null || p.GetGetMethod() == null || sugar?.IsIgnore == true
                    || p.GetCustomAttribute<NotMappedAttribute>() != null || p.GetCustomAttribute<Navigate>() != null
                    || !IsScalar(p.PropertyType))
                {
                    continue;
                }
                var generated = p.GetCustomAttribute<DatabaseGeneratedAttribute>();
                bool efKey = keys.Contains(p) && sugar?.IsPrimaryKey != true;
                Columns.Add(new EntityColumn
                {
                    Property = p,
                    ColumnName = NotEmpty(sugar?.ColumnName) ?? NotEmpty(p.GetCustomAttribute<ColumnAttribute>()?.Name) ?? p.Name,
                    IsPrimaryKey = sugar?.IsPrimaryKey == true || keys.Contains(p),
                    IsIdentity = sugar?.IsIdentity == true
                        || generated?.DatabaseGeneratedOption == DatabaseGeneratedOption.Identity
                        || (efKey && keys.Count == 1 && generated == null && (p.PropertyType == typeof(int) || p.PropertyType == typeof(long))),
                    IsOnlyIgnoreUpdate = sugar?.IsOnlyIgnoreUpdate == true
                });
            }
        }

        public Type Type { get; }

        public string TableName { get; }

        /// <summary>
        /// Every public property, mapped or not.
        /// </summary>
        public List<PropertyInfo> Properties { get; }

        public List<EntityColumn> Columns { get; }

        public List<EntityColumn> Keys => Columns.Where(c => c.IsPrimaryKey).ToList();

        public EntityColumn Identity => Columns.FirstOrDefault(c => c.IsIdentity);

        public static EntityInfo Get(Type type)
        {
            return Cache.GetOrAdd(type, t => new EntityInfo(t));
        }

        /// <summary>
        /// The property named by a column name or a property name, case-insensitive, or null.
        /// </summary>
        public PropertyInfo FindProperty(string name)
        {
            return Columns.FirstOrDefault(c => string.Equals(c.ColumnName, name, StringComparison.OrdinalIgnoreCase))?.Property
                ?? Properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds an entity from a row read as "SELECT [column] AS [Property]".
        /// </summary>
        public object Materialize(IDictionary<string, object> row)
        {
            var entity = Activator.CreateInstance(Type);
            foreach (var column in Columns)
            {
                if (row.TryGetValue(column.Property.Name, out var value) && value != null && value != DBNull.Value)
                {
                    column.Property.SetValue(entity, ConvertValue(value, column.Property.PropertyType));
                }
            }
            return entity;
        }

        public static object ConvertValue(object value, Type type)
        {
            if (value == null || value == DBNull.Value)
            {
                return null;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (type == typeof(Guid))
            {
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            }
            if (type == typeof(bool) && value is string flag && long.TryParse(flag, out var number))
            {
                return number != 0;
            }
            if (type == typeof(DateTimeOffset))
            {
                return DateTimeOffset.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static bool IsScalar(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);
        }

        private static string NotEmpty(string name)
        {
            return string.IsNullOrWhiteSpace(name) ? null : name;
        }
    }
}
