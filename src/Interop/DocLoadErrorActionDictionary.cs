using System.Linq;

namespace Fennovan.JalsaVel.Interop
{
	/// <summary>
	/// Extends interop error handling to BookLink-specific errors
	/// </summary>
	public class DocLoadErrorActionDictionary : RmsdkErrorActionDictionary<DocLoadError>
	{
		public DocLoadErrorActionDictionary()
		{
		}

		/// <summary>
		/// Returns null when no entry matches the error.
		/// </summary>
		public RmsdkErrorAction<DocLoadError> GetErrorAction(DocLoadError error)
		{
            return m_errorActionList.FirstOrDefault(e => e.Error == error);
		}
	}

}
