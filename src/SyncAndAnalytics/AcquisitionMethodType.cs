namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// How a book came into the library. Saved as its int value in the unloaded document record and
    /// sent as an int in the acquisition event, so the values must not change.
    /// </summary>
    public enum AcquisitionMethodType
    {
        Sideload = 0,
        BookDiscoveryAndOrder = 1,
        WebBrowserBookOrder = 2
    }
}
