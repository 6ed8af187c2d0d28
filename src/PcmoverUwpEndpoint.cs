using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Elretra.Pcmover.Contracts
{
    /// <summary>
    /// Describes an endpoint that PCmover supports.
    /// </summary>
    public class PcmoverUwpEndpoint
    {
        /// <summary>
        /// All derived values are rebuilt lazily. A URI set directly invalidates the contract type
        /// and binding, while setting any other part invalidates the URI. The dirty flags keep the
        /// two directions from overwriting each other.
        /// </summary>
        private Uri _uri = null;
        private bool _mustCreateUri = true;
        private string _host = null;
        private bool _isDefaultPort = true;
        public const int DEFAULT_WCF_TCPPORT = 808;
        private int _port = DEFAULT_WCF_TCPPORT;
        private bool _mustCreateContractType = true;
        protected bool _mustCreateBinding = true;

        /// <summary>
        /// Gets or sets whether the URI must be recreated based on other property changes.
        /// </summary>
        private bool MustCreateUri
        {
            get
            {
                return _mustCreateUri;
            }
            set
            {
                if (_mustCreateUri != value)
                {
                    // Reading Binding and ContractType here builds them from the old URI before the
                    // URI is discarded, so both survive a change to host or port.
                    if (value)
                    {
                        // Force the binding and contract type to be created now
                        _ = Binding;
                        _ = ContractType;
                    }
                    _mustCreateUri = value;
                }
            }
        }

        /// <summary>
        /// Gets a URI object that represents the endpoint as it is configured.
        /// </summary>
        public Uri Uri
        {
            get
            {
                if (MustCreateUri)
                {
                    // While the binding or contract type is still pending, no URI is generated;
                    // building one would read those properties and re-enter URI parsing.
                    if (_mustCreateBinding || _mustCreateContractType)
                        _uri = null;
                    else
                        _uri = CreateUri();
                    MustCreateUri = false;
                }
                return _uri;
            }
            set
            {
                if (_uri != value)
                {
                    _uri = value;
                    // The URI is now the source of truth; the contract type and binding are parsed
                    // from it on next access.
                    MustCreateUri = false;
                    _mustCreateContractType = true;
                    _mustCreateBinding = true;
                    // A null URI clears the host but leaves the port and the default-port flag at
                    // their previous values.
                    _host = _uri?.Host;
                    if (_uri != null)
                    {
                        _isDefaultPort = _uri.IsDefaultPort;
                        _port = _uri.Port;
                    }
                }
            }
        }

        /// <summary>
        /// Gets whether a correct URI can be created from the endpoint's properties.
        /// </summary>
        protected bool IsValidUri
        {
            get
            {
                if (Uri == null)
                    return false;
                var segments = Uri.Segments;
                if (segments.Length < 3)
                    return false;
                if (segments[1] != "PcmoverService/")
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the host name of the endpoint.
        /// </summary>
        public string Host
        {
            get
            {
                return _host;
            }
            set
            {
                if (_host != value)
                {
                    _host = value;
                    MustCreateUri = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the endpoint is using the default port number.
        /// </summary>
        public bool IsDefaultPort
        {
            get
            {
                return _isDefaultPort;
            }
            set
            {
                if (_isDefaultPort != value)
                {
                    _isDefaultPort = value;
                    MustCreateUri = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the port number of the endpoint.
        /// </summary>
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                if (_port != value)
                {
                    // Any explicit port change, even to 808, marks the port as non-default so it
                    // appears in HostAndPort.
                    _isDefaultPort = false;
                    _port = value;
                    MustCreateUri = true;
                }
            }
        }

        /// <summary>
        /// Gets the host and the optional :[port] if the port is not using the default.
        /// </summary>
        public virtual string HostAndPort
        {
            get
            {
                if (IsDefaultPort)
                    return Host;
                return String.Format("{0}:{1}", Host, Port);
            }
        }

        /// <summary>
        ///     Gets or sets the service contract configured on the endpoint.
        /// </summary>
        public Type ContractType
        {
            get
            {
                if (_mustCreateContractType)
                {
                    _contractType = CreateContractType();
                    _mustCreateContractType = false;
                }
                return _contractType;
            }
            set
            {
                if (_contractType != value)
                {
                    _contractType = value;
                    _mustCreateContractType = false;
                    MustCreateUri = true;
                }
            }
        }
        private Type _contractType = null;

        /// <summary>
        /// Gets the name of the contract as it appears in the URI.
        /// </summary>
        protected virtual string ContractName
        {
            get
            {
                // Reads the field directly, unlike the derived class, so it does not trigger
                // contract type parsing.
                if (_contractType == typeof(IPcmoverQuery))
                    return "query";
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the binding configured on the endpoint.
        /// </summary>
        public Binding Binding
        {
            get
            {
                if (_mustCreateBinding)
                {
                    _binding = CreateBinding();
                    _mustCreateBinding = false;
                }
                return _binding;
            }
            set
            {
                if (_binding != value)
                {
                    _binding = value;
                    _mustCreateBinding = false;
                    MustCreateUri = true;
                }
            }
        }
        private Binding _binding = null;

        /// <summary>
        /// Ten million bytes, applied to every binding this class creates.
        /// </summary>
        private long _maxReceivedMessageSize = 10000000;
        /// <summary>
        /// Gets or sets the maximum message size, in bytes, for a message received by this binding.
        /// </summary>
        public long MaxReceivedMessageSize
        {
            get
            {
                return _maxReceivedMessageSize;
            }
            set
            {
                if (_maxReceivedMessageSize != value)
                {
                    _maxReceivedMessageSize = value;
                    _mustCreateBinding = true;
                }
            }
        }

        private TimeSpan _sendTimeout = new TimeSpan(0, 0, 45);
        /// <summary>
        ///     Gets or sets the time that is allowed for a send operation to complete.
        /// </summary>
        public TimeSpan SendTimeout
        {
            get
            {
                return _sendTimeout;
            }
            set
            {
                // A timeout change only invalidates the binding; the URI does not carry timeouts.
                if (TimeSpan.Compare(_sendTimeout, value) != 0)
                {
                    _sendTimeout = value;
                    _mustCreateBinding = true;
                }
            }
        }

        #region methods

        public PcmoverUwpEndpoint()
        {
        }

        /// <summary>
        /// Returns a contract type given a string representation of the contract.
        /// </summary>
        /// <param name="contract">The contract.</param>
        /// <returns></returns>
        protected virtual Type GetContractType(string contract)
        {
            if (contract == "query")
                return typeof(IPcmoverQuery);
            return null;
        }

        /// <summary>
        /// Creates and sets up the contract type as per the URI.
        /// </summary>
        /// <returns></returns>
        private Type CreateContractType()
        {
            if (!IsValidUri)
                return null;
            // The last segment has no trailing slash when the URI ends in the contract name, so it
            // matches names such as "query" directly.
            var contract = Uri.Segments.Last();
            return GetContractType(contract);
        }

        /// <summary>
        /// Creates binding per the configuration.
        /// </summary>
        /// <returns></returns>
        protected virtual Binding CreateBinding()
        {
            if (!IsValidUri)
                return null;
            if (Uri.Scheme == Uri.UriSchemeNetTcp)
                return CreateTcpBinding();
            return null;
        }

        /// <summary>
        /// Creates a NetTcpBinding object using values from the endpoint.
        /// </summary>
        /// <returns></returns>
        private NetTcpBinding CreateTcpBinding()
        {
            var segments = Uri.Segments;
            // A TCP URI needs "/", "PcmoverService/", a security mode, a credential type and the
            // contract. For example, ".../PcmoverService/transport/windows/query" gives five
            // segments.
            if (segments.Length < 5)
                return null;
            SecurityMode securityMode;
            // Parsing ignores case, matching the lower-case names written by CreateUri. An unknown
            // mode makes the binding null.
            if (!Enum.TryParse<SecurityMode>(StripTrailingSlash(segments[2]), true, out securityMode))
                return null;
            TcpClientCredentialType tcpClientCredentialType = TcpClientCredentialType.None;
            // The credential segment is parsed only for Transport security; for other modes it is
            // ignored and None is used.
            if (securityMode == SecurityMode.Transport)
                if (!Enum.TryParse<TcpClientCredentialType>(StripTrailingSlash(segments[3]), true, out tcpClientCredentialType))
                    return null;
            return CreatePcmoverTcpBinding(securityMode, tcpClientCredentialType);
        }

        /// <summary>
        /// Creates a NetTcpBinding object using values from security mode and TCP client credential type.
        /// </summary>
        /// <returns></returns>
        public NetTcpBinding CreatePcmoverTcpBinding(SecurityMode securityMode, TcpClientCredentialType credentialType)
        {
            var binding = new NetTcpBinding() { MaxReceivedMessageSize = MaxReceivedMessageSize };
            SetBindingTimeouts(binding);
            binding.Security.Mode = securityMode;
            if (securityMode == SecurityMode.Transport)
                binding.Security.Transport.ClientCredentialType = credentialType;
            return binding;
        }

        private string StripTrailingSlash(string segment)
        {
            if (String.IsNullOrEmpty(segment))
                return segment;
            // Uri.Segments keeps the separating slash on every segment except the last.
            if (segment.Last() == '/')
                return segment.Substring(0, segment.Length - 1);
            return segment;
        }

        protected void SetBindingTimeouts(Binding binding)
        {
            binding.SendTimeout = SendTimeout;
            // Since this is a duplex binding with callbacks, the receive timeout actually times out the duplex callback
            // and causes an exception while only listening for server callbacks (i.e. the IProgress object).
            // The following event does the trick.
            // See http://stackoverflow.com/questions/3342569/timeout-exception-setting-in-duplex-channel-callback-method
            binding.ReceiveTimeout = TimeSpan.MaxValue;// since this is a duplex connection, the receive timeout applies to callback and needs to be infinite.
        }

        /// <summary>
        /// Creates a URI using the endpoint configuration.
        /// </summary>
        /// <returns></returns>
        protected virtual Uri CreateUri()
        {
            var tcpBinding = Binding as NetTcpBinding;
            if (tcpBinding == null)
                return null;
            string contractName = ContractName;
            if (contractName == null)
                return null;
            // Writes "none" as the credential segment for non-Transport modes, so the URI always
            // has five segments and parses back through CreateTcpBinding.
            return new Uri(String.Format("net.tcp://{0}/PcmoverService/{1}/{2}/{3}",
                HostAndPort,
                tcpBinding.Security.Mode.ToString().ToLower(),
                tcpBinding.Security.Mode == SecurityMode.Transport ? tcpBinding.Security.Transport.ClientCredentialType.ToString().ToLower() : "none",
                contractName));
        }

        #endregion methods
    }

}
