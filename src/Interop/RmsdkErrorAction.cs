namespace Fennovan.JalsaVel.Interop
{
	/// <summary>
	/// Ties an error code reported by the reading engine to the error it stands for; a code
	/// matches every message that begins with it.
	/// </summary>
	public class RmsdkErrorAction<T>
	{
		private readonly string m_errorCode;
		private readonly T m_error;

		public T Error
		{
			get
			{
				return m_error;
			}
		}

		public RmsdkErrorAction(string errorCode, T error)
		{
			m_errorCode = errorCode;
			m_error = error;
		}

		/// <summary>
		/// Prefix match, as in RmsdkErrorInformation.
		/// </summary>
		public bool Matches(string fullErrorMsg)
		{
			return fullErrorMsg.StartsWith(m_errorCode);
		}
	}
}
