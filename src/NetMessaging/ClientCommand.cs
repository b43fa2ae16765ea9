/*
 * Base for commands built from server messages; Execute queues the subclass's ExecuteUITask on a
 * dispatcher and returns at once, so the UI work runs on that dispatcher's thread.
 */
using System;
using System.Windows.Threading;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.NetMessaging
{
	public abstract class ClientCommand
	{
		private readonly LibraryPage m_libraryPage;
		public abstract ClientCommandType Type { get; }

		protected abstract void ExecuteUITask();

		protected LibraryPage LibraryPage
		{
			get { return m_libraryPage; }
		}

		protected ClientCommand(LibraryPage libraryPage)
		{
			m_libraryPage = libraryPage;
		}

		/// <summary>
		/// Creates a clien-side command based on the message's type.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="libraryPage"></param>
		/// <returns></returns>
		public static ClientCommand CreateCommand(ServerMessage message, LibraryPage libraryPage)
		{
			// The message's kind is not inspected: every message becomes an UpdateLinkCommand.
			return new UpdateLinkCommand(message, libraryPage);
		}

		public void Execute(Dispatcher dispatcher)
		{
			dispatcher.BeginInvoke(new Action(ExecuteUITask));
		}
	}
}
