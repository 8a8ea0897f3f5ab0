/*
 * Base class carrying a GUID, plus a subclass that adds a connection flag and an endpoint string.
 */
using System;

namespace lordetra.protocols.ipc
{
    public class IPCIO
    {
        public Guid GUID { get; set; }
    }

    public class IPCSate : IPCIO
    {
        public bool IsConnected { get; set; }

        public string EndPoint { get; set; }

        public IPCSate()
        {
        }
    }
}
