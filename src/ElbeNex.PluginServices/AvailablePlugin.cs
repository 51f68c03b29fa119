/*
 * Holds one plugin that was found: the assembly file to load, the full class name to create from
 * it, and a name to show. All three are set only by the constructor.
 */
using System;

namespace ElbeNex.PluginServices
{
	public class AvailablePlugin {
		private string _assemblyPath;
		private string _className;
		private string _friendlyName;
		
		public string AssemblyPath {
			get { return _assemblyPath; }
		}
		
		public string ClassName {
			get { return _className; }
		}
		
		public string FriendlyName {
			get { return _friendlyName; }
		}
		
		public AvailablePlugin(string assemblyPath, string className, string friendlyName)
		{
			this._assemblyPath = assemblyPath;
			this._className = className;
			this._friendlyName = friendlyName;
		}
	}
}
