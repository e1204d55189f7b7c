using System.Runtime.CompilerServices;

namespace Solribex.Discovery.UdpIPv4
{
    internal static class Throws
    {
        /// <summary>
        /// Typed as the switch's result so it can stand as the discard arm of a switch expression.
        /// </summary>
        public static T IncompleteMatches<T>(object? value)
        {
            throw new SwitchExpressionException(value);
        }
    }
}
