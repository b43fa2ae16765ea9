namespace Fennovan.JalsaVel.Interop
{
	/// <summary>
	/// The kinds of device activation failure that ActivationErrorDictionary tells apart.
	/// </summary>
	public enum ActivationError
	{
		TooManyActivations,
		RequestExpired,
		SignInError,
		AuthError,
		GenericError
	}
}
