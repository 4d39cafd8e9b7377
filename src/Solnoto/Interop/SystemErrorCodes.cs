namespace Solnoto.Interop
{
	/// <summary>
	/// A static class to contain the expected but error-prone constants.
	/// </summary>
	public static class SystemErrorCodes
	{
		/// <summary>
		/// Constant indicating that a file association could not be found for a requested file extension as a return value from Shell.AssocQueryStringW().
		/// </summary>
		public static readonly int ErrorNoAssociation = unchecked((int)0x80070483);
	}
}
