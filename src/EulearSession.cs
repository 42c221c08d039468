/*
 * Holds the Device together with the open Connection, command histories and action store created
 * for it. EulearImpl can then reach all of them from the device alone when running actions or
 * closing.
 */
using TorreVik.Eulear.EulearApi.History;

namespace TorreVik.Eulear.EulearApi
{
    internal class EulearSession
    {
        public EulearSession(Device device, Connection connection, CommandHistories commandHistories, EulearActionStore eulearActionStore)
        {
            Device = device;
            Connection = connection;
            CommandHistories = commandHistories;
            EulearActionStore = eulearActionStore;
        }

        public Device Device { get; private set; }
        public Connection Connection { get; private set; }
        public CommandHistories CommandHistories { get; private set; }
        public EulearActionStore EulearActionStore { get; private set; }
    }
}
