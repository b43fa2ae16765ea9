namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// A tab of the advanced settings dialog that can be shown or hidden.
    /// </summary>
    public interface ISettingTab
    {
        bool IsVisible { get; set; }
    }
}
