using System;

namespace Solnoto.Interop
{
	/// <summary>
	/// Which association string AssocQueryString retrieves; the value follows the Windows ASSOCSTR
	/// definition.
	/// </summary>
	public enum ASSOCSTR : Int32
	{
		/// <summary>
		/// The MIME content type of the extension.
		/// </summary>
		ASSOCSTR_CONTENTTYPE = 14
	}
}
