using System;
using System.IO;
using log4net.Util;

namespace Solnoto
{
	/// <summary>
	/// This class allows us to add patterns using special folders to a log4net config file
	/// </summary>
	public class SpecialFolderPatternConverter : PatternConverter
	{
		/// <summary>
		/// Writes LocalApplicationData when the LOCALAPPDATA variable is set, and roaming
		/// ApplicationData when it is not.
		/// </summary>
		protected override void Convert(TextWriter writer, object state)
		{
			string environmentAppDataPath = Environment.GetEnvironmentVariable("LOCALAPPDATA");
			if(string.IsNullOrEmpty(environmentAppDataPath))
			{
				writer.Write(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));					
			}
			else
			{
				writer.Write(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));					
				
			}
		}
	}
}
