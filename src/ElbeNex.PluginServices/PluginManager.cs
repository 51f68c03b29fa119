using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace ElbeNex.PluginServices
{
	public static class PluginManager {
		
		// Every public class in the assemblies of path that implements the interface named interfaceName;
		// its FriendlyName is its [DisplayName], or else its class name
		public static List<AvailablePlugin> FindPlugins(string path, string interfaceName)
		{
			List<AvailablePlugin> plugins = new List<AvailablePlugin>();
			
			foreach (string file in Directory.GetFiles(path, "*.dll")) {
				Assembly assembly;
				try {
					assembly = Assembly.LoadFrom(file);
				} catch (BadImageFormatException) {
					// A file that is not a .NET assembly is skipped; any other load failure still
					// throws.
					continue;
				}
				
				foreach (Type type in assembly.GetExportedTypes()) {
					// GetInterface matches by name alone, so the interface may come from any
					// assembly.
					if (type.IsClass && !type.IsAbstract && type.GetInterface(interfaceName) != null) {
						DisplayNameAttribute name = (DisplayNameAttribute)Attribute.GetCustomAttribute(type, typeof(DisplayNameAttribute));
						plugins.Add(new AvailablePlugin(file, type.FullName, name != null ? name.DisplayName : type.Name));
					}
				}
			}
			return plugins;
		}
		
		public static object CreateInstance(AvailablePlugin plugin)
		{
			// Loads from the path again; CreateInstance returns null when no class has that name
			// there.
			return Assembly.LoadFrom(plugin.AssemblyPath).CreateInstance(plugin.ClassName);
		}
	}
}
