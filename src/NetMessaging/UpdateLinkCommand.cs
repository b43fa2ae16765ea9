/*
 * Shows a modal update dialog built from a server message's description and installer URL.
 */
using System.Windows;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.NetMessaging
{
	/// <summary>
	/// Pops up a dialog with download link to update the JalsaVel
	/// </summary>
	public class UpdateLinkCommand : ClientCommand
	{
		private readonly string m_message;
		private readonly string m_link;

		public override ClientCommandType Type { get { return ClientCommandType.UpdateLink; } }

		public UpdateLinkCommand(ServerMessage message, LibraryPage libraryPage) : base(libraryPage)
		{
			m_message = message.Description;
			m_link = message.InstallerUrl;
		}

		protected override void ExecuteUITask()
		{
			// The cast throws if the page's parent is not a Window; this runs on the dispatcher
			// thread through Execute, and ShowDialog blocks that thread until the dialog closes.
			var updateDialog = new UpdateAvailableDialogBox(m_message, m_link)
			{
				Owner = (Window)LibraryPage.Parent
			};
			updateDialog.ShowDialog();
		}
	}
}
