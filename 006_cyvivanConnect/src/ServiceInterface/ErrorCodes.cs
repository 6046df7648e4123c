namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Error codes of responses that the web platform reacts to.
	/// </summary>
	public enum PublicErrorCode
	{
		NotFound,
		Timeout
	}

	/// <summary>
	/// Error codes of internal failures.
	/// </summary>
	public enum ErrorId
	{
		DuplicatePayment,
		PaymentRetrial
	}
}
