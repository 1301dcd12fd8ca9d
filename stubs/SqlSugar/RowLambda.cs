// Stand-in for the SqlSugarCore package (not served here): the query lambdas run in memory over rows of entities
// (one per joined table). They are compiled with SQL's treatment of NULL: a member read or method call on a null
// value taken from a row (a left join that found nothing, an empty column) gives the default value instead of an
// exception. Values the caller's own variables hold are used as they are.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SqlSugar
{
    internal static class RowLambda
    {
        /// <summary>
        /// Compiles (a, b, …) => body into a function of the row array { a, b, … }.
        /// </summary>
        public static Func<object[], TResult> Compile<TResult>(LambdaExpression lambda)
        {
            var row = Expression.Parameter(typeof(object[]), "row");
            var map = new Dictionary<ParameterExpression, Expression>();
            for (int i = 0; i < lambda.Parameters.Count; i++)
            {
                map[lambda.Parameters[i]] = Expression.Convert(Expression.ArrayIndex(row, Expression.Constant(i)), lambda.Parameters[i].Type);
            }
            var body = new NullSafe(map).Visit(lambda.Body);
            if (body.Type != typeof(TResult))
            {
                body = Expression.Convert(body, typeof(TResult));
            }
            return Expression.Lambda<Func<object[], TResult>>(body, row).Compile();
        }

        /// <summary>
        /// The keys of an ordering lambda: each member of new { a.X, b.Y }, or the body itself.
        /// </summary>
        public static List<Func<object[], object>> OrderKeys(LambdaExpression lambda)
        {
            var body = lambda.Body;
            while (body.NodeType == ExpressionType.Convert)
            {
                body = ((UnaryExpression)body).Operand;
            }
            var parts = body is NewExpression anonymous && anonymous.Arguments.Count > 0 ? anonymous.Arguments.ToList() : new List<Expression> { body };
            return parts.Select(p => Compile<object>(Expression.Lambda(p, lambda.Parameters))).ToList();
        }

        private sealed class NullSafe : ExpressionVisitor
        {
            private readonly Dictionary<ParameterExpression, Expression> map;

            public NullSafe(Dictionary<ParameterExpression, Expression> map)
            {
                this.map = map;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return map.TryGetValue(node, out var replacement) ? replacement : node;
            }

            protected override Expression VisitMember(MemberExpression node)
            {
                var target = Visit(node.Expression);
                if (target == null || !FromRow(target)
                    || (target.Type.IsValueType && !(Nullable.GetUnderlyingType(target.Type) != null && node.Member.Name == "Value")))
                {
                    return node.Update(target);
                }
                return Guard(target, value => node.Update(value));
            }

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                var target = Visit(node.Object);
                var arguments = Visit(node.Arguments);
                if (target == null || !FromRow(target) || target.Type.IsValueType || node.Type == typeof(void))
                {
                    return node.Update(target, arguments);
                }
                return Guard(target, value => node.Update(value, arguments));
            }

            private static bool FromRow(Expression expression)
            {
                var finder = new ParameterFinder();
                finder.Visit(expression);
                return finder.Found;
            }

            private static Expression Guard(Expression target, Func<Expression, Expression> use)
            {
                var value = Expression.Variable(target.Type, "value");
                var result = use(value);
                Expression isNull = target.Type.IsValueType
                    ? Expression.Not(Expression.Property(value, "HasValue"))
                    : Expression.ReferenceEqual(value, Expression.Constant(null, target.Type));
                return Expression.Block(result.Type, new[] { value },
                    Expression.Assign(value, target),
                    Expression.Condition(isNull, Expression.Default(result.Type), result));
            }
        }

        private sealed class ParameterFinder : ExpressionVisitor
        {
            public bool Found { get; private set; }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }
    }
}
