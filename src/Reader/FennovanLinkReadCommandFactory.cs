using System;
using System.Linq;
using System.Windows.Threading;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Factory for the Fennovan Link read command.
    /// </summary>
    public class FennovanLinkReadCommandFactory : FennovanLinkCommandFactory
    {
        /// <summary>
        /// The argument separator for reader commands. We want to be able to pass as 
        /// argument string query strings themselves.
        /// </summary>
        protected override string ArgumentSeparator
        {
            // Using "?" as the separator leaves the rest of the link as a query string, so "&" and
            // "=" stay intact for the argument parser.
            get { return "?"; }
        }

        /// <summary>
        /// The name of the read command.
        /// </summary>
        protected override string CommandName
        {
            get { return "read"; }
        }

        /// <summary>
        /// Extracts the arguments from the Uri.
        /// </summary>
        /// <param name="link">the link string</param>
        /// <returns>the extracted arguments; null if there are none</returns>
        public override FennovanLinkCommandArguments ExtractArguments(string link)
        {
            // If it doesn't have the command name then return null
            string argString = ExtractArgumentString(link);
            // A link that lacks the command name or has nothing after the separator yields null,
            // and no command is created from it.
            if (string.IsNullOrEmpty(argString))
            {
                return null;
            }
            // The arguments may still come out invalid; the command checks IsValid before doing
            // anything.
            return new FennovanLinkReadCommandArguments(argString);
        }

        /// <summary>
        /// Creates an instance of the Fennovan Link read command.
        /// </summary>
        /// <param name="arguments">the command arguments</param>
        /// <param name="viewModel">the library VM</param>
        /// <param name="dispatcher">the dispatcher to use when delegating execution from worker threads</param>
        /// <param name="isInternalWebBrowsing">true if this command is executed in the context of an internal web browsing drop target; false otherwise</param>
        /// <returns>an instance of the command</returns>
        public override FennovanLinkCommand CreateInstance(FennovanLinkCommandArguments arguments, LibraryViewModel viewModel, Dispatcher dispatcher, bool isInternalWebBrowsing)
        {
            return new FennovanLinkReadCommand(arguments, viewModel, dispatcher, isInternalWebBrowsing);
        }
    }
}
