using System.Runtime.InteropServices;
using System.Text;

namespace Solnoto.Interop
{
	/// <summary>
	/// Contains all Pinvoke methods
	/// </summary>
	public static class NativeMethods
	{
		#region PInvoke methods

		#region Shlwapi.dll

		//https://www.pinvoke.net/default.aspx/shlwapi/AssocQueryString.html
		//https://msdn.microsoft.com/en-us/library/windows/desktop/bb762485(v=vs.85).aspx

		/// <summary>
		/// Searches for and retrieves a file or protocol association-related string from the registry.
		/// </summary>
		/// <param name="flags">[in, optional]. Flags that can be used to modify the behavior of the function. One of the following values.</param>
		/// <param name="str">[in]. One of the following values.</param>
		/// <param name="pszAssoc">[in]. Pointer to a null-terminated string that contains the application-defined association string, .ini file extension, for example. For details, see Parameters.</param>
		/// <param name="pszExtra">[in, optional]. Pointer to a null-terminated string that contains a piece of information that can be used when accessing particular attributes. For details, see Parameters.</param>
		/// <param name="pszOut">[out, optional]. Pointer to a string that contains the retrieved value. Use null to discover the required size of the buffer.</param>
		/// <param name="pcchOut">[in, out]. Pointer to a variable that receives the number of retrieved characters, including the terminating null character. When the function returns S_FALSE, *pcchOut contains the required size of the buffer, in characters.</param>
		/// <returns></returns>
		[DllImport(ExternDll.Shlwapi, SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "AssocQueryString")]
		public static extern int AssocQueryString(ASSOCF flags,
		                                          ASSOCSTR str,
		                                          string pszAssoc,
		                                          string pszExtra,
		                                          [Out] StringBuilder pszOut,
		                                          [In, Out] ref System.UInt32 pcchOut);

		#endregion

		#region user32.dll

		/// <summary>
		/// ExactSpelling means the runtime binds to exactly this export name and tries no A or W
		/// suffixed form.
		/// </summary>
		[DllImport(ExternDll.User32, ExactSpelling=true, CharSet=CharSet.Auto)]
		public static extern bool SetForegroundWindow(System.IntPtr hWnd);
		
		[DllImport(ExternDll.User32, ExactSpelling=true, CharSet=CharSet.Auto)]
		public static extern System.IntPtr GetForegroundWindow();
		
		/// <summary>
		/// Passing IntPtr.Zero for lpdwProcessId skips the process id, and the return value is the
		/// thread id.
		/// </summary>
		[DllImport(ExternDll.User32, ExactSpelling=true, SetLastError=true, CharSet=CharSet.Auto)]
		public static extern int GetWindowThreadProcessId(System.IntPtr hWnd, System.IntPtr lpdwProcessId);
		
		/// <summary>
		/// Call this with true and then with false for the same thread pair, so the input state is
		/// shared only briefly.
		/// </summary>
		[DllImport(ExternDll.User32, ExactSpelling=true, SetLastError=true, CharSet=CharSet.Auto)]
		public static extern bool AttachThreadInput(int idAttach, int idAttachTo, bool fAttach);
		
		#endregion

		#endregion
	}
}
