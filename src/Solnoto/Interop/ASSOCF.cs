using System;

namespace Solnoto.Interop
{
	//https://www.pinvoke.net/default.aspx/Enums/ASSOCF.html

	[Flags]
	public enum ASSOCF : Int32
	{
		/// <remarks>
		/// There are no flags specified.
		/// </remarks>
		ASSOCF_NONE = 0x00000000,

		/// <summary>
		/// The values from here to the end follow the Windows ASSOCF flag definitions and must not
		/// be renumbered.
		/// </summary>
		ASSOCF_INIT_NOREMAPCLSID = 0x00000001,

		ASSOCF_INIT_BYEXENAME = 0x00000002,

		/// <summary>
		/// Same bit as ASSOCF_INIT_BYEXENAME; both names exist, so this enum holds duplicate
		/// values.
		/// </summary>
		ASSOCF_OPEN_BYEXENAME = 0x00000002,

		ASSOCF_INIT_DEFAULTTOSTAR = 0x00000004,

		ASSOCF_INIT_DEFAULTTOFOLDER = 0x00000008,

		ASSOCF_NOUSERSETTINGS = 0x00000010,

		ASSOCF_NOTRUNCATE = 0x00000020,

		ASSOCF_VERIFY = 0x00000040,

		ASSOCF_REMAPRUNDLL = 0x00000080,

		ASSOCF_NOFIXUPS = 0x00000100,

		ASSOCF_IGNOREBASECLASS = 0x00000200,

		/// <summary>
		/// Per security restriction, the Microsoft Edge browser and Windows Internet Explorer 7 call AssocQueryString with the ASSOCF_INIT_IGNOREUNKNOWN flag set.
		/// Setting this flag allows the dialog box to, if needed, bypass the Open With dialog box.
		/// </summary>
		/// <remarks>
		/// In versions of Internet Explorer earlier than Windows Internet Explorer 7, instead of setting the ASSOCF_INIT_IGNOREUNKNOWN flag,
		/// you should use the IQueryAssociations::Init method and the ASSOCF_INIT_IGNOREUNKNOWN flag to get IQueryAssociations.
		/// Use IQueryAssociations::GetString to retrieve executable file information.
		/// </remarks>
		ASSOCF_INIT_IGNOREUNKNOWN = 0x00000400,


		/// <summary>
		/// Ignore the information in any occurrence of the ProgID value under the FileExts subkey of HKEY_CURRENT_USER.
		/// </summary>
		/// <remarks>
		/// -------------------------------------------
		/// Security Issue blocking the use of ProgIDs
		/// -------------------------------------------
		/// By default, Windows Vista, Windows XP with SP2, and Windows XP Tablet PC Edition 2005 calls the AssocQueryString function
		/// using the ASSOCF_INIT_FIXED_PROGID flag to ignore the ProgID contained in the FileExts subkey of the HKEY_CURRENT_USER hive
		/// assigned to a specified file type.
		///
		/// Note that this issue applies not only to use of the Solnoto.Interop.NativeMethods.AssocQueryString[Ex] methods, but also using
		/// IQueryAssociations::GetString with the flag - when getting a "command" or other kind of string which is ProgID-based.
		///
		/// These operating systems use this flag to fix an exploit based on using the FileExts subkey of the HKEY_CURRENT_USER hive
		/// for a specified file type to specify an application to handle a file with the extension irrespective of the contents of the
		/// ProgID subkey. This exploit could enable the exploiter to use HKEY_CURRENT_USER, located in the user's profile and not
		/// secured with the operating system, to spoof the association of a file type with a specific ProgID, and thereby execute
		/// the handling application indicated by the ProgID subkey of HKEY_CLASSES_ROOT. This subkey is writeable by administrators only.
		/// </remarks>
		ASSOCF_INIT_FIXED_PROGID = 0x00000800,

		/// <summary>
		/// Marks the association string as a protocol rather than a file extension.
		/// </summary>
		ASSOCF_IS_PROTOCOL = 0x00001000,

		ASSOCF_INIT_FOR_FILE = 0x00002000
	}
}
