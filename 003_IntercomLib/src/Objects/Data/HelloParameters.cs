/*
 * Collection of hello parameters keyed by Key, in which adding a parameter whose key already
 * exists replaces the earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IntercomLib.Objects.Data
{
    public class HelloParameters
    {
        private readonly Dictionary<string,HelloParameter> _parameters = new Dictionary<string, HelloParameter>();
        public int Count => _parameters.Count;

        public void Clear()
        {
            _parameters.Clear();
        }

        public void Add(HelloParameter helloParameter)
        {
            if(helloParameter == null)
            {
                throw new ArgumentNullException(nameof(helloParameter));
            }
            // A null Key makes the dictionary indexer throw ArgumentNullException.
            _parameters[helloParameter.Key] = helloParameter;
        }

        public HelloParameter[] ToArray()
        {
            // The array order follows dictionary enumeration, which is not guaranteed to match
            // insertion order.
            return _parameters.Values.ToArray();
        }
    }
}
