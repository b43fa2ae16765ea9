namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Stores information about a simple document password.
	/// </summary>
	public class DocumentSimplePassword : DocumentPassword
	{
		/// <summary>
		/// Initializes a new instance of the DocumentSimplePassword class to indicate no information is available.
		/// </summary>
		public DocumentSimplePassword()
			: base(false)
		{
			// The no-information case leaves IsSet false and the text empty instead of null.
			m_text = string.Empty;
		}

		/// <summary>
		/// Initializes a new instance of the DocumentSimplePassword class.
		/// </summary>
		/// <param name="text">The text of the password.</param>
		public DocumentSimplePassword(string text)
			: base(true)
		{
			// IsSet is true even if text is empty or null.
			m_text = text;
		}

		/// <summary>
		/// Gets the text of the password.
		/// </summary>
		public string Text
		{
			get { return m_text; }
		}

		private readonly string m_text;
	}
}
