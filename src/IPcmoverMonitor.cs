/*
 * A WCF duplex contract, requiring a session, that adds one operation for turning monitor
 * callbacks on or off.
 */
using System.ServiceModel;

namespace Elretra.Pcmover.Contracts {
    [ServiceContract(Namespace = "http://elretra.example/services/contracts",
                     SessionMode = SessionMode.Required,
                     CallbackContract = typeof(IPcmoverMonitorCallback))]
    public interface IPcmoverMonitor : IPcmoverQuery {
        /// <summary>
        /// Not marked one-way, so the client waits for the service to finish the call.
        /// </summary>
        [OperationContract]
        void EnableMonitorCallbacks(bool enable);
    }
}
