/*
 * Extends the base endpoint so the contract names "control" and "monitor" map to IPcmoverControl
 * and IPcmoverMonitor in both directions, and any other name is passed to the base. The binding is
 * chosen from the URI scheme: net.pipe gets a named-pipe binding, http gets a dual HTTP binding,
 * and any other scheme gets the base binding. CreateUri works the other way round, taking the
 * scheme from the binding type.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Elretra.Pcmover.Contracts
{
    public class PcmoverEndpoint : PcmoverUwpEndpoint
    {
        bool _portSharingEnabled;

        protected override string ContractName
        {
            get
            {
                if (ContractType == typeof(IPcmoverControl))
                    return "control";
                if (ContractType == typeof(IPcmoverMonitor))
                    return "monitor";

                return base.ContractName;
            }
        }

        public bool PortSharingEnabled
        {
            get => _portSharingEnabled;
            set
            {
                // Only a real change sets _mustCreateBinding, so assigning the current value
                // leaves that flag as it was.
                if (_portSharingEnabled != value)
                {
                    _portSharingEnabled = value;
                    _mustCreateBinding = true;
                }
            }
        }

        public PcmoverEndpoint()
        {
        }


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


        protected override Binding CreateBinding()
        {
            // An invalid URI gives no binding at all, not a fallback.
            if (!IsValidUri)
                return null;

            string scheme = Uri.Scheme;

            switch (scheme)
            {
                case "net.pipe":
                    return CreatePcmoverNamedPipeBinding();

                case "http":
                    return CreatePcmoverHttpBinding();

                default:
                    var b = base.CreateBinding();
                    // Port sharing is applied only when the base returns a NetTcpBinding; other
                    // binding types are returned unchanged.
                    if (b is NetTcpBinding netTcpBinding)
                        netTcpBinding.PortSharingEnabled = PortSharingEnabled;
                    return b;
            }
        }

        public NetNamedPipeBinding CreatePcmoverNamedPipeBinding()
        {
            // Both factory methods copy the endpoint's MaxReceivedMessageSize and timeouts, so the
            // pipe and HTTP bindings share these limits.
            var binding = new NetNamedPipeBinding
            {
                MaxReceivedMessageSize = MaxReceivedMessageSize
            };

            SetBindingTimeouts(binding);

            return binding;
        }

        public WSDualHttpBinding CreatePcmoverHttpBinding()
        {
            var binding = new WSDualHttpBinding
            {
                MaxReceivedMessageSize = MaxReceivedMessageSize
            };

            SetBindingTimeouts(binding);

            return binding;
        }

        protected override Uri CreateUri()
        {
            string scheme;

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

            var contract = ContractName;

            // Without a contract name no address can be formed, so the result is null.
            if (contract is null)
                return null;

            return new Uri($"{scheme}://{Host}/PcmoverService/{contract}");
        }
    }
}
