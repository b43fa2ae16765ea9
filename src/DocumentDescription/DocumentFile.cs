using System;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Represents a file by the document description.
	/// </summary>
	public abstract class DocumentFile
	{
		/// <summary>
		/// Save this file to the filesystem.
		/// </summary>
		public void Save()
		{
			// A deleted file cannot be saved again, because that would bring it back on disk.
			if (m_wasDeleted)
			{
				throw new InvalidOperationException("You cannot call Save() after Delete() was called.");
			}

			SaveFile();
		}

		/// <summary>
		/// Delete this file from the filesystem.
		/// </summary>
		public void Delete()
		{
			if (m_wasDeleted)
			{
				throw new InvalidOperationException("You cannot call Delete() again after Delete() was called.");
			}

			// The flag is set only after DeleteFile returns, so if the delete throws it can be
			// tried again.
			DeleteFile();
			m_wasDeleted = true;
		}

		/// <summary>
		/// implementation of the save function.
		/// </summary>
		protected abstract void SaveFile();

		/// <summary>
		/// implementation of the delete function.
		/// </summary>
		protected abstract void DeleteFile();

		private bool m_wasDeleted = false;
	}
}
