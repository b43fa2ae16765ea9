/*
 * Checks that RelayCommand and RelayCommand<T> ask their condition again on each CanExecute call
 * and hand the bound parameter to both delegates.
 */
using Fennovan.JalsaVel.ViewModels;
using Xunit;

namespace Fennovan.JalsaVel.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void RelayCommandAsksItsConditionAtEachCall()
        {
            // As LibraryViewModel's Delete command: enabled only while an item is selected.
            bool isItemSelected = false;
            int runs = 0;
            // The condition closes over the local flag, so changing the flag changes CanExecute
            // without rebuilding the command.
            RelayCommand command = new RelayCommand(() => runs++, () => isItemSelected);

            Assert.False(command.CanExecute(null));
            isItemSelected = true;
            Assert.True(command.CanExecute(null));
            command.Execute(null);
            Assert.Equal(1, runs);
        }

        [Fact]
        public void RelayCommandOfTHandsTheParameterToConditionAndAction()
        {
            // As ReaderViewModel's Zoom command, bound with a zoom level such as "1.25".
            string zoomLevel = null;
            // Any parameter other than "1.25", such as "3", makes the condition false.
            RelayCommand<string> command = new RelayCommand<string>(level => zoomLevel = level, level => level == "1.25");

            Assert.True(command.CanExecute("1.25"));
            Assert.False(command.CanExecute("3"));
            // The action stores the parameter it receives, showing that Execute forwards it
            // unchanged.
            command.Execute("1.25");
            Assert.Equal("1.25", zoomLevel);
        }
    }
}
