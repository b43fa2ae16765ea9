/*
 * Base class for link command factories. Each subclass supplies a command name and a separator,
 * and the shared methods give every factory the same prefix matching and argument splitting.
 */
using System;

using Fennovan.JalsaVel.ViewModels;

using System.Windows.Threading;

namespace Fennovan.JalsaVel.Reader
{
    public abstract class FennovanLinkCommandFactory
    {
        protected abstract string CommandName { get; }
        protected abstract string ArgumentSeparator { get; }

        public abstract FennovanLinkCommandArguments ExtractArguments(string link);
        public abstract FennovanLinkCommand CreateInstance(FennovanLinkCommandArguments arguments,
            LibraryViewModel viewModel,
            Dispatcher dispatcher,
            bool isInternalWebBrowsing);

        public bool MatchCommand(string link)
        {
            return link.ToLowerInvariant().StartsWith(this.CommandName);
        }

        /// <summary>
        /// Returns everything after the first separator, or an empty string when there is none. For
        /// example, "download/x" gives "x", because only the single character at the separator
        /// index is skipped.
        /// </summary>
        protected virtual string ExtractArgumentString(string link)
        {
            var separatorIndex = link.IndexOf(this.ArgumentSeparator);

            if (separatorIndex < 0)
            {
                return String.Empty;
            }

            return link.Substring(separatorIndex + 1);
        }
    }
}
