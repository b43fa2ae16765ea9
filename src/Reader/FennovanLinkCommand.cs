/*
 * Turns a reader link string into a command object. The static constructor builds the prefix from
 * the localized scheme name plus "://" and an ordered list of download, fulfil and read factories.
 * CreateInstance strips the prefix and asks each factory in turn whether the remainder names its
 * command. The first factory that matches parses the arguments and builds the command.
 */
using System;

using Fennovan.JalsaVel.ViewModels;

using System.Windows.Threading;

namespace Fennovan.JalsaVel.Reader
{
    public abstract class FennovanLinkCommand
    {
        private static readonly string s_readerLinkPrefix;
        private static readonly FennovanLinkCommandFactory[] s_fennovanLinkCommandFactories;

        private readonly FennovanLinkCommandArguments m_arguments;
        private readonly LibraryViewModel m_libraryViewModel;
        private readonly Dispatcher m_dispatcher;
        private readonly bool m_isInternalWebBrowsing;

        protected FennovanLinkCommandArguments Arguments { get { return m_arguments; } }
        protected LibraryViewModel ViewModel { get { return m_libraryViewModel; } }
        protected Dispatcher Dispatcher { get { return m_dispatcher; } }
        protected bool IsInternalWebBrowsing { get { return m_isInternalWebBrowsing; } }

        static FennovanLinkCommand()
        {
            s_fennovanLinkCommandFactories = new FennovanLinkCommandFactory[] { 
                new FennovanLinkDownloadCommandFactory(),
                new FennovanLinkFulfillCommandFactory(),
                new FennovanLinkReadCommandFactory() };
            s_readerLinkPrefix = App.GetString("LinkCommandScheme") + "://";
        }

        public FennovanLinkCommand(FennovanLinkCommandArguments arguments, LibraryViewModel viewModel, Dispatcher dispatcher, bool isInternalWebBrowsing)
        {
            this.m_arguments = arguments;
            this.m_libraryViewModel = viewModel;
            this.m_dispatcher = dispatcher;
            this.m_isInternalWebBrowsing = isInternalWebBrowsing;
        }

        public abstract bool Execute();

        public static FennovanLinkCommand CreateInstance(string link,
                                                         LibraryViewModel viewModel,
                                                         Dispatcher dispatcher,
                                                         bool isInternalWebBrowsing)
        {
            /*
             * Commands must start with the link command scheme prefix.
             */
            if (!link.StartsWith(s_readerLinkPrefix))
            {
                return null;
            }

            link = link.Substring(s_readerLinkPrefix.Length);

            foreach (var commandFactory in s_fennovanLinkCommandFactories)
            {
                if (commandFactory.MatchCommand(link))
                {
                    // ExtractArguments may return null, and that null is passed to the new command
                    // unchanged.
                    return commandFactory.CreateInstance(commandFactory.ExtractArguments(link), 
                                                         viewModel,
                                                         dispatcher,
                                                         isInternalWebBrowsing);
                }
            }

            // if command is not supported, returns null instance
            return null;
        }
    }
}
