/*
 * Guards event subscription with a flag, so the derived class's register and unregister hooks run
 * only when the state actually changes. Repeated RegisterEvents calls subscribe once, and
 * unregistering before registering does nothing.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Interfaces
{
    public abstract class EventListenerClient
    {
        bool areEventsRegistered;

        public void RegisterEvents()
        {
            if (!areEventsRegistered)
            {
                RegisterEventsCore();
                areEventsRegistered = true;
            }
        }

        public void UnregisterEvents()
        {
            if (areEventsRegistered)
            {
                UnregisterEventsCore();
                areEventsRegistered = false;
            }
        }

        protected abstract void RegisterEventsCore();

        protected abstract void UnregisterEventsCore();
    }
}
