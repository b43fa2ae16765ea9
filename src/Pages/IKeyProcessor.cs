using System.Windows.Input;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// A page that takes the keys the main window receives; true means the key was used.
    /// </summary>
    public interface IKeyProcessor
    {
        bool ProcessKey(Key key);
    }
}
