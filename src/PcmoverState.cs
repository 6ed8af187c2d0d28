namespace Elretra.Pcmover.Contracts {
    /// <summary>
    /// The state of the service, as carried by PcmoverStateAndController.
    /// </summary>
    public enum PcmoverState {
        /// <summary>
        /// The default value, which the parameterless PcmoverStateAndController constructor leaves.
        /// </summary>
        Unknown = 0
    }
}
