using System;

namespace Solribex.Discovery.UdpIPv4
{
    internal static class WeakReferenceExtensions
    {
        /// <summary>
        /// Rebuilds a target that was collected, so the reference serves as a cache.
        /// </summary>
        public static T GetOrSetTarget<T>(this WeakReference<T> reference, Func<T> factory)
            where T : class
        {
            if (!reference.TryGetTarget(out var target))
            {
                target = factory.Invoke();
                reference.SetTarget(target);
            }

            return target;
        }
    }
}
