// Stand-in for the two extension methods that the API uses from Z.Expressions.Eval, which needs a
// paid licence key. The condition text is parsed by System.Linq.Dynamic.Core.
using System.Collections.Generic;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace System.Linq
{
    public static class DynamicQueryableExtensions
    {
        /// <summary>
        /// Filters by a condition given as text, such as "w.IsMap == false && w.Removed == false",
        /// written with the lambda's own parameter name.
        /// </summary>
        public static IQueryable<T> WhereDynamic<T>(this IQueryable<T> source, Expression<Func<T, string>> condition)
        {
            var text = condition.Compile()(default);
            // A single-quoted literal of more than one character is a string, not a char.
            text = Regex.Replace(text, "'([^']{2,})'", "\"$1\"");
            var parameter = Expression.Parameter(typeof(T), condition.Parameters[0].Name);
            var predicate = (Expression<Func<T, bool>>)DynamicExpressionParser.ParseLambda(new[] { parameter }, typeof(bool), text);
            return source.Where(predicate);
        }

        public static T FirstOrDefaultDynamic<T>(this IEnumerable<T> source)
        {
            return source.FirstOrDefault();
        }
    }
}
