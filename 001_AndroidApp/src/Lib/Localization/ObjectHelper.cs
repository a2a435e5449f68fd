/*
 * Turns the argument given to a text lookup into a set of named values. ParameterSet lowercases
 * each key on read and write, so lookups ignore case. DicitionaryParameterSet stores the entries
 * in a dictionary, and ParameterValue wraps each value without nesting wrappers.
 * CoreTextManager.Get reads placeholders through Contains and GetObject.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Lib.Localization
{
    public static class ObjectHelper
    {
        /// <summary>
        /// Turns the values given to a text lookup into named parameters: null gives an empty set,
        /// an array is keyed by index, a dictionary by its keys and any other object by its public
        /// properties (also by index when addWithIndex is set).
        /// </summary>
        public static ParameterSet ParamsToParameterSet(object data, bool addWithIndex = false)
        {
            // Without this check a string would fall through to the property branch and be read as
            // its Length property.
            if (data is string)
                throw new ArgumentException("A string cannot be turned into parameters.", nameof(data));

            if (data is ParameterSet set)
                return set;

            // Keys pass through SetObject, so they are lowercased like all others.
            if (data is IDictionary<string, object> dict)
                return new DicitionaryParameterSet(dict);

            var result = new DicitionaryParameterSet();

            // Keyed by position: { "a", 5 } gives "0" → "a" and "1" → 5.
            if (data is object[] array)
            {
                for (int i = 0; i < array.Length; i++)
                    result.SetObject(i.ToString(), array[i]);
            }
            else if (data != null)
            {
                int index = 0;

                foreach (var property in data.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Write-only properties and indexers are skipped, since GetValue cannot read
                    // them without a getter or index arguments.
                    if (!property.CanRead || property.GetIndexParameters().Length > 0)
                        continue;

                    var value = property.GetValue(data);

                    // UserName is stored as "username"; with addWithIndex the value is also stored
                    // under its running position among the readable properties.
                    result.SetObject(property.Name, value);

                    if (addWithIndex)
                        result.SetObject((index++).ToString(), value);
                }
            }

            return result;
        }
    }

    public abstract class ParameterSet
    {
        public abstract IEnumerable<string> Keys { get; }

        public abstract bool Contains(string key);

        protected abstract ParameterValue GetInternal(string key);

        protected abstract void SetInternal(string key, ParameterValue value);

        /// <summary>
        /// A missing key reads as a wrapper around null, never as null.
        /// </summary>
        public ParameterValue this[string key]
        {
            get
            {
                key = key.ToLowerInvariant();

                ParameterValue value = GetInternal(key);

                return value ?? ParameterValue.Wrap(null);
            }

            set
            {
                key = key.ToLowerInvariant();

                SetInternal(key, value);
            }
        }

        public object GetObject(string key)
        {
            var value = this[key];

            return value != null ? value.Value : null;
        }

        public void SetObject(string key, object value)
        {
            this[key] = ParameterValue.Wrap(value);
        }

        protected ParameterSet() { }
    }

    public class DicitionaryParameterSet : ParameterSet
    {
        private IDictionary<string, ParameterValue> _values;

        public DicitionaryParameterSet()
        {
            _values = new Dictionary<string, ParameterValue>();
        }

        public DicitionaryParameterSet(IDictionary<string, object> values)
            : this()
        {
            foreach (var kvp in values)
            {
                SetObject(kvp.Key, kvp.Value);
            }
        }

        public override IEnumerable<string> Keys
        {
            get { return _values.Keys; }
        }

        public override bool Contains(string key)
        {
            // Lowercases itself because it bypasses the indexer, matching how keys were stored.
            return _values.ContainsKey(key == null ? key : key.ToLowerInvariant());
        }

        protected override ParameterValue GetInternal(string key)
        {
            ParameterValue value;

            return _values.TryGetValue(key, out value) ? value : null;
        }

        protected override void SetInternal(string key, ParameterValue value)
        {
            _values[key] = value;
        }

        public static implicit operator DicitionaryParameterSet(Dictionary<string, object> dict)
        {
            return new DicitionaryParameterSet(dict);
        }
    }

    /// <summary>
    /// Format lets subclasses encode the text form; ToString passes it through unchanged, showing
    /// null as an empty string.
    /// </summary>
    public class ParameterValue
    {
        public ParameterValue(object value)
        {
            // Unwraps a given ParameterValue so wrappers never nest.
            var wrapper = value as ParameterValue;

            if (wrapper != null)
            {
                Value = wrapper.Value;
            }
            else
            {
                Value = value;
            }
        }

        public virtual string Format(Func<string, string> stringEncoder, string formattedValue)
        {
            return stringEncoder(formattedValue);
        }

        public virtual ParameterValue Clone()
        {
            // MemberwiseClone is shallow: the clone shares the same Value object.
            return (ParameterValue)MemberwiseClone();
        }

        public object Value { get; set; }

        public override string ToString()
        {
            return Format(x => x, "" + this.Value);
        }

        /// <summary>
        /// An existing wrapper is returned as is, so SetObject stores the caller's instance itself.
        /// </summary>
        public static ParameterValue Wrap(object value)
        {
            var wrapper = value as ParameterValue;

            return wrapper ?? new ParameterValue(value);
        }
    }
}
