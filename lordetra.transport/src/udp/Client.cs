/*
 * A UDP client that keeps the base Client's wiring but does nothing on Connect or Stop. It reports
 * IsConnected from a flag that nothing here ever sets, so the flag stays false.
 */
namespace lordetra.transport.udp
{
    public class Client : lordetra.transport.Client
    {
        public Client(coordinator.Coordinator coordinator) : base(coordinator)
        {
        }

        public override void Connect()
        {
        }

        protected override void Stop()
        {
        }

        public override bool IsConnected => _connected;

        private bool _connected = false;
    }
}
