// Stand-in for the maker's Solribex.Validation library: only what the discovery library calls.
using System;
using System.Runtime.CompilerServices;

namespace Solribex.Validation
{
    /// <summary>
    /// Guards a method's own arguments.
    /// </summary>
    public static class Requires
    {
        public static void NotNull<T>(T? value, [CallerArgumentExpression(nameof(value))] string? name = null)
            where T : class
        {
            ArgumentNullException.ThrowIfNull(value, name);
        }
    }

    /// <summary>
    /// Reports a null value that a caller handed on.
    /// </summary>
    public static class Report
    {
        public static void IfNull<T>(T? value, [CallerArgumentExpression(nameof(value))] string? name = null)
            where T : class
        {
            ArgumentNullException.ThrowIfNull(value, name);
        }
    }

    public static class ValidationExtensions
    {
        /// <summary>
        /// The name is passed explicitly, as the callers do with nameof.
        /// </summary>
        public static void NotNull<T>(this T? value, string name)
            where T : class
        {
            ArgumentNullException.ThrowIfNull(value, name);
        }
    }
}
