/*
 * Reads each command-line argument as an address into a PcmoverEndpoint, prints the contract type
 * and binding it yields, and skips arguments that yield neither. For a TCP binding it also prints
 * the security settings. It then builds a second endpoint from the first one's host, port,
 * contract type and binding, and prints the address that endpoint composes, so the round trip can
 * be checked against the input.
 */
using System;
using System.ServiceModel;

namespace Elretra.Pcmover.Contracts.Example
{
    /// <summary>
    /// Reads each service address given on the command line into a contract type and a binding,
    /// then composes the address back from them.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            foreach (var address in args)
            {
                Console.WriteLine(address);
                var endpoint = new PcmoverEndpoint { Uri = new Uri(address) };
                // The two checks are independent, so an address that yields neither a contract
                // type nor a binding prints both messages.
                if (endpoint.ContractType == null)
                    Console.WriteLine("  no contract type: not a service address");
                if (endpoint.Binding == null)
                    Console.WriteLine("  no binding: not a service address");
                // The lines below dereference both properties, so the argument is skipped if
                // either one is missing.
                if (endpoint.ContractType == null || endpoint.Binding == null)
                    continue;

                Console.WriteLine("  contract: {0}", endpoint.ContractType.Name);
                Console.WriteLine("  binding:  {0}", endpoint.Binding.GetType().Name);
                // Only a NetTcpBinding gets the security and port-sharing line; named-pipe and
                // HTTP bindings skip it.
                var tcpBinding = endpoint.Binding as NetTcpBinding;
                if (tcpBinding != null)
                {
                    Console.WriteLine("  security: {0}, credential: {1}, port sharing: {2}",
                        tcpBinding.Security.Mode,
                        tcpBinding.Security.Transport.ClientCredentialType,
                        tcpBinding.PortSharingEnabled);
                }

                var composed = new PcmoverEndpoint
                {
                    Host = endpoint.Host,
                    Port = endpoint.Port,
                    ContractType = endpoint.ContractType,
                    Binding = endpoint.Binding
                };
                Console.WriteLine("  composed: {0}", composed.Uri);
            }
        }
    }
}
