using System.Linq;
using System.Windows.Threading;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// The factory the FennovanLinkFulfillCommand.
    /// </summary>
    public class FennovanLinkFulfillCommandFactory : FennovanLinkFileAcquisitionCommandFactory
    {
        /// <summary>
        /// The fuflillment command name.
        /// </summary>
        protected override string CommandName
        {
            // The name this factory matches in a link; the same word is also the query key the
            // read command uses for its fallback fulfilment.
            get { return "fulfill"; }
        }

        /// <summary>
        /// Creates an instance of the Fennovan Link fulfill command.
        /// </summary>
        /// <param name="arguments">the command arguments</param>
        /// <param name="viewModel">the library VM</param>
        /// <param name="dispatcher">the dispatcher to use when delegating execution from worker threads</param>
        /// <param name="isInternalWebBrowsing">true if this command is executed in the context of an internal web browsing drop target; false otherwise</param>
        /// <returns>an instance of the command</returns>
        public override FennovanLinkCommand CreateInstance(FennovanLinkCommandArguments arguments, LibraryViewModel viewModel, Dispatcher dispatcher, bool isInternalWebBrowsing)
        {
            // This factory always builds the prompting variant, so the user is asked whether to
            // open the book once it is added.
            return new FennovanLinkFulfillCommand(arguments, viewModel, dispatcher, isInternalWebBrowsing);
        }
    }
}
