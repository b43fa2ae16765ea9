namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Stores information about document passhash.
	/// </summary>
	public class DocumentPassHashCredentials : DocumentPassword
	{
		/// <summary>
		/// Initializes a new instance of the DocumentPassHashCredentials class to indicate no information is available.
		/// </summary>
		public DocumentPassHashCredentials()
			: base(false)
		{
			// Empty strings instead of null, so callers can read both fields safely when IsSet is
			// false.
			m_username = string.Empty;
			m_password = string.Empty;
		}

		/// <summary>
		/// Initializes a new instance of the DocumentPassHashCredentials class.
		/// </summary>
		/// <param name="username">The username part of the passhash.</param>
		/// <param name="password">The password part of the passhash.</param>
		public DocumentPassHashCredentials(string username, string password)
			: base(true)
		{
			// Stored as given; a null or empty value still leaves IsSet true.
			m_username = username;
			m_password = password;
		}

		/// <summary>
		/// Gets the username for authenticating the book.
		/// </summary>
		public string Username
		{
			get { return m_username; }
		}

		/// <summary>
		/// Gets the password for authenticating the book.
		/// </summary>
		public string Password
		{
			get { return m_password; }
		}

		private readonly string m_username;
		private readonly string m_password;
	}
}
