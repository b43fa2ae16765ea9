/*
 * Bundles a function, its argument and a callback. ExecuteTask calls the callback with the
 * function's result on the same thread and skips it if the function throws.
 */
using System;

namespace Fennovan.JalsaVel.Interop
{
	internal class TaskContext
	{
		private readonly Func<object, object> m_taskFunction;
		private readonly object m_taskParameter;
		private readonly Action<object> m_callbackFunction;

		public TaskContext(Func<object, object> taskFunction, object taskParameter, Action<object> callbackFunction)
		{
			m_taskFunction = taskFunction;
			m_taskParameter = taskParameter;
			m_callbackFunction = callbackFunction;
		}

		public void ExecuteTask()
		{
			object result = m_taskFunction(m_taskParameter);
			m_callbackFunction(result);
		}
	}
}
