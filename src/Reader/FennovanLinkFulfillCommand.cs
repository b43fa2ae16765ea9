#region Using directives

using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.ViewModels;


#endregion

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Implements the fulfillment of an acsm file.
    /// </summary>
    public class FennovanLinkFulfillCommand : FennovanLinkFileAcquisitionCommand
    {
        /// <summary>
        /// Aggregation of open back criteria set upon construction.
        /// </summary>
        private readonly bool m_immediatelyOpen;

        /// <summary>
        /// Default constructor. Sets the immediate open back attribute to false.
        /// </summary>
        /// <param name="arguments">the command arguments</param>
        /// <param name="viewModel">the library VM</param>
        /// <param name="dispatcher">the dispatcher to use when delegating execution from worker threads</param>
        /// <param name="isInternalWebBrowsing">true if this command is executed in the context of an internal web browsing drop target; false otherwise</param>
        public FennovanLinkFulfillCommand(FennovanLinkCommandArguments arguments, LibraryViewModel viewModel, Dispatcher dispatcher, bool isInternalWebBrowsing)
            : base(arguments, viewModel, dispatcher, isInternalWebBrowsing)
        {
            m_immediatelyOpen = false;
        }

        /// <summary>
        /// User defined constructor where the immediately open back parameter is user specified.
        /// </summary>
        /// <param name="arguments">the command arguments</param>
        /// <param name="viewModel">the library VM</param>
        /// <param name="dispatcher">the dispatcher to use when delegating execution from worker threads</param>
        /// <param name="isInternalWebBrowsing">true if this command is executed in the context of an internal web browsing drop target; false otherwise</param>
        /// <param name="immediatelyOpen">whether to prompt asking the user to open from the library (false) or not (true)</param>
        public FennovanLinkFulfillCommand(FennovanLinkCommandArguments arguments, LibraryViewModel viewModel, Dispatcher dispatcher, bool isInternalWebBrowsing, bool immediatelyOpen)
            : base(arguments, viewModel, dispatcher, isInternalWebBrowsing)
        {
            m_immediatelyOpen = immediatelyOpen;
        }

        /// <summary>
        /// The back behavior property read.
        /// </summary>
        protected override bool ImmediatelyOpen
        {
            get
            {
                return m_immediatelyOpen;
            }
        }

        /// <summary>
        /// Override the parent method as we are only expecting ACSM files.
        /// </summary>
        /// <param name="originalFile"></param>
        /// <returns>true if it is an ACSM file; false otherwise</returns>
        public override bool IsExpectedFileType(OriginalFile originalFile)
        {
            return originalFile != null && originalFile as AcsmOriginalFile != null;
        }
    }
}
