/*
 * Handles download links. The factory matches remainders that begin with "download" and builds a
 * FennovanLinkDownloadCommand, which reuses the shared file-acquisition behaviour but accepts only
 * one file type.
 */
using Fennovan.JalsaVel.ViewModels;

using System.Windows.Threading;

using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.Reader
{
    public class FennovanLinkDownloadCommandFactory : FennovanLinkFileAcquisitionCommandFactory
    {
        protected override string CommandName
        {
            get { return "download"; }
        }

        public override FennovanLinkCommand CreateInstance(FennovanLinkCommandArguments arguments,
            LibraryViewModel viewModel,
            Dispatcher dispatcher,
            bool isInternalWebBrowsing)
        {
            // The arguments were already parsed by the base factory as a "/"-separated URI.
            return new FennovanLinkDownloadCommand(arguments, viewModel, dispatcher, isInternalWebBrowsing);
        }
    }

    public class FennovanLinkDownloadCommand : FennovanLinkFileAcquisitionCommand
    {
        public FennovanLinkDownloadCommand(FennovanLinkCommandArguments arguments,
            LibraryViewModel viewModel,
            Dispatcher dispatcher,
            bool isInternalWebBrowsing)
            : base(arguments, viewModel, dispatcher, isInternalWebBrowsing)
        {
        }

        /// <summary>
        /// Accepts only DocumentOriginalFile instances; null or any other OriginalFile subtype
        /// gives false.
        /// </summary>
        public override bool IsExpectedFileType(OriginalFile originalFile)
        {
            return (originalFile != null) && (originalFile is DocumentOriginalFile);
        }
    }
}
