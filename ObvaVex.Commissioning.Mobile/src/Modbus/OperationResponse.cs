namespace ObvaVex.Commissioning.Mobile.Modbus
{
	/// <summary>
	/// Describes the response from the read or write operation
	/// </summary>
	public enum OperationResponse
	{
		/// <summary>
		/// The transaction was successful
		/// </summary>
		Ok,

		/// <summary>
		/// There was an expected error during the transaction
		/// </summary>
		Error,

		/// <summary>
		/// The transaction did not complete in the given time.
		/// </summary>
		Timeout,

		Custom,

		/// <summary>
		/// The firmware update was completed.
		/// </summary>
		Success,

		/// <summary>
		/// The firmware update file is not valid.
		/// </summary>
		ValidationError,

		/// <summary>
		/// The upload of the firmware to the device failed.
		/// </summary>
		UploadError,

		/// <summary>
		/// The firmware update was aborted.
		/// </summary>
		AbortError
	}
}
