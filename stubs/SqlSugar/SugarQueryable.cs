// Stand-in for the SqlSugarCore package (not served here): queries. Each loads the rows of the tables it names
// and filters, joins, orders and pages them in memory. A row is an array of entities, one per joined table
// (null where a left join found nothing); filters and orders apply in the order SQL would: where, then order by.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace SqlSugar
{
    internal class SugarQueryable<T> : ISugarQueryable<T>
    {
        protected readonly SqlSugarClient Client;
        protected Func<IEnumerable<object[]>> Source;
        protected readonly List<Tuple<Func<object[], object>, bool>> Orders;
        private readonly List<Action<List<T>>> includes = new List<Action<List<T>>>();
        private readonly PropertyInfo[] selected;
        private bool distinct;

        internal SugarQueryable(SqlSugarClient client, Func<IEnumerable<object[]>> source, List<Tuple<Func<object[], object>, bool>> orders, PropertyInfo[] selected = null)
        {
            Client = client;
            Source = source;
            Orders = orders;
            this.selected = selected;
        }

        public ISugarQueryable<T> Where(Expression<Func<T, bool>> expression)
        {
            Filter(expression);
            return this;
        }

        public ISugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression)
        {
            if (isWhere)
            {
                Filter(expression);
            }
            return this;
        }

        /// <summary>
        /// The stub's Navigate has only OneToMany, and it is the only kind handled here, unlike
        /// SqlSugar, which has other navigation kinds. The lambda must be a list property of the
        /// parameter, optionally followed by LINQ calls; those calls run in memory on each parent's
        /// loaded children. A parent whose key is null gets an empty list.
        /// </summary>
        public ISugarQueryable<T> Includes<TReturn1>(Expression<Func<T, List<TReturn1>>> include1)
        {
            var body = include1.Body;
            while (body is MethodCallExpression call)
            {
                body = call.Object ?? call.Arguments[0];
            }
            if (!(body is MemberExpression member) || member.Expression != include1.Parameters[0] || !(member.Member is PropertyInfo navigation))
            {
                throw new NotSupportedException("Includes takes x => x.Children, optionally followed by LINQ calls: " + include1);
            }
            var attribute = navigation.GetCustomAttribute<Navigate>() ?? throw new InvalidOperationException(navigation.Name + " has no [Navigate]");
            var childKey = EntityInfo.Get(typeof(TReturn1)).FindProperty(attribute.Name)
                ?? throw new InvalidOperationException(typeof(TReturn1).Name + " has no property " + attribute.Name);
            var parent = EntityInfo.Get(typeof(T));
            var parentKey = attribute.Name2 == null ? parent.Keys.FirstOrDefault()?.Property : parent.FindProperty(attribute.Name2);
            if (parentKey == null)
            {
                throw new InvalidOperationException(typeof(T).Name + " has no key for " + navigation.Name);
            }
            var children = Expression.Parameter(typeof(List<TReturn1>), "children");
            var shape = Expression.Lambda<Func<List<TReturn1>, List<TReturn1>>>(new Replace(member, children).Visit(include1.Body), children).Compile();
            includes.Add(parents =>
            {
                if (parents.Count == 0)
                {
                    return;
                }
                var byKey = Client.Load<TReturn1>().ToLookup(c => KeyText(childKey.GetValue(c)));
                foreach (var p in parents)
                {
                    var key = KeyText(parentKey.GetValue(p));
                    navigation.SetValue(p, shape(key == null ? new List<TReturn1>() : byKey[key].ToList()));
                }
            });
            return this;
        }

        /// <summary>
        /// Unlike SqlSugar, which puts this string into the SQL ORDER BY as written, this stub
        /// takes only comma-separated property names of T. It drops any table prefix and square
        /// brackets, sorts descending only when the second word is desc, and throws
        /// ArgumentException for any other name. It always reads the key from the first entity of
        /// the row, even after a join.
        /// </summary>
        public ISugarQueryable<T> OrderBy(string orderByFields)
        {
            var info = EntityInfo.Get(typeof(T));
            foreach (var field in (orderByFields ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var words = field.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var name = words[0].Substring(words[0].LastIndexOf('.') + 1).Trim('[', ']');
                var property = info.FindProperty(name) ?? throw new ArgumentException("Unknown order field: " + words[0]);
                bool descending = words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                Orders.Add(Tuple.Create<Func<object[], object>, bool>(row => property.GetValue(row[0]), descending));
            }
            return this;
        }

        public ISugarQueryable<T> OrderByDescending(Expression<Func<T, object>> expression)
        {
            Order(expression, true);
            return this;
        }

        public ISugarQueryable<T> Distinct()
        {
            distinct = true;
            return this;
        }

        public ISugarQueryable<T, T2> LeftJoin<T2>(Expression<Func<T, T2, bool>> joinExpression)
        {
            return new SugarQueryable<T, T2>(Client, Join<T2>(joinExpression, true), Orders);
        }

        public ISugarQueryable<T, T2> InnerJoin<T2>(Expression<Func<T, T2, bool>> joinExpression)
        {
            return new SugarQueryable<T, T2>(Client, Join<T2>(joinExpression, false), Orders);
        }

        public T First()
        {
            return ToList().FirstOrDefault();
        }

        public Task<T> FirstAsync()
        {
            return Task.FromResult(First());
        }

        public Task<T> InSingleAsync(object pkValue)
        {
            var key = EntityInfo.Get(typeof(T)).Keys.FirstOrDefault() ?? throw new InvalidOperationException(typeof(T).Name + " has no primary key");
            var value = EntityInfo.ConvertValue(pkValue, key.Property.PropertyType);
            var prev = Source;
            Source = () => prev().Where(row => Equals(key.Property.GetValue(row[0]), value));
            return FirstAsync();
        }

        public bool Any()
        {
            return Rows().Any();
        }

        public List<T> ToList()
        {
            return Materialize(Rows());
        }

        public Task<List<T>> ToListAsync()
        {
            return Task.FromResult(ToList());
        }

        public Task<int> CountAsync()
        {
            return Task.FromResult(Rows().Count());
        }

        public Task<List<T>> ToPageListAsync(int pageIndex, int pageSize, RefAsync<int> totalNumber)
        {
            var rows = Rows().ToList();
            totalNumber.Value = rows.Count;
            return Task.FromResult(Materialize(rows.Skip(Math.Max(pageIndex - 1, 0) * pageSize).Take(pageSize)));
        }

        /// <summary>
        /// SqlSugar translates the lambda to SQL, but the stub runs it as compiled C# on each row.
        /// String tests therefore compare ordinally, as C# does, and not under a database
        /// collation.
        /// </summary>
        protected void Filter(LambdaExpression expression)
        {
            var test = RowLambda.Compile<bool>(expression);
            var prev = Source;
            Source = () => prev().Where(test);
        }

        protected void Order(LambdaExpression expression, bool descending)
        {
            foreach (var key in RowLambda.OrderKeys(expression))
            {
                Orders.Add(Tuple.Create(key, descending));
            }
        }

        protected Func<IEnumerable<object[]>> Join<TJoin>(LambdaExpression on, bool left)
        {
            var test = RowLambda.Compile<bool>(on);
            var prev = Source;
            return () =>
            {
                var right = Client.Load<TJoin>();
                return prev().SelectMany(row =>
                {
                    var matches = right.Select(item => Append(row, item)).Where(test).ToList();
                    return matches.Count == 0 && left ? new List<object[]> { Append(row, null) } : matches;
                });
            };
        }

        protected ISugarQueryable<TResult> Project<TResult>(LambdaExpression expression)
        {
            var project = RowLambda.Compile<TResult>(expression);
            var members = expression.Body is MemberInitExpression init ? init.Bindings.Select(b => b.Member).OfType<PropertyInfo>().ToArray() : null;
            return new SugarQueryable<TResult>(Client, () => Rows().Select(row => new object[] { project(row) }), new List<Tuple<Func<object[], object>, bool>>(), members);
        }

        /// <summary>
        /// The filtered rows, ordered, and without repeats when Distinct was asked (compared on the selected members).
        /// </summary>
        protected IEnumerable<object[]> Rows()
        {
            var rows = Source();
            IOrderedEnumerable<object[]> ordered = null;
            foreach (var order in Orders)
            {
                if (ordered == null)
                {
                    ordered = order.Item2 ? rows.OrderByDescending(order.Item1, Comparer<object>.Default) : rows.OrderBy(order.Item1, Comparer<object>.Default);
                }
                else
                {
                    ordered = order.Item2 ? ordered.ThenByDescending(order.Item1, Comparer<object>.Default) : ordered.ThenBy(order.Item1, Comparer<object>.Default);
                }
            }
            rows = ordered ?? rows;
            if (distinct)
            {
                var members = selected ?? EntityInfo.Get(typeof(T)).Properties.ToArray();
                rows = rows.GroupBy(row => row[0] == null ? null : members.Select(m => m.GetValue(row[0])).ToArray(), new ValuesComparer()).Select(g => g.First());
            }
            return rows;
        }

        private List<T> Materialize(IEnumerable<object[]> rows)
        {
            var list = rows.Select(row => (T)row[0]).ToList();
            foreach (var include in includes)
            {
                include(list);
            }
            return list;
        }

        private static object[] Append(object[] row, object item)
        {
            var result = new object[row.Length + 1];
            row.CopyTo(result, 0);
            result[row.Length] = item;
            return result;
        }

        private static string KeyText(object value)
        {
            return value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        private sealed class Replace : ExpressionVisitor
        {
            private readonly Expression from;
            private readonly Expression to;

            public Replace(Expression from, Expression to)
            {
                this.from = from;
                this.to = to;
            }

            public override Expression Visit(Expression node)
            {
                return node == from ? to : base.Visit(node);
            }
        }

        private sealed class ValuesComparer : IEqualityComparer<object[]>
        {
            public bool Equals(object[] x, object[] y)
            {
                return StructuralComparisons.StructuralEqualityComparer.Equals(x, y);
            }

            public int GetHashCode(object[] values)
            {
                return values == null ? 0 : StructuralComparisons.StructuralEqualityComparer.GetHashCode(values);
            }
        }
    }

    internal sealed class SugarQueryable<T, T2> : SugarQueryable<T>, ISugarQueryable<T, T2>
    {
        internal SugarQueryable(SqlSugarClient client, Func<IEnumerable<object[]>> source, List<Tuple<Func<object[], object>, bool>> orders)
            : base(client, source, orders)
        {
        }

        public new ISugarQueryable<T, T2> Where(Expression<Func<T, bool>> expression)
        {
            Filter(expression);
            return this;
        }

        public ISugarQueryable<T, T2> Where(Expression<Func<T, T2, bool>> expression)
        {
            Filter(expression);
            return this;
        }

        public new ISugarQueryable<T, T2> WhereIF(bool isWhere, Expression<Func<T, bool>> expression)
        {
            if (isWhere)
            {
                Filter(expression);
            }
            return this;
        }

        public ISugarQueryable<T, T2> WhereIF(bool isWhere, Expression<Func<T, T2, bool>> expression)
        {
            if (isWhere)
            {
                Filter(expression);
            }
            return this;
        }

        public ISugarQueryable<T, T2> OrderByDescending(Expression<Func<T, T2, object>> expression)
        {
            Order(expression, true);
            return this;
        }

        public ISugarQueryable<T, T2, T3> LeftJoin<T3>(Expression<Func<T, T2, T3, bool>> joinExpression)
        {
            return new SugarQueryable<T, T2, T3>(Client, Join<T3>(joinExpression, true), Orders);
        }

        public ISugarQueryable<T, T2, T3> InnerJoin<T3>(Expression<Func<T, T2, T3, bool>> joinExpression)
        {
            return new SugarQueryable<T, T2, T3>(Client, Join<T3>(joinExpression, false), Orders);
        }

        public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> expression)
        {
            return Project<TResult>(expression);
        }
    }

    internal sealed class SugarQueryable<T, T2, T3> : SugarQueryable<T>, ISugarQueryable<T, T2, T3>
    {
        internal SugarQueryable(SqlSugarClient client, Func<IEnumerable<object[]>> source, List<Tuple<Func<object[], object>, bool>> orders)
            : base(client, source, orders)
        {
        }

        public ISugarQueryable<T, T2, T3> Where(Expression<Func<T, T2, T3, bool>> expression)
        {
            Filter(expression);
            return this;
        }

        public new ISugarQueryable<T, T2, T3> WhereIF(bool isWhere, Expression<Func<T, bool>> expression)
        {
            if (isWhere)
            {
                Filter(expression);
            }
            return this;
        }

        public ISugarQueryable<T, T2, T3> WhereIF(bool isWhere, Expression<Func<T, T2, T3, bool>> expression)
        {
            if (isWhere)
            {
                Filter(expression);
            }
            return this;
        }

        public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, TResult>> expression)
        {
            return Project<TResult>(expression);
        }
    }
}
