namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// One panel of a page's left side; the controller shows one at a time.
    /// </summary>
    public abstract class LeftPanelItem
    {
        public abstract void Activate();

        public abstract void Deactivate();
    }
}
