/*
 * Finds candidate assembly files, keeps the ones every pre-load validator accepts, loads them
 * through the loader, and returns the ones every post-load validator accepts. A file that fails to
 * load is logged and skipped. Loading also registers an AssemblyResolve handler on the current
 * AppDomain. The handler resolves dependencies from a "modules" folder next to the executing
 * assembly, and loads only files that pass the signed-dependency validator. The post-load filter
 * is deferred, so those validators run only when the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IXVEVO.SSF.Common;
using IXVEVO.SSF.WebService.DynamicLoading.Interfaces;

namespace IXVEVO.SSF.WebService.DynamicLoading
{
    internal class DynamicAssemblyLoader
    {
        private readonly IAssemblyLoaderHP _loader;
        private readonly IAssemblyFileFinder _finder;
        private readonly IEnumerable<IAssemblyFileValidator> _preloadAssemblyValidators;
        private readonly IEnumerable<ILoadedAssemblyValidator> _postloadAssemblyValidators;
        private readonly IAssemblyFileValidator _preloadDependencySignedValidator;
        private readonly string _baseLoadDirectory;

        public DynamicAssemblyLoader(IAssemblyLoaderHP loader,
            IAssemblyFileFinder finder, 
            IEnumerable<IAssemblyFileValidator> preloadAssemblyValidators,
            IEnumerable<ILoadedAssemblyValidator> postloadAssemblyValidators,
            IAssemblyFileValidator preloadDependencySignedValidator)
        {
            _loader = loader;
            _finder = finder;
            _postloadAssemblyValidators = postloadAssemblyValidators;
            _preloadAssemblyValidators = preloadAssemblyValidators;
            _preloadDependencySignedValidator = preloadDependencySignedValidator;

            // CodeBase is a URI, so LocalPath turns it into a file path first. If the directory
            // name is null, the empty string makes this the relative path "modules".
            _baseLoadDirectory = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) ?? "", "modules");

        }

        public IEnumerable<Assembly> LoadValidatedAssemblies()
        {
            // The pre-load filter is lazy, so each file is validated right before LoadFiles tries
            // to load it, inside the same loop.
            return GetValidatedLoadedAssemblies(LoadFiles(GetValidatedFiles(_finder.FindFiles())));
        }

        private IEnumerable<string> GetValidatedFiles(IEnumerable<string> filesToValidate)
        {
            // The lambda parameter holds a file path. All returns true for an empty validator
            // list, so with no validators every file passes.
            return filesToValidate.Where(loadedAssembly => _preloadAssemblyValidators.All(x => x.Validate(loadedAssembly)));
        }

        private IEnumerable<Assembly> GetValidatedLoadedAssemblies(IEnumerable<Assembly> loadedAssembliesToValidate)
        {
            // The result is a deferred Where, so the post-load validators run on each enumeration
            // by the caller, not here.
            return loadedAssembliesToValidate.Where(loadedAssembly => _postloadAssemblyValidators.All(x => x.Validate(loadedAssembly)));
        }

        private IEnumerable<Assembly> LoadFiles(IEnumerable<string> filesToLoad)
        {
            var loadedAssemblies = new List<Assembly>();
            foreach (var fileToLoad in filesToLoad)
            {
                // The catch-all keeps one unloadable file from stopping the rest; a failed file is
                // simply absent from the returned list.
                try
                {
                    var loadedAssembly = _loader.Load(fileToLoad);

                    DebugLog.LogDebugMessage(string.Format("Assembly {0} loaded.", fileToLoad), DebugLog.IndentType.IncreaseIndent);

                    loadedAssemblies.Add(loadedAssembly);
                }
                catch
                {
                    DebugLog.LogDebugMessage(string.Format("Error dynamically loading assembly: {0}", fileToLoad), DebugLog.IndentType.IncreaseIndent);
                }
            }

            // A handler is added on every call, after the loop. The runtime calls it whenever it
            // cannot resolve an assembly, including dependencies of the loaded modules.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, resolveEventArgs) =>
            {
                var assemblyName = new AssemblyName(resolveEventArgs.Name);

                var assemblyToFind = assemblyName.Name;
                var searchPaths = new[] { _baseLoadDirectory };
                var searchExtensions = new[] { ".exe", ".dll" };

                var path = SearchForFile(assemblyToFind, searchPaths, searchExtensions);

                // SearchForFile returns null when nothing matches, and File.Exists(null) is false,
                // so that case also lands here. Returning null tells the runtime this handler did
                // not resolve the assembly.
                if (!File.Exists(path))
                {
                    DebugLog.LogDebugMessage(
                        string.Format("Tried to load assembly '{0}' but it does not exist.", path),
                        DebugLog.IndentType.IncreaseIndent);
                    return null;
                }

                // Only dependency files accepted by the signed-dependency validator are loaded; a
                // rejected file is logged with the validator's generic message.
                if (!_preloadDependencySignedValidator.Validate(path))
                {
                    DebugLog.LogDebugMessage(
                        string.Format("Tried to load assembly '{0}' but it failed pre-load validation: {1}", assemblyName.Name, _preloadDependencySignedValidator.GenericErrorMessage),
                        DebugLog.IndentType.IncreaseIndent);
                    return null;
                }

                var dependency = Assembly.LoadFrom(path);

                return dependency;
            };

            return loadedAssemblies;
        }

        /// <summary>
        /// Returns the first existing path, trying directories in order and then extensions in
        /// order. For example, modules/Foo.exe wins over modules/Foo.dll; the result is null if
        /// neither exists.
        /// </summary>
        private static string SearchForFile(string filenameWithoutExtension, string[] searchDirectories, string[] searchExtensions)
        {
            foreach (var searchPath in searchDirectories)
            {
                foreach (var searchExtension in searchExtensions)
                {
                    var testPath = Path.Combine(searchPath, filenameWithoutExtension + searchExtension);
                    if (File.Exists(testPath))
                        return testPath;
                }
            }

            return null;
        }
    }
}
