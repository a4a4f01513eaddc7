/*
 * Static helpers for MEF plugin loading: list every nested subdirectory of a folder, and map an
 * aggregate catalog's parts to the distinct assemblies that define them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.ReflectionModel;
using System.IO;

namespace WELRORA.PluginModules
{
	/// <summary>
	/// 插件模块实现类
	/// </summary>
	public static class PluginModulesImpl
	{
		/// <summary>
		/// Container for all composition parts.
		/// </summary>
		public static CompositionContainer CompositionContainer { get; set; }

		/// <summary>
		/// 获取指定目录中的所有子目录
		/// </summary>
		public static string[] GetAllSubdirectories(string directory)
		{
			// The "*" pattern with AllDirectories walks the whole tree, not just the direct
			// children.
			return Directory.GetDirectories(directory, "*", SearchOption.AllDirectories);
		}

		public static List<Assembly> GetAllAssemblies(AggregateCatalog aggregateCatalog)
		{
			// Several parts can come from one assembly, so Distinct keeps each assembly once.
			List<Assembly> list = aggregateCatalog.Parts.Select(part => ReflectionModelServices.GetPartType(part).Value.Assembly).Distinct().ToList();
			return list;
		}
	}
}
