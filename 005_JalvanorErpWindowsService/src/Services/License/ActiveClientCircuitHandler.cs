/*
 * Forwards Blazor Server circuit connection events to a CircuitClientState: the state is marked
 * connected when the connection comes up, and disconnected when the connection drops or the
 * circuit closes.
 */
using Microsoft.AspNetCore.Components.Server.Circuits;

namespace Jalvanor.Erp.Windows.Service.Services.License
{
    public class ActiveClientCircuitHandler : CircuitHandler
    {
        private readonly CircuitClientState State;

        public ActiveClientCircuitHandler(CircuitClientState state)
        {
            State = state;
        }

        public override Task OnConnectionUpAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            State.SetConnected(true);
            return Task.CompletedTask;
        }

        public override Task OnConnectionDownAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            State.SetConnected(false);
            return Task.CompletedTask;
        }

        public override Task OnCircuitClosedAsync(Circuit circuit, CancellationToken cancellationToken)
        {
            // A circuit can close without a connection-down event first, so it is cleared here
            // too. Clearing twice is harmless because removal from the registry is idempotent.
            State.SetConnected(false);
            return Task.CompletedTask;
        }
    }
}
