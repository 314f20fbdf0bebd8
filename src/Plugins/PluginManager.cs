namespace ColossalFramework.Plugins
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.IO;

    /// <summary>
    /// What the game calls to run mods: compiles a mod folder's sources into a DLL, then loads the enabled
    /// mod DLLs and creates their implementations of an interface. A mod is enabled by the entry named after
    /// its DLL in the "modsSettings" settings file.
    /// </summary>
    public static class PluginManager
    {
        public const string kModsSettingsFile = "modsSettings";

        static PluginLoader s_Loader;

        public static void EnsureSettings()
        {
            GameSettings.AddSettingsFile(new SettingsFile { systemFileName = kModsSettingsFile });
        }

        /// <summary>
        /// Compiles every .cs file under sourceFolder into outputDll, referencing the given assemblies.
        /// </summary>
        public static CompilerResults CompileSourceInFolder(string sourceFolder, string outputDll, params string[] references)
        {
            using (CodeDomProvider provider = new MonoCSharpCodeProvider())
            {
                CompilerParameters parameters = new CompilerParameters(references, outputDll);
                return provider.CompileAssemblyFromFile(parameters, Directory.GetFiles(sourceFolder, "*.cs", SearchOption.AllDirectories));
            }
        }

        /// <summary>
        /// Loads the enabled DLLs among modDlls and returns an instance of each class that implements t.
        /// </summary>
        public static ArrayList GetImplementations(string[] modDlls, Type t)
        {
            EnsureSettings();
            if (s_Loader == null)
                s_Loader = new PluginLoader();
            s_Loader.Init(modDlls);
            return s_Loader.GetImplementations(t);
        }
    }
}
