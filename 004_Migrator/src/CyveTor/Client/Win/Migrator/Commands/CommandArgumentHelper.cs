/*
 * Matches an argument name against a key, ignoring case, and accepts the value only when the
 * validator approves it, passing it to an optional setter.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands
{
    public static class CommandArgumentHelper
    {
        public static bool TryParse(string arg, string value, string key, Func<string, bool> isValid)
        {
            return TryParse(arg, value, key, isValid, (_) => { });
        }

        public static bool TryParse(string arg, string value, string key, Func<string, bool> isValid, Action<string> set)
        {
            if (!arg.Equals(key, StringComparison.OrdinalIgnoreCase))
                return false;

            // A matching key with a rejected value returns false too, just like a different key.
            if (!isValid(value))
                return false;
            
            set(value);
            return true;
        }
    }
}
