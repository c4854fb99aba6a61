/*
 * Looks up a scaling function by name in a list that each call rebuilds with a single XFunction.
 */
using System.Collections.Generic;
using System.Linq;

namespace Comparer.Scaling
{
    class FunctionCollection
    {
        private List<AbstractFunction> Collection { get; set; }

        /// <summary>
        /// Never returns null: a name with no match yields a new AbstractFunction, so callers need
        /// no null check.
        /// </summary>
        public AbstractFunction Find(string name)
        {
            Collection = new List<AbstractFunction> {
                new XFunction()
            };
            var function = Collection.Where(x => x.Name == name)
                                        .FirstOrDefault();
            if (function != null)
            {
                return function;
            }
            else
            {
                return new AbstractFunction();
            }
        }

        public FunctionCollection()
        {
        }
    }
}
