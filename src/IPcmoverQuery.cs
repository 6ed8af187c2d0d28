using System.ServiceModel;

namespace Elretra.Pcmover.Contracts {
    /// <summary>
    /// The query contract, base of the monitor contract; the service that hosts it implements it.
    /// </summary>
    [ServiceContract(Namespace = "http://elretra.example/services/contracts")]
    public interface IPcmoverQuery {
    }
}
