using System.Windows;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// Margin size in steps; each step widens the left and right page margins.
    /// </summary>
    public class MarginSizeSetting : IndividualRangeSetting
    {
        private const double c_marginStep = 24;

        public Thickness MarginSize
        {
            get { return new Thickness(Setting * c_marginStep, 0, Setting * c_marginStep, 0); }
        }

        public MarginSizeSetting(int minimum, int maximum, int setting)
            : base(minimum, maximum, setting)
        {
        }
    }
}
