namespace Solnoto.Interop
{
	/// <summary>
	/// DLL names shared by the DllImport declarations.
	/// </summary>
	public static class ExternDll
	{
		/// <summary>
		/// The file name of the user32.dll
		/// </summary>
		public const string User32 = "user32.dll";

		/// <summary>
		/// The file name of the shlwapi.dll
		/// </summary>
		public const string Shlwapi = "shlwapi.dll";
	}
}
