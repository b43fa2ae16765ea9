namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Stores information about a document password.
	/// </summary>
	public class DocumentPassword
	{
		/// <summary>
		/// Initializes a new instance of the DocumentPassword class.
		/// </summary>
		public DocumentPassword()
		{
			// A parameterless instance means no password is available.
			m_isSet = false;
		}

		/// <summary>
		/// Initializes a new instance of the DocumentPassword class.
		/// </summary>
		/// <param name="isSet">Whether the booklink password value will be set.</param>
		public DocumentPassword(bool isSet)
		{
			// Subclasses pass true only when they are given actual values.
			m_isSet = isSet;
		}

		/// <summary>
		/// Gets a value indicating whether the password value is set.
		/// </summary>
		public bool IsSet
		{
			get { return m_isSet; }
		}

		private readonly bool m_isSet;
	}
}
