/*
 * Lets a KeyValuePair be split into its key and value by tuple deconstruction, such as in a
 * foreach over a dictionary.
 */
namespace Solribex.Discovery.UdpIPv4
{
    internal static class DeconstructExtensions
    {
        public static void Deconstruct<TKey, TValue>(
            this System.Collections.Generic.KeyValuePair<TKey, TValue> keyValuePair,
            out TKey key, out TValue value)
        {
            key = keyValuePair.Key;
            value = keyValuePair.Value;
        }
    }
}
