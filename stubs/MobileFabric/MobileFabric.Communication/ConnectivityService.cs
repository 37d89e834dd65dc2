// Stands in for the framework's connectivity service. Connected unless DORVENO_OFFLINE is "1" or "true",
// or a run sets Connected to false.
using System;
using MobileFabric.Communication.Interfaces;

namespace MobileFabric.Communication.Interfaces
{
    public interface IConnectivityService
    {
        bool IsConnected();
    }
}

namespace MobileFabric.Communication.Implementations
{
    public class ConnectivityService : IConnectivityService
    {
        public bool Connected { get; set; } =
            !(Environment.GetEnvironmentVariable("DORVENO_OFFLINE") is string v && (v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase)));

        public bool IsConnected() => Connected;
    }
}
