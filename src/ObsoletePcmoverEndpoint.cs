using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Extends the base endpoint with control and monitor contracts, named pipe and dual HTTP
    /// transports, and TCP port sharing; any other contract or scheme falls back to the base
    /// behaviour.
    /// </summary>
    public class ObsoletePcmoverEndpoint : PcmoverUwpEndpoint
    {
        /// <summary>
        ///     Gets the name of the contract as it appears in the URI.
        /// </summary>
        protected override string ContractName
        {
            get
            {
                // Checks the property rather than the field, so reading the name can trigger
                // contract type creation from the URI.
                if (ContractType == typeof(IPcmoverControl))
                    return "control";
                if (ContractType == typeof(IPcmoverMonitor))
                    return "monitor";
                return base.ContractName;
            }
        }

        private bool _portSharingEnabled = false;

        /// <summary>
        ///     Gets or sets whether the TCP binding is shared via the net.tcp port.
        /// </summary>
        /// <remarks>The Net.Tcp Port Sharing Service must be running before PortSharingEnabled is set to true.</remarks>
        public bool PortSharingEnabled
        {
            get
            {
                return _portSharingEnabled;
            }
            set
            {
                if (_portSharingEnabled != value)
                {
                    _portSharingEnabled = value;
                    // Only the binding is marked stale; the URI does not encode port sharing, so
                    // it stays valid.
                    _mustCreateBinding = true;
                }
            }
        }

        #region methods

        public ObsoletePcmoverEndpoint()
        {
        }

        /// <summary>
        /// Returns a contract type given a string representation of the contract.
        /// </summary>
        /// <param name="contract">The contract.</param>
        /// <returns></returns>
        protected override Type GetContractType(string contract)
        {
            switch (contract)
            {
                case "control":
                    return typeof(IPcmoverControl);
                case "monitor":
                    return typeof(IPcmoverMonitor);
                default:
                    return base.GetContractType(contract);
            }
        }

        /// <summary>
        /// Creates binding per the configuration.
        /// </summary>
        /// <returns></returns>
        protected override Binding CreateBinding()
        {
            // Pipe and HTTP URIs carry no security segments, so only the PcmoverService prefix is
            // checked before picking the transport.
            if (!IsValidUri)
                return null;
            string scheme = Uri.Scheme;
            if (scheme == Uri.UriSchemeNetPipe)
                return CreatePcmoverNamedPipeBinding();
            if (scheme == Uri.UriSchemeHttp)
                return CreatePcmoverHttpBinding();
            // The base returns null for anything but net.tcp, so port sharing is applied only when
            // a TCP binding came back.
            var binding = base.CreateBinding();
            var tcpBinding = binding as NetTcpBinding;
            if (tcpBinding != null)
            {
                tcpBinding.PortSharingEnabled = PortSharingEnabled;
            }
            return binding;
        }

        /// <summary>
        /// Creates a NetNamedPipeBinding object using values from the endpoint.
        /// </summary>
        /// <returns></returns>
        public NetNamedPipeBinding CreatePcmoverNamedPipeBinding()
        {
            // Pipe and HTTP bindings keep their default security; only the message size and
            // timeouts come from the endpoint.
            var binding = new NetNamedPipeBinding() { MaxReceivedMessageSize = MaxReceivedMessageSize };
            SetBindingTimeouts(binding);
            return binding;
        }

        /// <summary>
        /// Creates a WSDualHttpBinding object using values from the endpoint.
        /// </summary>
        /// <returns></returns>
        public WSDualHttpBinding CreatePcmoverHttpBinding()
        {
            var binding = new WSDualHttpBinding() { MaxReceivedMessageSize = MaxReceivedMessageSize };
            SetBindingTimeouts(binding);
            return binding;
        }

        /// <summary>
        /// Creates a URI using the endpoint configuration.
        /// </summary>
        /// <returns></returns>
        protected override Uri CreateUri()
        {
            // Only pipe and dual HTTP bindings build their own URI; every other binding, including
            // null, goes to the base format.
            string scheme = "";
            if (Binding is NetNamedPipeBinding)
            {
                scheme = Uri.UriSchemeNetPipe;
            }
            else if (Binding is WSDualHttpBinding)
            {
                scheme = Uri.UriSchemeHttp;
            }
            else
            {
                return base.CreateUri();
            }
            string contractName = ContractName;
            if (contractName == null)
                return null;
            return new Uri(String.Format("{0}://{1}/PcmoverService/{2}", scheme, Host, contractName));
        }

        #endregion methods
    }
}
