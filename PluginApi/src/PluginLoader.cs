/*
 * Loads a plugin by reflection, either from a file path or from an already loaded assembly, and
 * records that assembly in _pluginAssembly for every later type search. It takes the first public
 * concrete class deriving from Zalbevan.ClientApplication, then one deriving from Zalbevan.Plugin,
 * and creates each with no constructor arguments. It then calls the non-public InternalLoad on the
 * plugin and on the client application, so the two are joined to each other and to the native API.
 * Failures are traced and turn into a null result instead of an exception.
 */
using System;
using System.Reflection;

namespace Zalbevan
{
	public class PluginLoader
	{
		/// <summary>
		/// FindType reads this field, so it must be set before any search; while it is null, every
		/// search finds nothing.
		/// </summary>
		private Assembly _pluginAssembly = null;

		/// <summary>
		/// Each static entry uses a new loader, so one load never sees another load's assembly.
		/// </summary>
		public static Plugin Load(string pluginFilePath, INativeApi nativeApi)
		{
			var loader = new PluginLoader();
			return loader.LoadPlugin(pluginFilePath, nativeApi);
		}

		public static Plugin Load(Assembly pluginAssembly, INativeApi nativeApi)
		{
			var loader = new PluginLoader();
			return loader.LoadPlugin(pluginAssembly, nativeApi);
		}

		public static INativeApi LoadNativeApi()
		{
			var loader = new PluginLoader();
			// The native API is not in a plugin assembly: the type is searched in the assembly
			// already loaded that defines it.
			loader._pluginAssembly = Array.Find(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetType("Zalbevan.NativeApi") != null);
			// Passes one null constructor argument. If no loaded assembly defines the type, or the
			// instance is not an INativeApi, the result is null.
			return loader.CreateInstanceByFullTypeName("Zalbevan.NativeApi", new object[] { null }) as INativeApi;
		}

		private Plugin LoadPlugin(string pluginFilePath, INativeApi nativeApi)
		{
			try
			{
				Tracer.Trace($"Loading '{pluginFilePath}'");

				// A missing or invalid file throws here and is caught below, which returns null.
				var pluginAssembly = Assembly.LoadFrom(pluginFilePath);
				return this.LoadPlugin(pluginAssembly, nativeApi);
			}
			catch (Exception e)
			{
				Tracer.Warning("Cannot load plugin file", e);
				return null;
			}
		}

		private Plugin LoadPlugin(Assembly pluginAssembly, INativeApi nativeApi)
		{
			try
			{
				Tracer.Trace($"Loading from '{pluginAssembly.FullName}'");
				_pluginAssembly = pluginAssembly;

				Tracer.Trace($"Creating client application class");
				// CreateInstance returns null when no type matches, so the pattern test fails and
				// loading stops before the plugin class is looked up.
				if ((this.CreateInstanceByFullBaseTypeName("Zalbevan.ClientApplication") is ClientApplication clientApplication) == false)
				{
					return null;
				}

				Tracer.Trace($"Creating plugin class");
				if ((this.CreateInstanceByFullBaseTypeName("Zalbevan.Plugin") is Plugin plugin) == false)
				{
					return null;
				}

				// Because || short-circuits, the client application's InternalLoad runs only after
				// the plugin's has succeeded.
				if (this.InvokeInternalLoad(plugin, nativeApi, clientApplication) == false ||
					this.InvokeInternalLoad(clientApplication, plugin, nativeApi) == false)
				{
					return null;
				}

				return plugin;
			}
			catch (Exception e)
			{
				Tracer.Warning("Cannot load plugin", e);
				return null;
			}
		}

		private object CreateInstanceByFullTypeName(string fullTypeName, params object[] parameters)
		{
			Tracer.Trace($"Creating class '{fullTypeName}'");
			var type = this.FindTypeByFullTypeName(fullTypeName);
			return this.CreateInstance(type, parameters);
		}

		private object CreateInstanceByFullBaseTypeName(string fullBaseTypeName, params object[] parameters)
		{
			Tracer.Trace($"Creating class based on '{fullBaseTypeName}'");
			var type = this.FindTypeByFullBaseTypeName(fullBaseTypeName);
			return this.CreateInstance(type, parameters);
		}

		private object CreateInstance(Type type, params object[] parameters)
		{
			if (null == type)
			{
				return null;
			}

			// An empty parameters array selects the parameterless constructor; if there is none,
			// this throws and the caller's catch returns null.
			var instance = Activator.CreateInstance(type, parameters);
			if (instance == null)
			{
				Tracer.Warning($"'{type.Name}' class not created");
			}
			else
			{
				Tracer.Trace($"'{type.Name}' class created");
			}

			return instance;
		}

		private Type FindTypeByFullTypeName(string fullTypeName)
		{
			// Only public types are searched, and the first match in GetExportedTypes order wins.
			return this.FindType(type =>
				type.IsClass && type.IsAbstract == false && type.FullName.Equals(fullTypeName));
		}

		private Type FindTypeByFullBaseTypeName(string fullBaseTypeName)
		{
			return this.FindType(type =>
				type.IsClass && type.IsAbstract == false && type.IsInheritedFrom(fullBaseTypeName));
		}

		private Type FindType(Func<Type, bool> typeSearchFunc)
		{
			var types = _pluginAssembly?.GetExportedTypes() ?? Type.EmptyTypes;
			foreach (var type in types)
			{
				if (typeSearchFunc(type))
				{
					Tracer.Trace($"'{type.Name}' type found");
					return type;
				}
			}

			Tracer.Warning("Type not found");
			return null;
		}

		private bool InvokeInternalLoad(object instance, params object[] parameters)
		{
			try
			{
				Tracer.Trace($"Calling method");

				// Climbs the base-type chain because GetMethod does not return private methods
				// declared in a base class.
				MethodInfo FindMethod(Type type)
				{
					var method = type.GetMethod("InternalLoad", BindingFlags.Instance | BindingFlags.NonPublic);
					if (method != null)
					{
						return method;
					}

					if (type.BaseType != null)
					{
						return FindMethod(type.BaseType);
					}

					return null;
				}

				var methodInfo = FindMethod(instance.GetType());
				if (methodInfo == null)
				{
					Tracer.Warning($"Method not found");
					return false;
				}
				// Exceptions thrown inside InternalLoad arrive wrapped in
				// TargetInvocationException and are caught below, giving false.
				methodInfo.Invoke(instance, parameters);

				return true;
			}
			catch (Exception e)
			{
				Tracer.Warning("Method failed", e);
				return false;
			}
		}
	}
}
