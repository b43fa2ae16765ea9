/*
 * Base class for error lookups. Subclass constructors fill m_errorInfoList and set m_genericError,
 * which is the fallback entry.
 */
using System;
using System.Collections.Generic;

namespace Fennovan.JalsaVel.Interop
{
	public abstract class RmsdkErrorDictionary<T>
	{
		protected readonly List<RmsdkErrorInformation<T>> m_errorInfoList;
		protected RmsdkErrorInformation<T> m_genericError;

		public RmsdkErrorDictionary()
		{
			m_errorInfoList = new List<RmsdkErrorInformation<T>>();
		}

		public RmsdkErrorInformation<T> GetErrorInformation(string errorCode)
		{
			if (string.IsNullOrEmpty(errorCode))
			{
				throw new ArgumentException("The parameter 'errorCode' should be a valid string.");
			}

			RmsdkErrorInformation<T> errorInfo = null;
			// The loop does not stop at a match, so when several codes prefix the string, the last
			// listed one wins.
			foreach (RmsdkErrorInformation<T> e in m_errorInfoList)
			{
				if(e.Matches(errorCode))
				{
					errorInfo = e;
				}
			}

			if(errorInfo == null)
			{
				errorInfo = m_genericError;
			}

			// Entries are shared objects, so the handled flag left by an earlier lookup is cleared
			// here.
			errorInfo.ResetHandled();
			return errorInfo;
		}
	}
}
