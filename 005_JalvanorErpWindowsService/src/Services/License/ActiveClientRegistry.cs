/*
 * Keeps a thread-safe set of circuit keys that count as active clients. It uses a concurrent
 * dictionary whose byte values are never read.
 */
using System.Collections.Concurrent;

namespace Jalvanor.Erp.Windows.Service.Services.License
{
    public class ActiveClientRegistry
    {
        private readonly ConcurrentDictionary<string, byte> ActiveCircuits = new();

        public bool HasActiveClient => !ActiveCircuits.IsEmpty;

        public int ActiveClientCount => ActiveCircuits.Count;

        /// <summary>
        /// Adding a key that is already present, or removing one that is absent, leaves the set
        /// unchanged.
        /// </summary>
        internal void SetActive(string circuitKey, bool active)
        {
            if (active)
            {
                ActiveCircuits.TryAdd(circuitKey, 1);
            }
            else
            {
                ActiveCircuits.TryRemove(circuitKey, out _);
            }
        }
    }
}
