using System;

namespace Weldatix.IO
{
	public class PathHelper
	{
		/// <summary>
		/// Combina vari percorsi tramite la funzione di sistema Path.Combine
		/// </summary>
		/// <param name="paths"></param>
		/// <returns></returns>
		public static string Combine(params string[] paths)
		{
			// An empty array returns "". A null part aborts with every part joined by '|', nulls
			// shown as "null". Path.Combine restarts at a rooted later part, so ("a", "/b") gives
			// "/b".
			string fullPath= "";
			
            // Try to combine manually
			try
			{
				for(int i=0; i<paths.Length; i++)
				{
					string curPath= paths[i];
					// If parameter is null i stop the cycle, otherwise combine them
					if(curPath == null)
						throw new Exception("Empty parameter: " + i);

					// Check if we need to combine or set the first path
					if(i == 0)
						fullPath= curPath;
					else
						fullPath= System.IO.Path.Combine(fullPath, curPath);
				}
			}
			catch(Exception ex)
			{
				string paramStr= "";
				for(int i=0; i<paths.Length; i++)
				{
					// Add the parameter delimiter
					if(i > 0)
						paramStr+= "|";
					// If empty must add null
					if(paths[i] == null)
						paramStr+= "null";
					
					// Add the parameter
					paramStr+= paths[i];
				}
				// Generate exception
				throw new Exception("Can not combine paths: " + paramStr + " " + ex.ToString());
			}
			
			// Return the combined path
			return fullPath;
		}
	}
}
