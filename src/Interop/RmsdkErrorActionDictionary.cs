/*
 * Holds error actions in insertion order and returns the first whose Matches accepts the full
 * message, or null when none does. Unlike RmsdkErrorDictionary, earlier entries win.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fennovan.JalsaVel.Interop
{
	public class RmsdkErrorActionDictionary<T>
	{
		protected readonly List<RmsdkErrorAction<T>> m_errorActionList;

		public RmsdkErrorActionDictionary()
		{
			m_errorActionList = new List<RmsdkErrorAction<T>>();
		}

		public void AddErrorAction(RmsdkErrorAction<T> errorAction)
		{
			m_errorActionList.Add(errorAction);
		}

		public RmsdkErrorAction<T> GetErrorAction(string fullErrorMsg)
		{
			if (string.IsNullOrEmpty(fullErrorMsg))
			{
				throw new ArgumentException("The parameter 'fullErrorMsg' should be a valid string.");
			}

			return m_errorActionList.FirstOrDefault(e => e.Matches(fullErrorMsg));
		}
	}
}
