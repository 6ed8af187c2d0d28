/*
 * These xUnit tests cover several behaviours. Setting Uri on an endpoint fills in ContractType and
 * Binding. Setting Host, Port, ContractType and Binding composes the same address again, and
 * changing Host or Port recomposes it. Unrecognised address segments leave the matching property
 * null. The remaining two tests check that IPcmoverMonitor loads as a duplex session contract and
 * that PcmoverStateAndController survives a DataContractSerializer round trip.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using Xunit;

namespace Elretra.Pcmover.Contracts.Tests
{
    public class EndpointTests
    {
        [Fact]
        public void UwpEndpointReadsTcpAddress()
        {
            // In a net.tcp address, the "transport" and "windows" segments give the security mode
            // and credential type, and the last segment gives the contract.
            var endpoint = new PcmoverUwpEndpoint { Uri = new Uri("net.tcp://pc1/PcmoverService/transport/windows/query") };

            Assert.Equal(typeof(IPcmoverQuery), endpoint.ContractType);
            var binding = Assert.IsType<NetTcpBinding>(endpoint.Binding);
            Assert.Equal(SecurityMode.Transport, binding.Security.Mode);
            Assert.Equal(TcpClientCredentialType.Windows, binding.Security.Transport.ClientCredentialType);
            // The binding's message size limit and send timeout come from the endpoint's own
            // properties, while the receive timeout is left unlimited.
            Assert.Equal(endpoint.MaxReceivedMessageSize, binding.MaxReceivedMessageSize);
            Assert.Equal(endpoint.SendTimeout, binding.SendTimeout);
            Assert.Equal(TimeSpan.MaxValue, binding.ReceiveTimeout);
        }

        [Fact]
        public void UwpEndpointComposesAddressAndRecomposesAfterPortChange()
        {
            var endpoint = new PcmoverUwpEndpoint { Host = "pc1", ContractType = typeof(IPcmoverQuery) };
            // The binding is built by the endpoint's own helper, so the composed path takes
            // "transport/certificate" from the binding's security settings.
            endpoint.Binding = endpoint.CreatePcmoverTcpBinding(SecurityMode.Transport, TcpClientCredentialType.Certificate);

            Assert.Equal(new Uri("net.tcp://pc1/PcmoverService/transport/certificate/query"), endpoint.Uri);

            // The first address has no port, so an unset port is left out of the address; setting
            // one must show up in Uri without setting Uri again.
            endpoint.Port = 9000;

            Assert.Equal(new Uri("net.tcp://pc1:9000/PcmoverService/transport/certificate/query"), endpoint.Uri);
        }

        [Fact]
        public void EndpointReadFromAddressKeepsContractAndBindingWhenHostChanges()
        {
            var endpoint = new PcmoverEndpoint { Uri = new Uri("net.tcp://pc1/PcmoverService/transport/windows/monitor") };

            // Only the host changes, so the contract and security read from the earlier address
            // must carry into the recomposed one.
            endpoint.Host = "pc2";

            Assert.Equal(new Uri("net.tcp://pc2/PcmoverService/transport/windows/monitor"), endpoint.Uri);
        }

        /// <summary>
        /// Both kinds are returned as PcmoverUwpEndpoint so one theory checks either class. Port
        /// sharing is set before Uri, so it must reach any TCP binding read later.
        /// </summary>
        private static PcmoverUwpEndpoint CreateEndpoint(bool obsolete)
        {
            if (obsolete)
                return new ObsoletePcmoverEndpoint { PortSharingEnabled = true };
            return new PcmoverEndpoint { PortSharingEnabled = true };
        }

        /// <summary>
        /// The scheme selects the binding: net.pipe gives named pipes, http gives dual HTTP, and
        /// net.tcp gives TCP. Only TCP paths carry the mode and credential segments, for example
        /// "none/none".
        /// </summary>
        [Theory]
        [InlineData(false, "net.pipe://pc1/PcmoverService/control", typeof(IPcmoverControl), typeof(NetNamedPipeBinding))]
        [InlineData(false, "http://pc1/PcmoverService/monitor", typeof(IPcmoverMonitor), typeof(WSDualHttpBinding))]
        [InlineData(false, "net.tcp://pc1:8080/PcmoverService/none/none/monitor", typeof(IPcmoverMonitor), typeof(NetTcpBinding))]
        [InlineData(true, "net.pipe://pc1/PcmoverService/monitor", typeof(IPcmoverMonitor), typeof(NetNamedPipeBinding))]
        [InlineData(true, "http://pc1/PcmoverService/control", typeof(IPcmoverControl), typeof(WSDualHttpBinding))]
        [InlineData(true, "net.tcp://pc1:8080/PcmoverService/transport/windows/control", typeof(IPcmoverControl), typeof(NetTcpBinding))]
        public void EndpointReadsAddressAndComposesItBack(bool obsolete, string address, Type contractType, Type bindingType)
        {
            var read = CreateEndpoint(obsolete);
            read.Uri = new Uri(address);

            Assert.Equal(contractType, read.ContractType);
            Assert.IsType(bindingType, read.Binding);
            if (read.Binding is NetTcpBinding tcpBinding)
                Assert.True(tcpBinding.PortSharingEnabled);

            // A fresh endpoint of the same kind is built only from the parts that were read. Its
            // address must equal the input exactly, including an explicit port such as 8080.
            var composed = CreateEndpoint(obsolete);
            composed.Host = read.Host;
            composed.Port = read.Port;
            composed.ContractType = read.ContractType;
            composed.Binding = read.Binding;

            Assert.Equal(new Uri(address), composed.Uri);
        }

        /// <summary>
        /// An unknown service name gives nothing. An unknown contract still gives a binding. An
        /// unknown or missing security segment still gives the contract but no binding.
        /// </summary>
        [Theory]
        [InlineData("net.tcp://pc1/OtherService/transport/windows/query", null, false)]
        [InlineData("net.tcp://pc1/PcmoverService/transport/windows/unknown", null, true)]
        [InlineData("net.tcp://pc1/PcmoverService/unknown/windows/query", typeof(IPcmoverQuery), false)]
        [InlineData("net.tcp://pc1/PcmoverService/query", typeof(IPcmoverQuery), false)]
        public void EndpointLeavesOutWhatAnAddressDoesNotGive(string address, Type contractType, bool hasBinding)
        {
            var endpoint = new PcmoverEndpoint { Uri = new Uri(address) };

            Assert.Equal(contractType, endpoint.ContractType);
            Assert.Equal(hasBinding, endpoint.Binding != null);
        }

        [Fact]
        public void MonitorLoadsAsDuplexSessionContract()
        {
            // WCF builds the description from the interface's attributes, so this checks the
            // required session, the callback type and the EnableMonitorCallbacks operation.
            var contract = ContractDescription.GetContract(typeof(IPcmoverMonitor));

            Assert.Equal(SessionMode.Required, contract.SessionMode);
            Assert.Equal(typeof(IPcmoverMonitorCallback), contract.CallbackContractType);
            Assert.NotNull(contract.Operations.Find("EnableMonitorCallbacks"));
        }

        [Fact]
        public void StateAndControllerRoundTripsThroughSerializer()
        {
            // Only the presence of a controller is checked after the round trip, not its value.
            var original = new PcmoverStateAndController(PcmoverState.Unknown, new object());
            var serializer = new DataContractSerializer(typeof(PcmoverStateAndController));
            var stream = new MemoryStream();

            serializer.WriteObject(stream, original);
            // The stream is rewound so that ReadObject starts at the written data.
            stream.Position = 0;
            var copy = (PcmoverStateAndController)serializer.ReadObject(stream);

            Assert.Equal(original.State, copy.State);
            Assert.True(copy.HasController);
        }
    }
}
