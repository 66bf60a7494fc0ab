/*
 * Tracks whether one circuit is both connected and qualified, and mirrors that combined flag into
 * the shared ActiveClientRegistry under a random key for this instance. Each setter changes its
 * flag under a lock and then pushes Connected && Qualified again. Dispose removes the entry, and
 * later calls do nothing.
 */
namespace Jalvanor.Erp.Windows.Service.Services.License
{
    public class CircuitClientState : IDisposable
    {
        private readonly ActiveClientRegistry Registry;
        private readonly string CircuitKey = Guid.NewGuid().ToString("N");
        private readonly object Gate = new();

        private bool Connected;
        private bool Qualified;
        private bool Disposed;

        public CircuitClientState(ActiveClientRegistry registry)
        {
            Registry = registry;
        }

        public void SetConnected(bool value)
        {
            lock (Gate)
            {
                if (Disposed) return;
                Connected = value;
                // If Connected becomes true while Qualified is still false, the key stays out of
                // the registry. It is added only when both are true, whichever setter arrives
                // last.
                Registry.SetActive(CircuitKey, Connected && Qualified);
            }
        }

        public void SetQualified(bool value)
        {
            lock (Gate)
            {
                if (Disposed) return;
                Qualified = value;
                Registry.SetActive(CircuitKey, Connected && Qualified);
            }
        }

        public void Dispose()
        {
            lock (Gate)
            {
                if (Disposed) return;
                Disposed = true;
                Registry.SetActive(CircuitKey, false);
            }
        }
    }
}
