/*
 * Maps fulfillment error strings to FulfillmentError values and localized messages. The base
 * lookup picks the last entry whose code is a prefix of the reported string and otherwise uses the
 * generic entry.
 */
namespace Fennovan.JalsaVel.Interop
{
	public class FulfillmentErrorDictionary : RmsdkErrorDictionary<FulfillmentError>
	{
		public FulfillmentErrorDictionary()
		{
			m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_ACT_NOT_READY", FulfillmentError.NotActivated, "FulfillmentErrorNotActivated"));
			m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_LIC_WRONG_DEVICE_TYPE", FulfillmentError.WrongDeviceType, "FulfillmentErrorWrongDeviceType"));
			m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_ADEPT_NO_TOKEN", FulfillmentError.NoFulfillmentToken, "FulfillmentErrorNoFulfillmentToken"));
			m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_LIC_ALREADY_FULFILLED_BY_ANOTHER_USER", FulfillmentError.LicenseAlreadyFulfilledByAnotherUser, "FulfillmentErrorLicenseAlreadyFulfilledByAnotherUser"));
			m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_LIC_ALREADY_RETURNED", FulfillmentError.LicenseAlreadyReturned, "FulfillmentErrorLicenseAlreadyReturned"));
			m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_LIC_TOO_MANY_LOANS", FulfillmentError.TooManyLoans, "FulfillmentErrorTooManyLoans"));
			m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_NET_PROVIDER_ERROR", FulfillmentError.NetworkProviderError, "FulfillmentErrorNetworkProviderError"));
			m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_RMSERVICES_DATAFETCHFAILED", FulfillmentError.RmServicesDataFetchFailed, "FulfillmentErrorRmServicesDataFetchFailed"));
			// The extra true marks stream errors as ignorable, which IsIgnorable exposes. Every
			// other entry here takes the false default from the three-argument constructor.
			m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_STREAM_ERROR", FulfillmentError.StreamError, "FulfillmentErrorStreamError", true));
			m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_ADEPT_CORE_PASSHASH_NOT_FOUND", FulfillmentError.CorePassHashNotFound, "FulfillmentErrorCorePassHashNotFound"));
			// This code starts with W rather than E, but matching is a plain prefix test, so it is
			// found the same way as the others.
			m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("W_ADEPT_CORE_WRONG_DEVICE", FulfillmentError.CoreWrongDevice, "FulfillmentErrorCoreWrongDevice"));
			// The same code maps to RequestExpired in the activation dictionary, but here it is
			// reported as a license server problem.
			m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_ADEPT_REQUEST_EXPIRED", FulfillmentError.LicenseServerProblem, "FulfillmentErrorLicenseServerProblem"));

			// Used when no listed code is a prefix of the reported string. It shares its message
			// resource with the activation dictionary's fallback.
			m_genericError = new RmsdkErrorInformation<FulfillmentError>(string.Empty, FulfillmentError.GenericError, "UnspecifiedFailureOnFulfillmentOrActivation");
		}
	}
}
