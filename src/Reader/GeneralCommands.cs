/*
 * Defines the three application-wide routed commands once, in the static constructor: Exit on
 * Alt+F4, Help on F1, and About with no key gesture. App binds handlers to them on every Window,
 * so these gestures work in any window.
 */
using System.Windows.Input;

namespace Fennovan.JalsaVel.Reader
{
    public static class GeneralCommands
    {
        public static RoutedCommand ExitCommand { get { return s_exitCommand; } }
        public static RoutedCommand HelpCommand { get { return s_helpCommand; } }
        public static RoutedCommand AboutCommand { get { return s_aboutCommand; } }

        static GeneralCommands()
        {
            s_exitCommand = new RoutedCommand("ExitCommand", typeof(GeneralCommands));
            KeyGesture exitGesture = new KeyGesture(Key.F4, ModifierKeys.Alt);
            s_exitCommand.InputGestures.Add(exitGesture);

            s_helpCommand = new RoutedCommand("HelpCommand", typeof(GeneralCommands));
            KeyGesture helpGesture = new KeyGesture(Key.F1);
            s_helpCommand.InputGestures.Add(helpGesture);

            // With no gesture, About runs only when something invokes the command directly.
            s_aboutCommand = new RoutedCommand("AboutCommand", typeof(GeneralCommands));
        }

        private static readonly RoutedCommand s_exitCommand;
        private static readonly RoutedCommand s_helpCommand;
        private static readonly RoutedCommand s_aboutCommand;
    }
}
