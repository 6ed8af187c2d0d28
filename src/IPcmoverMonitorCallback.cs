namespace Elretra.Pcmover.Contracts {
    /// <summary>
    /// The callback contract of the monitor contract; the client that enables callbacks implements it.
    /// </summary>
    public interface IPcmoverMonitorCallback {
    }
}
