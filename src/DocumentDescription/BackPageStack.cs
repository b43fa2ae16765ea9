using System.Collections.Generic;
using Fennovan.JalsaVel.Pages;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// An internal-use structure for managing pages that can be returned to after clicking on a link.
	/// </summary>
	public class BackPageStack
	{
		/// <summary>
		/// Initializes a new instance of the BackPageStack class.
		/// </summary>
		/// <param name="documentPage">Our handle to the global document GUI page.</param>
		public BackPageStack(IDocumentPage documentPage)
		{
			// The back button is updated through this page at every change to the stack.
			m_documentPage = documentPage;
			m_stack = new Stack<BackPage>();
			m_pageTurnCounter = 0;
		}

		/// <summary>
		/// Add a new BackPage object to the underlying stack.
		/// </summary>
		/// <param name="backPage">The object to add.</param>
		public void Push(BackPage backPage)
		{
			m_stack.Push(backPage);
			m_documentPage.DisplayBackButton(backPage.PageNumber);
			// A new link jump starts the page-turn count again.
			m_pageTurnCounter = 0;
		}

		/// <summary>
		/// Remove a BackPage object from the underlying stack.
		/// </summary>
		/// <returns>The removed BackPage object, if the stack isn't empty (and will subsequently enable the back button if the stack isn't empty).</returns>
		public BackPage Pop()
		{
			if (m_stack.Count > 0)
			{
				// After a pop the button shows the next page down the stack, or is hidden when the
				// stack is empty.
				BackPage page = m_stack.Pop();

				if (m_stack.Count > 0)
				{
					m_documentPage.DisplayBackButton(m_stack.Peek().PageNumber);
				}
				else
				{
					m_documentPage.DisplayBackButton(null);
				}

				return page;
			}

			// Popping an empty stack returns null and leaves the button unchanged.
			return null;
		}

		/// <summary>
		/// Increment the internal page-turn counter.
		/// </summary>
		public void RegisterPageTurn()
		{
			// Turns are counted since the last push; the counter is not reset when the stack is
			// cleared.
			m_pageTurnCounter++;

			// We do not want to get clogged up with back page information.
			if (m_pageTurnCounter > c_pageTurnsToResetStack)
			{
				ClearBackPageStack();
				m_documentPage.DisplayBackButton(null);
			}
		}

		/// <summary>
		/// Removes all items from the back page stack.
		/// </summary>
		private void ClearBackPageStack()
		{
			m_stack.Clear();
		}

		/// <summary>
		/// Turning more than 6 pages (that is, 7 turns) clears the stack, so the way back no longer
		/// makes sense.
		/// </summary>
		private const int c_pageTurnsToResetStack = 6;

		private readonly IDocumentPage m_documentPage;
		private readonly Stack<BackPage> m_stack;
		private int m_pageTurnCounter;
	}
}
