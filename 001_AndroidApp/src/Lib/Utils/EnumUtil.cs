/*
 * Returns each declared value of enum type T as a typed sequence.
 */
using System;
using System.Collections.Generic;

namespace Lib.Utils
{
    public static class EnumUtil
    {
        public static IEnumerable<T> GetValues<T>()
        {
            return (T[])Enum.GetValues(typeof(T));
        }
    }
}
