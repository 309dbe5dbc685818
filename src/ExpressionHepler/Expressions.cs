using System;
using System.Data;

namespace GALBERIX.Monitoring.Utility.ExpressionHepler
{
    /// <summary>
    /// Evaluates arithmetic expressions.
    /// </summary>
    internal static class Expressions
    {
        /// <summary>
        /// Evaluates numbers, + - * /, parentheses and spaces; throws on an expression it cannot
        /// evaluate.
        /// </summary>
        public static double Calculate(string expression)
        {
            return Convert.ToDouble(new DataTable().Compute(expression, string.Empty));
        }
    }
}
