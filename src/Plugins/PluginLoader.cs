using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Reflection;
using System.IO;
using System.Diagnostics;

using ColossalFramework.IO;

namespace ColossalFramework.Plugins
{
    /// <summary>
    /// Callers up the stack must hold the infrastructure permission to use this class.
    /// </summary>
    [SecurityPermissionAttribute(SecurityAction.Demand, Infrastructure = true)]
    sealed class PluginLoader : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// This function intercepts an assembly load() request and redirects the call to a different file in case needed.
        /// The assembly is looked up in Assets/ModdingAPI first and in the Managed data folder of the running process second.
        /// </summary>
        static Assembly ResolveInterface(object sender, ResolveEventArgs args)
        {
            CODebug.Log(InternalLogChannel.Mods, "Resolving Assembly " + args.Name);
            var newPath = Path.Combine(Path.Combine(Path.Combine(DataLocation.applicationBase, "Assets"), "ModdingAPI"), new AssemblyName(args.Name).Name + ".dll");
            if(!File.Exists(newPath))
            {
                // For a process named "Game" this is applicationBase/Game_Data/Managed/Foo.dll.
                using (var process = Process.GetCurrentProcess())
                {
                    newPath = Path.Combine(Path.Combine(Path.Combine(DataLocation.applicationBase, process.ProcessName + "_Data"), "Managed"), new AssemblyName(args.Name).Name + ".dll");
                }
            }

            if(!File.Exists(newPath))
            {
                // Returning null lets the runtime raise its normal load failure for the requesting
                // assembly.
                return null;
            }

            var assembly = Assembly.LoadFrom(newPath);
            return assembly;
        }

        /// <summary>
        /// A list of assemblies we loaded
        /// </summary>
        List<Assembly> assemblies { get; set; }

        /// <summary>
        /// Caches the constructors once they are found, so we don't go through all DLLs every time around, but
        /// instead only once.
        /// </summary>
        Dictionary<Type, LinkedList<ConstructorInfo>> constructorCache { get; set; }

        /// <summary>
        /// The output device we currently write to
        /// </summary>
        public TextWriter Log
        {
            // Setting null clears the writer, and the getter then returns null.
            get { return (m_Log == null) ? null : m_Log.instance; }
            set { m_Log = (value != null) ? new Sponsor<TextWriter>(value) : null; }
        }

        Sponsor<TextWriter> m_Log;

        public PluginLoader()
        {
            // Starts on TextWriter.Null so writes succeed before a caller assigns a real writer.
            Log = TextWriter.Null;
            this.constructorCache = new Dictionary<Type, LinkedList<ConstructorInfo>>();
            this.assemblies = new List<Assembly>();

            // Enables every channel so the Mods messages written here are shown.
            CODebug.EnableChannels(InternalLogChannel.All);
            // The handler is static, so this subscription does not keep the loader reachable; each
            // loader adds one more handler and Dispose takes it off again.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveInterface;
        }

        ~PluginLoader()
        {
            Dispose(false);
        }

