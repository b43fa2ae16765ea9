/*
 * Maps activation error strings to ActivationError values and localized messages, for the base
 * GetErrorInformation, which matches entries by prefix.
 */
namespace Fennovan.JalsaVel.Interop
{
	public class ActivationErrorDictionary : RmsdkErrorDictionary<ActivationError>
	{
		public ActivationErrorDictionary()
		{
			// An error string that begins with "E_AUTH_FAILED" and has more text after it still
			// resolves to AuthError, because only the start of the string is compared.
			m_errorInfoList.Add(new RmsdkErrorInformation<ActivationError>("E_ACT_TOO_MANY_ACTIVATIONS", ActivationError.TooManyActivations, "ActivationErrorTooManyActivations"));
			m_errorInfoList.Add(new RmsdkErrorInformation<ActivationError>("E_ADEPT_REQUEST_EXPIRED", ActivationError.RequestExpired, "ActivationErrorRequestExpired"));
			m_errorInfoList.Add(new RmsdkErrorInformation<ActivationError>("E_ADEPT_SIGNIN_ERROR", ActivationError.SignInError, "ActivationErrorSignInError"));
			m_errorInfoList.Add(new RmsdkErrorInformation<ActivationError>("E_AUTH_FAILED", ActivationError.AuthError, "ActivationErrorAuthError"));

			m_genericError = new RmsdkErrorInformation<ActivationError>(string.Empty, ActivationError.GenericError, "UnspecifiedFailureOnFulfillmentOrActivation");
		}
	}
}
