namespace Fennovan.JalsaVel.Interop
{
	/// <summary>
	/// The kinds of licence fulfilment failure that FulfillmentErrorDictionary tells apart.
	/// </summary>
	public enum FulfillmentError
	{
		NotActivated,
		WrongDeviceType,
		NoFulfillmentToken,
		LicenseAlreadyFulfilledByAnotherUser,
		LicenseAlreadyReturned,
		TooManyLoans,
		NetworkProviderError,
		RmServicesDataFetchFailed,
		StreamError,
		CorePassHashNotFound,
		CoreWrongDevice,
		LicenseServerProblem,
		GenericError
	}
}
