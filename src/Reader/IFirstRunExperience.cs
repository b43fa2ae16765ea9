using System.Windows;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// One step of the first run; Run returns false when the first run must stop there.
    /// </summary>
    public interface IFirstRunExperience
    {
        bool ShouldRun(bool exceptionOnReadingRegistry);

        bool Run(Window ownerWindow);
    }
}
