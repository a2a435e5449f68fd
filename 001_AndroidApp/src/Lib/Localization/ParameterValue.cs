/*
 * Typed wrapper over the base class's stored value, with typed get, set and implicit conversion
 * back to the type.
 */
namespace Lib.Localization
{
    public class ParameterValue<TValue> : ParameterValue
    {
        public ParameterValue(TValue value) : base(value)
        {
        }

        public TValue TypedValue
        {
            get => (TValue)Value;
            set => Value = value;
        }

        /// <summary>
        /// A null wrapper throws here instead of converting to a default value.
        /// </summary>
        public static implicit operator TValue(ParameterValue<TValue> pv)
        {
            return pv.TypedValue;
        }
    }
}
