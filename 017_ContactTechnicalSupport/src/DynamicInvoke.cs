/*
 * Loads an assembly by path or by name, falling back to searching Windows GAC folders, then finds
 * a type in it and reads or writes a field or property, calls a method, or runs a constructor
 * through reflection. Invoke is the entry point and uses GetGacFile only when the name is not a
 * file on disk. Assemblies, types, member infos and created instances are cached in static
 * hashtables under string keys, so every caller in the process shares them. Cleanup drops one
 * cached instance, so the next call that needs an instance of that class builds a new one.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// class that implement Dynamic Invoke mechanism.
    /// </summary>
    public class DynamicInvoke
    {
        // debugLogFlag = 0   -- not loaded from registry;
        //              > 0   -- debug log On;
        //              < 0   -- debug log off.
        private static int debugLogFlag = 0;
        #region Query references

        // hash table to remember loaded assembly
        private static Hashtable AssemblyReferences = new Hashtable();
        // hash table to remember Class object.
        private static Hashtable ClassReferences = new Hashtable();
        // hash table to remeber instanced object, such as new SADriver.SaDriver(),
        // ClassObject can be retrieved from this hashtable using AssemblyName_classname and "".
        private static Hashtable ClassInstanceReferences = new Hashtable();
        // hash table to remeber MemberInfo, such as Get method, Set method
        private static Hashtable MemberReferences = new Hashtable();

        /// <summary>
        /// When true, GetGacFile searches the Windows\Microsoft.NET\assembly tree and reads version
        /// folder names in that layout; otherwise it searches Windows\assembly. Because loaded
        /// assemblies are cached, this must be set before the first Invoke for a given assembly.
        /// </summary>
        public static bool GACFromMicrosoftNET = false;

        /// <summary>
        /// Get file path from gac location
        /// </summary>
        /// <param name="assemblyName">full name of a assembly(without ".dll") or filename assembly</param>
        /// <param name="gacFolder">Gac MSIL, 64 or 32</param>
        /// <returns>path of assembly</returns>
        private static string GetGacFile(string assemblyName, string gacFolder = "GAC_MSIL", bool notUseLatestVersion = false)
        {
            // Stays empty when nothing is found, and is returned as it stands if any exception is
            // raised below.
            string res = string.Empty;
            try
            {
                // Every path built below uses this lowercased name.
                assemblyName = assemblyName.ToLower();
                // Builds the root from the system drive, for example "C:\" +
                // "Windows\assembly\GAC_MSIL\".
                string assembliesFolder = GACFromMicrosoftNET ? 
                    Path.GetPathRoot(Environment.SystemDirectory) + "Windows\\Microsoft.NET\\assembly\\" + gacFolder + "\\" : 
                    Path.GetPathRoot(Environment.SystemDirectory) + "Windows\\assembly\\" + gacFolder + "\\";
                string searchFolder = assembliesFolder + assemblyName;
                string[] verFolders = null;
                // A folder named exactly after the assembly is tried first.
                if (Directory.Exists(searchFolder))
                {
                    verFolders = Directory.GetDirectories(searchFolder);
                }
                // If that folder is missing and the name ends in ".dll" or ".exe", the search is
                // repeated without the extension.
                if (verFolders == null)
                {
                    if (assemblyName.EndsWith(".dll") || assemblyName.EndsWith(".exe"))
                    {
                        // For example, "mylib.dll" becomes "mylib". GetDirectories below is not
                        // guarded by Directory.Exists, so a missing folder throws into the outer
                        // catch and an empty string is returned.
                        assemblyName = assemblyName.Substring(0, assemblyName.LastIndexOf("."));
                        searchFolder = assembliesFolder + assemblyName;
                        verFolders = Directory.GetDirectories(searchFolder);
                    }
                }
                if (verFolders != null)
                {
                    // The baseline is lower than any real version, so the first folder that parses
                    // replaces it.
                    Version preVer = new Version("0.0.0.0");

                    for (int i = 0; i < verFolders.Length; i++)
                    {
                        // Version folders that hold no files are skipped in both modes.
                        if (Directory.GetFiles(verFolders[i]).Length == 0)
                        {
                            continue;
                        }
                        string currentFolder = verFolders[i].Substring(verFolders[i].LastIndexOf("\\") + 1);
                        // With notUseLatestVersion, the first non-empty folder in GetDirectories
                        // order decides the result. If that folder holds neither a .dll nor an
                        // .exe, an empty string is returned without trying other folders.
                        if (notUseLatestVersion)
                        {
                            res = searchFolder + "\\" + currentFolder + "\\" + assemblyName + ".dll";
                            if (!File.Exists(res))
                            {
                                res = searchFolder + "\\" + currentFolder + "\\" + assemblyName + ".exe";
                            }
                            if (!File.Exists(res))
                            {
                                res = string.Empty;
                            }
                            return res;
                        }
                        Version currentVer;
                        if (GACFromMicrosoftNET)
                        {
                            currentVer = new Version(
                                currentFolder.Substring(
                                    currentFolder.IndexOf('_') + 1,
                                    currentFolder.IndexOf("__") - currentFolder.IndexOf('_') - 1
                                ));
                        }
                        else
                        {
                            currentVer = new Version(currentFolder.Substring(0, currentFolder.IndexOf("_")));
                        }
                        // Only a strictly higher version replaces res, so res describes the
                        // highest version seen so far. If that folder holds neither file, res
                        // becomes empty even when a lower version had one.
                        if (currentVer > preVer)
                        {
                            preVer = currentVer;
                            res = searchFolder + "\\" + currentFolder + "\\" + assemblyName + ".dll";
                            if (!File.Exists(res))
                            {
                                res = searchFolder + "\\" + currentFolder + "\\" + assemblyName + ".exe";
                            }
                            if (!File.Exists(res))
                            {
                                res = string.Empty;
                            }
                        }
                    }
                }
            }
            catch (System.Exception) { }

            return res;            
        }

        #endregion

        #region variables to record parameters.
        /// <summary>
        /// property used to record each parameter set.
        /// </summary>
        public static object[] LastParameterSet
        {
            // Every Invoke call overwrites this with the argument array it built. Because it is
            // static, a concurrent or nested Invoke can replace it.
            get;
            set;
        }
        #endregion

        #region core method
        /// <summary>
        /// Invoke a field, property, method or constructor of a class by reflection.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="className"></param>
        /// <param name="memberName"></param>
        /// <param name="args"></param>
        /// <param name="classObject"></param>
        public static object Invoke(string assemblyName, string className, string memberName = null, object args = null, object classObject = null, bool reuseInstance = true, bool notUseLatestVersion = false)
        {
            // Zero means the switch has not been read yet, so the registry is read only on the
            // first call. The Wow6432Node branch is chosen when syswow64\regsvr32.exe exists on
            // the system drive.
            if (debugLogFlag == 0)
            {
                // first time. read from registry.
                object debugSwitch = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\" + ((File.Exists(Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar) + "windows\\syswow64\\regsvr32.exe")) ? "Wow6432Node\\" : "") + "MellaDor\\DORDALIOTest\\DynamicInvoke", "debug", "false");
                // A stored value that reads as true gives 1 and anything else gives -1. If the
                // value is missing, the default "false" is returned, which gives -1.
                debugLogFlag = Convert.ToBoolean(debugSwitch) ? 1 : -1;
            }

            // flag whether memberInfo MemberInfo contain Field only
            bool isField = false;
            // flag whether memberInfo MemberInfo contain Property only
            bool isProperty = false;
            // flag whether memberInfo MemberInfo contain Method only
            bool isMethod = false;
            // flag whether need create instance
            bool classObjectRequired = false;
            // flag whether need new instance
            bool newInstance = false;
            // Assembly to handle assembly
            Assembly assembly = null;
            // reflection class
            Type type = null;
            // fieldInfo variable used.
            FieldInfo fieldInfo = null;
            // propertyInfo variable used.
            PropertyInfo propertyInfo = null;
            // methodInfo variable user.
            MethodInfo methodInfo = null;
            // key to record class object.
            string classKey = assemblyName + "_" + className;
            // get args
            Type[] argTypes = new Type[0];
            // args comes in three forms: null means no parameters; an array means its elements are
            // the parameters; any other value is a single parameter whose type is not recorded in
            // argTypes.
            if (args == null)
            {
                LastParameterSet = new object[0];
            }
            else if (args.GetType().BaseType.Name == "Array")
            {
                // The cast to object[] works for arrays of reference types through array
                // covariance. An array of a value type, such as int[], makes this cast throw.
                LastParameterSet = (object[])args;
                argTypes = new Type[LastParameterSet.Length];
                for (int i = 0; i < argTypes.Length; i++)
                {
                    if (LastParameterSet[i] == null)
                    {
                        // A null element has no runtime type, so object& is used in its place. An
                        // exact GetMethod or GetProperty match then usually fails, and the
                        // name-only lookup below is used.
                        argTypes[i] = typeof(object).MakeByRefType();
                    }
                    else
                    {
                        argTypes[i] = LastParameterSet[i].GetType();
                    }
                }
            }
            else
            {
                LastParameterSet = new object[] { args };
            }
            // The key holds only the argument count, not the argument types. For args "x" the key
            // ends in "_0", and for new object[]{1, 2} it ends in "_2". Overloads with the same
            // count therefore share whichever member was cached first.
            string memberKey = assemblyName + "_" + className + "_" + memberName + "_" + argTypes.Length;
            // A cached type skips assembly loading entirely.
            if (ClassReferences.ContainsKey(classKey))
            {
                // get type from EntryReferences.
                type = (Type)(ClassReferences[classKey]);
            }
            else
            {
                // Lookup order: the assembly cache, the name as a file path, then the name plus
                // ".dll", then the name plus ".exe", then the GAC folders.
                if (AssemblyReferences.ContainsKey(assemblyName))
                {
                    // get assembly from exist hash table
                    assembly = (Assembly)AssemblyReferences[assemblyName];
                }
                else if (File.Exists(assemblyName))
                {
                    // assembly is a path of file.
                    assembly = Assembly.LoadFrom(assemblyName);
                }
                else if (File.Exists(assemblyName + ".dll"))
                {
                    // assemblyName is a path
                    assembly = Assembly.LoadFrom(assemblyName + ".dll");
                }
                else if (File.Exists(assemblyName + ".exe"))
                {
                    // assemblyName is a path
                    assembly = Assembly.LoadFrom(assemblyName + ".exe");
                }
                else
                {
                    // GAC folders are tried in order GAC_MSIL, GAC_64, GAC_32. The first file that
                    // loads wins, and load failures are swallowed so the next folder can be tried.
                    string[] searchGacFolders = { "GAC_MSIL", "GAC_64", "GAC_32" };//GAC_MSIL for all 32bit client. And GAC_64 for 64bit devices
                    foreach (string searchGacFolder in searchGacFolders)
                    {
                        string gacFile = GetGacFile(assemblyName, searchGacFolder, notUseLatestVersion);
                        if (gacFile != string.Empty)
                        {
                            try
                            {
                                assembly = Assembly.LoadFrom(gacFile);
                            }
                            catch { }
                            if (assembly != null) break;
                        }
                    }
                }
                // If no assembly could be loaded, null is returned and nothing is cached.
                if (assembly == null)
                {
                    return null;
                }
                if(!AssemblyReferences.ContainsKey(assemblyName))
                {
                    AssemblyReferences.Add(assemblyName, assembly);
                }
                // Get "className" type
                type = assembly.GetType(className, false);
            }   
            // Required Class is not exist, return null.
            if (type == null)
            {
                // A missing class also returns null, but the assembly stays cached under
                // assemblyName.
                return null;
            }
            if (!ClassReferences.ContainsKey(classKey))
            {
                // add type object into type hash table
                ClassReferences.Add(classKey, type);
            }
            
            // The kind of a cached member is found from the name of its runtime reflection type,
            // such as RuntimeMethodInfo, which contains "MethodInfo".
            if (MemberReferences.ContainsKey(memberKey))
            {
                if (MemberReferences[memberKey].GetType().Name.Contains("FieldInfo"))
                {
                    fieldInfo = (FieldInfo)MemberReferences[memberKey];
                    isField = true;
                }
                else if (MemberReferences[memberKey].GetType().Name.Contains("PropertyInfo"))
                {
                    propertyInfo = (PropertyInfo)MemberReferences[memberKey];
                    isProperty = true;
                }
                else if(MemberReferences[memberKey].GetType().Name.Contains("MethodInfo"))
                {
                    methodInfo = (MethodInfo)MemberReferences[memberKey];
                    isMethod = true;
                }
            }
            else
            {
                // An empty member name, or one equal to the class name, selects the constructor
                // path. This path is never stored in MemberReferences.
                if (string.IsNullOrEmpty(memberName) || ((!string.IsNullOrEmpty(memberName)) && (memberName == className)))
                {
                    // memberName is null, then use constructor method
                    newInstance = true;
                    classObjectRequired = true;
                }
                else
                {
                    // GetMember finds public members only, and the kind of the first match decides
                    // how the member is handled.
                    MemberInfo[] members = type.GetMember(memberName);
                    if (members.Length > 0)
                    {
                        switch (members[0].MemberType)
                        {
                            case MemberTypes.Field:
                                fieldInfo = type.GetField(memberName);
                                isField = true;
                                // remember field information.
                                MemberReferences.Add(memberKey, fieldInfo);
                                break;
                            case MemberTypes.Method:
                                // An exact match on argument types is tried first. The name-only
                                // GetMethod then throws AmbiguousMatchException if several
                                // overloads share the name. Whatever is found, even null, is
                                // cached under memberKey.
                                methodInfo = type.GetMethod(memberName, argTypes);
                                if (methodInfo == null)
                                {
                                    methodInfo = type.GetMethod(memberName);
                                }
                                isMethod = true;
                                // remember method information.
                                MemberReferences.Add(memberKey, methodInfo);
                                break;
                            case MemberTypes.Property:
                                // Indexed properties are matched by argument types first, and by
                                // name alone otherwise.
                                propertyInfo = type.GetProperty(memberName, argTypes);
                                if (propertyInfo == null)
                                {
                                    propertyInfo = type.GetProperty(memberName);
                                }
                                isProperty = true;
                                // remember property information
                                MemberReferences.Add(memberKey, propertyInfo);
                                break;
                        }
                    }
                }
            }

            // end reflection process here.
            if (fieldInfo == null && propertyInfo == null && methodInfo == null && (!newInstance))
            {
                // Returned when the member is not found or is of another kind, such as an event or
                // a nested type.
                return null;
            }

            // judge whether classObjectRequired to check memberInfo's MemberInfo.Name.Contains("FieldInfo")
            if (!newInstance)
            {
                // An instance is needed only for non-static members. Static members are called
                // with a null or caller-supplied target.
                if (isField)
                {
                    classObjectRequired = !fieldInfo.IsStatic;
                }
                else if (isProperty)
                {
                    // Whether a property is static is judged from its public getter. A property
                    // without one is treated as needing an instance.
                    MethodInfo getMethod = propertyInfo.GetGetMethod();
                    if (getMethod == null)
                    {
                        classObjectRequired = true;
                    }
                    else
                    {
                        classObjectRequired = !(getMethod.IsStatic);
                    }
                }
                else if (isMethod)
                {
                    classObjectRequired = !(methodInfo.IsStatic);
                }
            }
            

            // Create class instance if required
            if (classObjectRequired)
            {
                // A cached instance is used only when the caller passed none and reuse is allowed.
                if (reuseInstance && classObject == null && ClassInstanceReferences.ContainsKey(classKey))
                {
                    // Get object from exist object referrence dictionary
                    classObject = ClassInstanceReferences[classKey];
                }

                // On the constructor path, LastParameterSet becomes the constructor arguments. For
                // member access, and for enums, the parameterless constructor is used. For an enum
                // type this gives its zero value.
                if (classObject == null)
                {
                    // Create class object.
                    classObject = Activator.CreateInstance(type, ((newInstance && !type.IsEnum) ? LastParameterSet : null));
                    // For an enum type with args, the zero value is replaced by Enum.Parse of
                    // args, so args must then be a string naming the value.
                    if (args != null && type.BaseType.ToString() == "System.Enum")
                    {
                        classObject = Enum.Parse(type, (string)args);
                    }
                    if (classObject != null)
                    {
                        // With reuseInstance false, a new object replaces the cached one.
                        // Otherwise the new object is stored only if no entry exists.
                        if (ClassInstanceReferences.ContainsKey(classKey) && !reuseInstance)
                        {
                            ClassInstanceReferences.Remove(classKey);
                        }
                        if (!ClassInstanceReferences.ContainsKey(classKey))
                        {
                            ClassInstanceReferences.Add(classKey, classObject);
                        }
                    }
                }
            }
            // Determine whether required constructor method
            if (newInstance)
            {
                // The constructor path returns the instance it created or reused, which is also
                // now cached.
                return classObject;
            }

            // invoke field info or method info.
            if (isField)
            {
                // A non-null args is assigned as a whole, not LastParameterSet, and the field is
                // then read back, so a set returns the stored value.
                if(args != null)
                {
                    fieldInfo.SetValue(classObject, args, BindingFlags.SetField, null, null);
                }
                return fieldInfo.GetValue(classObject);
            }
            else if (isProperty)
            {
                if (args != null)
                {
                    // Like fields, the raw args is written with no index, and the value is then
                    // read back through the getter.
                    propertyInfo.SetValue(classObject, args, BindingFlags.SetProperty, null, null, null);
                }
                return propertyInfo.GetValue(classObject, BindingFlags.GetProperty, null, null, null);
            }
            else if (isMethod)
            {
                // With args null the method gets no arguments; otherwise it gets the built array,
                // where a single non-array value becomes one argument. Void methods return null.
                object result = methodInfo.Invoke(classObject, BindingFlags.InvokeMethod, null, ((args == null) ? null : LastParameterSet), null);
                return result;
            }

            // not a field or method.
            return null;
        }

        /// <summary>
        /// Cleanup class instance reference
        /// </summary>
        /// <param name="detectionAssembly"></param>
        /// <param name="classKey"></param>
        public static void Cleanup(string detectionAssembly, string classKey)
        {
            // classKey must have the form assemblyName + "_" + className, as built in Invoke. Only
            // the cached instance is removed; cached assemblies, types and members stay. Any
            // exception here is swallowed.
            try
            {
                if (ClassInstanceReferences.ContainsKey(classKey))
                {
                    ClassInstanceReferences.Remove(classKey);
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion
    }
}
