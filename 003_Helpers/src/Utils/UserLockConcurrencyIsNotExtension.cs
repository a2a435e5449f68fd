using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// Named locks that do not wait: Lock answers false while the name is held.
    /// </summary>
    public static class UserLockConcurrencyIsNotExtension
    {
        static readonly HashSet<string> Held = new HashSet<string>();

        public static bool Lock(string key)
        {
            lock (Held) return Held.Add(key);
        }

        public static void Unlock(string key)
        {
            lock (Held) Held.Remove(key);
        }
    }
}