        #region API
        /// <summary>
        /// Initializes the plugin loader
        /// </summary>
        public void Init(string[] paths)
        {
            // Clearing first makes repeated Init calls replace the list and drop constructors
            // cached from the previous set; assemblies already loaded stay in the domain.
            Uninit();

            foreach (var path in paths)
            {
                try
                {
                    // The setting key is the file name without extension, so "mods/a/Foo.dll" and
                    // "mods/b/Foo.dll" share one switch; a mod with no stored setting counts as
                    // disabled.
                    if((bool) new SavedBool(Path.GetFileNameWithoutExtension(path), "modsSettings", false))
                    {
                        // LoadFile does not probe the mod's own folder for dependencies, so every
                        // reference it needs is resolved through ResolveInterface from the game's
                        // folders.
                        var assembly = Assembly.LoadFile(path);
                        CODebug.Log(InternalLogChannel.Mods, "Loaded assembly " + assembly.GetName().Name);
                        this.assemblies.Add(assembly);
                    }
                }
                catch(ReflectionTypeLoadException ex)
                {
                    CODebug.Log(InternalLogChannel.Mods, "Plugin " + Path.GetFileName(path) + " failed to load");
                    foreach(var exception in ex.LoaderExceptions)
                    {
                        CODebug.Log(InternalLogChannel.Mods, "\t" + exception.GetType().Name + ": " + exception.Message);
                    }
                }
                catch(System.BadImageFormatException)
                {
                    CODebug.Log(InternalLogChannel.Mods, "Plugin " + Path.GetFileName(path) + " is not a valid assembly");
                }
                catch(System.Exception ex)
                {
                    CODebug.Log(InternalLogChannel.Mods, "Plugin " + Path.GetFileName(path) + " failed to load");
                    CODebug.Log(InternalLogChannel.Mods, "\t" + ex.GetType().Name + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Clears all loaded assemblies and constructor caches
        /// </summary>
        public void Uninit()
        {
            this.assemblies.Clear();
            this.constructorCache.Clear();
        }

        /// <summary>
        /// Returns all implementations of the given interface
        /// </summary>
        public System.Collections.ArrayList GetImplementations(Type t)
        {
            var implementations = new System.Collections.ArrayList();

            var constructors = GetConstructors(t);
            foreach (var constructor in constructors)
            {
                // A failed instantiation adds null, so the list keeps one entry per constructor
                // and callers must expect null entries.
                implementations.Add(CreateInstance(constructor));
            }

            return implementations;
        }

        public System.Collections.ArrayList GetImplementations(Type t, string path)
        {
            var implementations = new System.Collections.ArrayList();

            var constructors = GetConstructors(t, path);
            foreach (var constructor in constructors)
            {
                implementations.Add(CreateInstance(constructor));
            }
            

            return implementations;
        }

        /// <summary>
        /// Returns the name of the assembly that the given instance comes from
        /// </summary>
        public AssemblyName GetOwningAssembly(object instance)
        {
            var type = instance.GetType();
            return type.Assembly.GetName();
        }

        /// <summary>
        /// Returns the type name of the given instance
        /// </summary>
        public string GetTypeName(object instance)
        {
            var type = instance.GetType();
            return type.FullName;
        }

        /// <summary>
        /// Returns the first implementation of the given interface
        /// </summary>
        public object GetImplementation(Type t)
        {
            var implementations = GetImplementations(t);
            if(implementations != null && implementations.Count > 0)
            {
                // The first entry may be null even when a later implementation was created.
                return implementations[0];
            }

            return null;
        }

        public object GetImplementation(Type t, string path)
        {
            var implementations = GetImplementations(t, path);
            if (implementations != null && implementations.Count > 0)
            {
                return implementations[0];
            }

            return null;
        }
        #endregion

        #region Loading modules
        /// <summary>
        /// Returns all constructors of public, non-abstract classes in all loaded assemblies
        /// </summary>
        IEnumerable<ConstructorInfo> GetConstructors(Type t)
        {
            // Empty results are cached too, so assemblies added later are not seen until Init or
            // Uninit runs.
            if (this.constructorCache.ContainsKey(t))
            {
                return this.constructorCache[t];
            }
            else
            {
                var constructors = new LinkedList<ConstructorInfo>();
                foreach (var assembly in assemblies)
                {
                    // GetTypes throws for an assembly whose types cannot all load; the exception
                    // reaches the caller and nothing is cached.
                    foreach (var type in assembly.GetTypes())
                    {
                        // Only implemented interfaces are matched, including inherited ones, so
                        // passing a class type finds nothing; nested and non-public classes
                        // qualify.
                        if (type.IsClass && !type.IsAbstract && type.GetInterfaces().Contains(t))
                        {
                            var constructor = type.GetConstructor(Type.EmptyTypes);
                            if (constructor != null)
                            {
                                constructors.AddLast(constructor);
                            }
                        }
                    }
                }

                this.constructorCache[t] = constructors;
                return constructors;
            }
        }

        /// <summary>
        /// This lookup is never cached and scans again on every call.
        /// </summary>
        IEnumerable<ConstructorInfo> GetConstructors(Type t, string path)
        {
            var constructors = new LinkedList<ConstructorInfo>();
            foreach (var assembly in assemblies)
            {
                // Location holds the full path given to LoadFile, so a relative or differently
                // cased path matches nothing.
                if (string.Compare(assembly.Location, path) == 0)
                {
                    foreach (var type in assembly.GetTypes())
                    {
                        if (type.IsClass && !type.IsAbstract && type.GetInterfaces().Contains(t))
                        {
                            var constructor = type.GetConstructor(Type.EmptyTypes);
                            if (constructor != null)
                            {
                                constructors.AddLast(constructor);
                            }
                        }
                    }
                }
                
            }

            return constructors;
        }

        /// <summary>
        /// Returns all constructors of public, non-abstract classes in all loaded assemblies
        /// </summary>
        IEnumerable<ConstructorInfo> GetConstructors<TInterface>()
        {
            if (this.constructorCache.ContainsKey(typeof(TInterface)))
            {
                return this.constructorCache[typeof(TInterface)];
            }
            else
            {
                var constructors = new LinkedList<ConstructorInfo>();
                foreach (var assembly in assemblies)
                {
                    foreach (var type in assembly.GetTypes())
                    {
                        if (type.IsClass && !type.IsAbstract && type.GetInterfaces().Contains(typeof(TInterface)))
                        {
                            var constructor = type.GetConstructor(Type.EmptyTypes);
                            if (constructor != null)
                            {
                                constructors.AddLast(constructor);
                            }
                        }
                    }
                }

                this.constructorCache[typeof(TInterface)] = constructors;
                return constructors;
            }
        }

        /// <summary>
        /// Returns a list of instances implementing the given interface from the given assembly
        /// </summary>
        IEnumerable<TInterface> GetImplementations<TInterface>(Assembly assembly)
        {
            var modules = new List<TInterface>();
            foreach (var type in assembly.GetTypes())
            {
                if (type.IsClass && !type.IsAbstract && type.GetInterfaces().Contains(typeof(TInterface)))
                {
                    var module = default(TInterface);
                    var constructorInfo = type.GetConstructor(Type.EmptyTypes);
                    
                    if (constructorInfo != null)
                    {
                        module = CreateInstance<TInterface>(constructorInfo);
                    }

                    // Unlike the object overload, failed instances are left out here.
                    if (module != null)
                    {
                        modules.Add(module);
                    }
                }
            }

            return modules;
        }

        /// <summary>
        /// Creates an instance of the type implemented in the given constructor info object
        /// </summary>
        TInterface CreateInstance<TInterface>(ConstructorInfo constructor)
        {
            var module = default(TInterface);
            try
            {
                // The cast sits inside the try, so a type that does not convert to TInterface is
                // logged and yields the default value.
                module = (TInterface)constructor.Invoke(null);
            }
            catch (Exception ex)
            {
                CODebug.Error(InternalLogChannel.Mods, "Unable to instantiate type " + constructor.ReflectedType.FullName + " in plugin " + Path.GetFileName(constructor.ReflectedType.Assembly.Location));
                CODebug.Error(InternalLogChannel.Mods, "\t" + ex.GetType().Name +": " + ex.Message);
            }

            return module;
        }

        /// <summary>
        /// Creates an instance of the type implemented in the given constructor info object
        /// </summary>
        object CreateInstance(ConstructorInfo constructor)
        {
            object module = null;
            try
            {
                module = constructor.Invoke(null);
            }
            catch (Exception ex)
            {
                CODebug.Error(InternalLogChannel.Mods, "Unable to instantiate type " + constructor.ReflectedType.FullName + " in plugin " + Path.GetFileName(constructor.ReflectedType.Assembly.Location));
                CODebug.Error(InternalLogChannel.Mods, ex.GetType().Name + ":" + ex.Message);
            }

            return module;
        }

        /// <summary>
        /// Returns the first instance of the module implementing the given interface from the given assembly
        /// </summary>
        TInterface GetImplementation<TInterface>(Assembly assembly)
        {
            return this.GetImplementations<TInterface>(assembly).FirstOrDefault();
        }
        #endregion


        #region Dispose implementation
        public void Dispose()
        {
            Dispose(true);
            // Cleanup already ran, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // On the finalizer path managed members may already be finalized, so nothing is
            // touched.
            if (disposing)
            {
                Uninit();
                AppDomain.CurrentDomain.AssemblyResolve -= ResolveInterface;
                if (m_Log != null)
                {
                    m_Log.Dispose();
                }
            }
        }
        #endregion
    }
}
