/*
 * Describes one native error code: the enum value it maps to, a message resolved from a resource
 * id, whether it can be ignored, and a handled flag that callers set and the dictionary lookup
 * clears.
 */
using System;
using System.Text;

namespace Fennovan.JalsaVel.Interop
{
	public class RmsdkErrorInformation<T>
	{
		private readonly string m_errorCode;
		private readonly T m_error;
		private readonly string m_errorMessage;
		private readonly bool m_isIgnorable;
		public bool m_wasHandled;

		public T Error
		{
			get
			{
				return m_error;
			}
		}

		public string Message
		{
			get
			{
				return this.m_errorMessage;
			}
		}

		public bool IsIgnorable
		{
			get
			{
				return m_isIgnorable;
			}
		}

		public bool WasHandled
		{
			get
			{
				return m_wasHandled;
			}
		}

		public RmsdkErrorInformation(string errorCode, T error, string errorMessageResourceId)
			: this(errorCode, error, errorMessageResourceId, false)
		{
		}

		public RmsdkErrorInformation(string errorCode, T error, string errorMessageResourceId, bool isIgnorable)
		{
			m_errorCode = errorCode;
			m_error = error;
			// The resource lookup happens at construction, so the stored text stays fixed for the
			// life of this instance.
			m_errorMessage = Reader.App.GetString(errorMessageResourceId);
			m_isIgnorable = isIgnorable;
			m_wasHandled = false;
		}

		public bool Matches(string errorCode)
		{
			// This is a prefix test, so "E_LIC_TOO_MANY_LOANS detail" matches the entry whose code
			// is E_LIC_TOO_MANY_LOANS.
			return errorCode.StartsWith(m_errorCode);
		}

		public void SetErrorAsHandled()
		{
			m_wasHandled = true;
		}

		public void ResetHandled()
		{
			m_wasHandled = false;
		}
	}
}
