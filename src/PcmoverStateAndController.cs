/*
 * Pairs a PcmoverState with a flag telling whether a controller exists, and defines a three-value
 * callback state enum.
 */
using System.Collections.Concurrent;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Elretra.Pcmover.Contracts
{
    public class PcmoverStateAndController
    {
        public PcmoverStateAndController()
        {

        }

        public PcmoverStateAndController(PcmoverState state, bool hasController)
        {
            this.State = state;
            this.HasController = hasController;
        }

        /// <summary>
        /// Only the controller's non-null status is kept, not the controller itself; null gives
        /// HasController false.
        /// </summary>
        public PcmoverStateAndController(PcmoverState state, object controller)
        {
            this.State = state;
            this.HasController = (controller != null);
        }

        public PcmoverState State { get; set; }
        public bool HasController { get; set; }
    }
    /// <summary>
    /// Inactive is 0, so an unassigned CallbackState reads as Inactive.
    /// </summary>
    public enum CallbackState
    {
        Inactive = 0,
        Suspended = 1,
        Active = 2
    }
}
