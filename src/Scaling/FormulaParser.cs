/*
 * Evaluates an arithmetic formula by recursive descent, with one method per precedence level.
 * ParseSum calls ParseProduct, which calls ParseFactor, which recurses into ParseSum for
 * parentheses. All three share Expression, Position and Value, which Calculate resets on each
 * call. One instance therefore handles calls one after another but not at the same time. Any text
 * left after the top-level sum is an error.
 */
using System;
using System.Globalization;

namespace Comparer.Scaling
{
    /// <summary>
    /// Evaluates a scaling expression such as "x*100/255" or "(x-128)/2": decimal numbers, + - * /
    /// with the usual precedence, unary minus and parentheses. A name such as x is resolved through
    /// FunctionCollection, and the function found gets the value handed to Calculate.
    /// </summary>
    class FormulaParser
    {
        /// <summary>
        /// Holds the expression with its spaces removed; Position indexes the next unread
        /// character.
        /// </summary>
        private string Expression;
        private int Position;
        /// <summary>
        /// Holds the x passed to Calculate, which is handed to every named function in the formula.
        /// </summary>
        private double Value;

        public FormulaParser()
        {
        }

        public double Calculate(string expression, double x)
        {
            Expression = expression.Replace(" ", "");
            Position = 0;
            Value = x;
            double result = ParseSum();
            if (Position < Expression.Length)
            {
                throw new FormatException("Unexpected '" + Expression[Position] + "' in " + expression);
            }
            return result;
        }

        /// <summary>
        /// Consumes op only when it is the next character, leaving Position unchanged otherwise.
        /// </summary>
        private bool Next(char op)
        {
            if (Position < Expression.Length && Expression[Position] == op)
            {
                Position++;
                return true;
            }
            return false;
        }

        private double ParseSum()
        {
            double result = ParseProduct();
            // Looping rather than recursing keeps subtraction left-associative: 10-4-3 gives
            // (10-4)-3 = 3.
            while (true)
            {
                if (Next('+'))
                    result += ParseProduct();
                else if (Next('-'))
                    result -= ParseProduct();
                else
                    return result;
            }
        }

        private double ParseProduct()
        {
            double result = ParseFactor();
            while (true)
            {
                // Division by zero yields infinity or NaN under double arithmetic rather than an
                // exception.
                if (Next('*'))
                    result *= ParseFactor();
                else if (Next('/'))
                    result /= ParseFactor();
                else
                    return result;
            }
        }

        private double ParseFactor()
        {
            // Unary minus applies to a single factor, so -x+40 with x=10 is (-10)+40 = 30.
            if (Next('-'))
            {
                return -ParseFactor();
            }
            if (Next('('))
            {
                double result = ParseSum();
                if (!Next(')'))
                {
                    throw new FormatException("Missing ')' in " + Expression);
                }
                return result;
            }
            int start = Position;
            // Letters, digits and dots form one token, so 1.2.3 is read whole and then fails to
            // parse, and 2x is rejected as a number.
            while (Position < Expression.Length && (char.IsLetterOrDigit(Expression[Position]) || Expression[Position] == '.'))
            {
                Position++;
            }
            string token = Expression.Substring(start, Position - start);
            if (token.Length == 0)
            {
                throw new FormatException("Missing operand at " + start + " in " + Expression);
            }
            // A token starting with a letter is a name, upper-cased so that x and X resolve alike;
            // it is looked up again on every occurrence.
            if (char.IsLetter(token[0]))
            {
                AbstractFunction function = new FunctionCollection().Find(token.ToUpperInvariant());
                return function.calculate(new double[] { Value });
            }
            double number;
            // AllowDecimalPoint admits no sign or exponent, so signs come only from ParseFactor's
            // unary minus.
            if (!double.TryParse(token, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out number))
            {
                throw new FormatException("Bad number '" + token + "' in " + Expression);
            }
            return number;
        }
    }
}
