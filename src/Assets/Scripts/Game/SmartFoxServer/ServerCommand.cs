/*
 * Pairs a server command name with the SmartFox event that carried it and the time it was
 * received.
 */
using Sfs2X.Core;

namespace TaldaRio {
    public class ServerCommand {
        public string Name { get; private set; }
        public BaseEvent SmartFoxEvent { get; private set; }
        public long ReceivedTime { get; private set; }

        public ServerCommand(string name, BaseEvent evt) {
            Name = name;
            SmartFoxEvent = evt;
            // Stamped in milliseconds when the command object is created.
            ReceivedTime = TimeUtils.CurrentTimeMillis();
        }
    }
}
