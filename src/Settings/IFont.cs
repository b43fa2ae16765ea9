using System.Windows.Media;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// A font the user can choose for reading, as listed in the settings dialog.
    /// </summary>
    public interface IFont
    {
        string Name { get; }

        double DisplaySize { get; }

        FontFamily FontFamily { get; }
    }
}
