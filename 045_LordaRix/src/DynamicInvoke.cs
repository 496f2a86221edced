using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;

namespace LordaRix
{
    /// <summary>
    /// DynamicInvoke class is based on C# reflection library.
    /// Allow calling one or multiple dynamic assemblies or getting a class property of members.
    /// Allow passing any numbers of arguments of different data types to dynamic assemblies.
    /// </summary>
    public class DynamicInvoke
    {
        /// <summary>
        /// Return the path of an assembly DLL from Global Assembly Cache (GAC).
        /// </summary>
        /// <param name="assemblyName">name of an assembly DLL</param>
        /// <param name="gacFolder">GAC_MSIL(use by default) for a universal property of an assembly
        /// GAC_64   for a 64-bit property of an assembly
        /// GAC_32   for a 32-bit property of an assembly
        /// </param>
        /// <returns>return the assembly DLL path from GAC if found, otherwise return empty string</returns>
        private static string GetGacFile(string assemblyName, string gacFolder = "GAC_MSIL")
        {
            string gacFileLocation = string.Empty;

            try
            {
                assemblyName = assemblyName.ToLower();
                // The same static flag chooses the GAC root here and the version folder format
                // parsed below.
                string gacPath = GACFromMicrosoftNET ?
                    Environment.ExpandEnvironmentVariables(@"%windir%\Microsoft.NET\assembly\" + gacFolder + @"\") :
                    Environment.ExpandEnvironmentVariables(@"%windir%\assembly\" + gacFolder + @"\");
                string gacFolderLocation = gacPath + assemblyName;
                string[] gacFolders = null;

                if (Directory.Exists(gacFolderLocation))
                {
                    gacFolders = Directory.GetDirectories(gacFolderLocation);
                }

                // This retries without a ".dll" or ".exe" suffix. If that folder is also missing,
                // GetDirectories throws, the catch swallows it, and the result stays empty.
                if (gacFolders == null && (assemblyName.EndsWith(".dll") || assemblyName.EndsWith(".exe")))
                {
                    // assemblyName might have an extension based on its file name "assemblyname.dll"
                    assemblyName = assemblyName.Substring(0, assemblyName.LastIndexOf("."));
                    gacFolderLocation = gacPath + assemblyName;
                    gacFolders = Directory.GetDirectories(gacFolderLocation);
                }

                if (gacFolders != null)
                {
                    // newer verion of assem in GAC is normal to have higher priority
                    Version maxVersion = new Version("0.0.0.0");
                    for (int k = 0; k < gacFolders.Length; k++)
                    {
                        string tmpGacFolderName = gacFolders[k].Substring(gacFolders[k].LastIndexOf(@"\") + 1);
                        //C# in c:\windows\Microsoft.NET\assembly\GACnnn\<assembly>\ has "v4.0.0.0__46d6925f0a98b2c9" format for version
                        //C# in c:\windows\assembly\gacnnn has "4.0.2.46__b03f5f7f111011bc" format for version
                        Version tempVersion = GACFromMicrosoftNET ?
                            new Version(tmpGacFolderName.Substring(tmpGacFolderName.IndexOf('_') + 1,
                                tmpGacFolderName.IndexOf("__") - tmpGacFolderName.IndexOf('_') - 1)) :
                            new Version(tmpGacFolderName.Substring(0, tmpGacFolderName.IndexOf("_")));
                        // Only a strictly higher version replaces the current choice. If the
                        // highest version folder lacks the file, the result is cleared even when
                        // an older folder had it.
                        if (tempVersion > maxVersion)
                        {
                            maxVersion = tempVersion;
                            gacFileLocation = gacFolderLocation + @"\" + tmpGacFolderName + @"\" + assemblyName + ".dll";
                            // A ".dll" file is preferred, and ".exe" is tried only when no ".dll"
                            // exists.
                            if (!File.Exists(gacFileLocation))
                            {
                                gacFileLocation = gacFolderLocation + @"\" + tmpGacFolderName + @"\" + assemblyName + ".exe";
                            }

                            if (!File.Exists(gacFileLocation))
                            {
                                gacFileLocation = string.Empty;
                            }
                        }

                        tempVersion = null;
                    }

                    maxVersion = null;
                }
            }
            catch { }

            // An empty string is returned when nothing is found or when any step throws.
            return gacFileLocation;
        }

        private static int debugLogFlag = 0;
        /// <summary>
        /// These caches are static and keyed by the caller's strings, so they live for the whole
        /// process and are never cleared here.
        /// </summary>
        private static Hashtable AssemblyReferences = new Hashtable();
        private static Hashtable ClassReferences = new Hashtable();
        private static Hashtable ClassInstanceReferences = new Hashtable();
        private static Hashtable MemberReferences = new Hashtable();
        /// <summary>
        /// GAC via reflection library has 2 different locations(Microsoft.NET or windows). Most of DORDALIO modules are located in the Microsoft.NET while some 
        /// return value for both relection and other language should be put in the windows\assembly GAC for simplicity
        /// </summary>
        public static bool GACFromMicrosoftNET = false;
        /// <summary>
        /// <para>The last one is the set of parameters passed to the member during the last invocation.</para>
        /// <para>Use it to see what parameters had actually been passed if your 
        /// invocations are made through helper methods.</para>
        /// </summary>
        public static object[] LastParameterSet { get; set; }

        /// <summary>
        /// Invoke all public members of a class dynamically at the runtime with passing multiple variant data types arguments.
        /// </summary>
        /// <param name="assemblyName">name of an assembly DLL</param>
        /// <param name="className">name of a class in an assembly DLL</param>
        /// <param name="memberName">name of a public member(field, property or method). Set it to "null" to create an instance of the class for further invocations.</param>
        /// <param name="args">a list of arguements which could be any data type or multiple data types. Wrap all arguements in 'object
        /// array' e.g. Method(new object[]{object1,object2}) or set a single value directly
        /// e.g. Method("SA","DordalioClient","UpdateGSServer",new object[]{"gateway address","gateway port","true",
        ///        Alias.Default.ConfigFile.GetValue("Credentials","Username",false),Credential.DefaultPassword.Value});
        ///      Method("gateway address")</param>
        /// <param name="classObject">If you already have instance of the class in hand or want to create one yourself, pass it
        /// through this parameter with all accessible exceptions for any static field or static method.
        /// e.g. class1 obj = new class1();
        ///      obj.Invoke(...., classObject: obj)
        /// IMPORTANT NOTE: if an instance was created in CreateInstance method explicitly 
        /// by calling Method("SA","DordalioClient",null), reuse it by classObject = ClassInstanceReferences["SA_DordalioClient"]
        /// if not only an instance variable of ClassReferences, "SA_DordalioClient" will be updated since it has already 
        /// been instantiated.
        /// </param>
        /// <param name="reuseInstance">Allow reusing any existing instances which were previously instantiated</param>
        /// <returns>return output(value) of the member of a class if any</returns>
        public static object Invoke(string assemblyName, string className, string memberName = null, object args = null, object classObject = null, bool reuseInstance = true)
        {
            // debugLogFlag is 0 only before the first call. The registry is read once, and the
            // flag then stays 1 or -1. The Wow6432Node branch is taken when a syswow64
            // regsvr32.exe exists on the system drive.
            if (debugLogFlag == 0)
            {
                debugLogFlag = Convert.ToBoolean(Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\" +
                    (File.Exists(Environment.GetEnvironmentVariable("SystemDrive") + @"\windows\syswow64\regsvr32.exe") ? "Wow6432Node\\" : "") +
                    @"MellaDor\DORDALIOTest\DynamicInvoke", "debug", "false")) ? 1 : -1;
            }

            bool isMemberField = false;
            bool isMemberProperty = false;
            bool isMemberMethod = false;
            bool isNoMembersInvoke = false;
            bool isStaticMember = false;

            Assembly assembly = null;
            Type type = null;
            FieldInfo field = null;
            PropertyInfo property = null;
            MethodInfo method = null;

            // The parts are joined with "_", so different pairs can produce the same key. For
            // example, "a_b" with "c" and "a" with "b_c" both give "a_b_c".
            string classReferenceKey = assemblyName + "_" + className;

            Type[] argTypes = new Type[0];
            if (args == null)
            {
                // LastParameterSet is static, so concurrent calls overwrite each other's value.
                LastParameterSet = new object[] { };
            }
            else if (args.GetType().BaseType.Name == "Array")
            {
                LastParameterSet = (object[])args;

                argTypes = new Type[LastParameterSet.Length];
                for (int i = 0; i < argTypes.Length; i++)
                {
                    // A null argument has no runtime type, so a by-ref object type stands in for
                    // it. Exact matching then usually fails and falls back to the name-only
                    // lookup.
                    if (LastParameterSet[i] == null) // reference of any data types
                        argTypes[i] = typeof(object).MakeByRefType();
                    else
                        argTypes[i] = LastParameterSet[i].GetType();
                }
            }
            else
            {
                LastParameterSet = new object[] { args };
            }

            // The key holds only the argument count, not the argument types. Overloads with the
            // same count share one cached member, and the one resolved first is reused.
            string memberReferenceKey = assemblyName + "_" + className + "_" + memberName + "_" + argTypes.Length;

            if (ClassReferences.ContainsKey(classReferenceKey))
            {
                type = (Type)ClassReferences[classReferenceKey];
            }
            else
            {
                // find a proper assembly DLL reference for dynamic invoke
                if (AssemblyReferences.ContainsKey(assemblyName))
                {
                    assembly = (Assembly)AssemblyReferences[assemblyName];
                }
                else if (File.Exists(assemblyName))
                {
                    assembly = Assembly.LoadFrom(assemblyName);
                }
                else if (File.Exists(assemblyName + ".dll"))
                {
                    assembly = Assembly.LoadFrom(assemblyName + ".dll");
                }
                else if (File.Exists(assemblyName + ".exe"))
                {
                    assembly = Assembly.LoadFrom(assemblyName + ".exe");
                }
                else
                {
                    // GAC_MSIL is searched first, then GAC_64, then GAC_32. The first file that
                    // loads wins.
                    string[] gacFolders = new string[] { "GAC_MSIL", "GAC_64", "GAC_32" };
                    foreach (string gacFolder in gacFolders)
                    {
                        string gacFile = GetGacFile(assemblyName, gacFolder);
                        if (gacFile != string.Empty)
                        {
                            try
                            {
                                assembly = Assembly.LoadFrom(gacFile);
                            }
                            catch { }
                            if (assembly != null)
                                break;
                        }
                    }
                }

                // An unresolved assembly returns null without caching anything, so the next call
                // searches again.
                if (assembly == null)
                    return null;

                if (!AssemblyReferences.ContainsKey(assemblyName))
                {
                    AssemblyReferences.Add(assemblyName, assembly);
                }

                // Passing false makes GetType return null for an unknown class instead of
                // throwing. Note that the assembly stays cached at that point.
                type = assembly.GetType(className, false);
            }

            if (type == null)
                return null;

            if (!ClassReferences.ContainsKey(classReferenceKey))
            {
                ClassReferences.Add(classReferenceKey, type);
            }

            if (MemberReferences.ContainsKey(memberReferenceKey))
            {
                // Cached entries are told apart by runtime type name. The runtime classes are
                // derived types such as RuntimeFieldInfo, so Contains is used instead of equality.
                if (MemberReferences[memberReferenceKey].GetType().Name.Contains("FieldInfo"))
                {
                    field = (FieldInfo)MemberReferences[memberReferenceKey];
                    isMemberField = true;
                }
                else if (MemberReferences[memberReferenceKey].GetType().Name.Contains("PropertyInfo"))
                {
                    property = (PropertyInfo)MemberReferences[memberReferenceKey];
                    isMemberProperty = true;
                }
                else if (MemberReferences[memberReferenceKey].GetType().Name.Contains("MethodInfo"))
                {
                    method = (MethodInfo)MemberReferences[memberReferenceKey];
                    isMemberMethod = true;
                }
            }
            else
            {
                // A member name equal to the class name is treated like null: it is a request for
                // an instance, with no member lookup.
                if (String.IsNullOrEmpty(memberName) || (!String.IsNullOrEmpty(memberName) && memberName == className))
                {    // no members discovery required if class name is also member name or member name is null
                    isNoMembersInvoke = true;
                    isStaticMember = true;
                }
                else
                {
                    MemberInfo[] memberInfos = type.GetMember(memberName);
                    if (memberInfos.Length > 0)
                    {
                        switch (memberInfos[0].MemberType)
                        {
                            case MemberTypes.Field:
                                field = type.GetField(memberName);
                                isMemberField = true;
                                MemberReferences.Add(memberReferenceKey, field);
                                break;
                            case MemberTypes.Property:
                                property = type.GetProperty(memberName, argTypes);
                                if (property == null) // currently only happen to Realm.PropertyName when arg is string
                                    property = type.GetProperty(memberName);
                                isMemberProperty = true;
                                MemberReferences.Add(memberReferenceKey, property);
                                break;
                            case MemberTypes.Method:
                                method = type.GetMethod(memberName, argTypes);
                                if (method == null)
                                    method = type.GetMethod(memberName);
                                isMemberMethod = true;
                                MemberReferences.Add(memberReferenceKey, method);
                                break;
                        }
                    }
                }
            }

            if (field == null && property == null && method == null && !isNoMembersInvoke)
                return null;

            if (!isNoMembersInvoke)
            {
                if (isMemberField)
                {
                    // isStaticMember holds the opposite of IsStatic, so true means an instance
                    // member. An object is then reused or created below.
                    isStaticMember = !field.IsStatic;
                }
                else if (isMemberProperty)
                {
                    MethodInfo propertySetMethodInfo = property.GetSetMethod();
                    // Only the setter's IsStatic is checked, so a read-only property is always
                    // handled as an instance member and needs an object.
                    if (propertySetMethodInfo == null) // when a property is read-only, SetMethod is null
                        isStaticMember = true;
                    else
                        isStaticMember = !propertySetMethodInfo.IsStatic;
                }
                else if (isMemberMethod)
                {
                    isStaticMember = !method.IsStatic;
                }
            }

            if (isStaticMember)
            {
                // A caller-supplied classObject always takes precedence over a cached one. Only
                // instances created here are stored, once per key.
                if (reuseInstance && classObject == null && ClassInstanceReferences.ContainsKey(classReferenceKey))
                {
                    classObject = ClassInstanceReferences[classReferenceKey];
                }
                if (classObject == null)
                {
                    // Args go to the constructor only when no member is named. Otherwise the
                    // parameterless constructor is used.
                    classObject = Activator.CreateInstance(type, isNoMembersInvoke ? LastParameterSet : null);
                    if (args != null && type.BaseType.ToString() == "System.Enum")
                    {
                        // For an enum, CreateInstance yields its zero value, which is replaced by
                        // parsing args. In that case args must be a string.
                        classObject = Enum.Parse(type, (string)args);
                    }

                    // save any created instances for reusing in the future
                    if (classObject != null && !ClassInstanceReferences.ContainsKey(classReferenceKey))
                    {
                        ClassInstanceReferences.Add(classReferenceKey, classObject);
                    }
                }
            }

            // when Invoke(assemblyName,className=memberName,null), most likely a constructor method is called
            // call Invoke() to create instances for types in C# codes, class instances will be saved in ClassInstanceReferences
            if (isNoMembersInvoke) 
                return classObject;

            if (isMemberField)
            {
                if (args != null)
                {
                    // The field is written and then read back, so the value returned is what was
                    // actually stored.
                    field.SetValue(classObject, args, BindingFlags.SetField, null, null);
                }
                return field.GetValue(classObject);
            }

            if (isMemberProperty)
            {
                if (args != null)
                {
                    // Any non-null args becomes the new value. Indexed properties get no index
                    // arguments here.
                    property.SetValue(classObject, args, BindingFlags.SetProperty, null, null, null);
                }

                return property.GetValue(classObject, BindingFlags.GetProperty, null, null, null);
            }

            if (isMemberMethod)
            {
                // Null args passes a null parameter array, which suits parameterless methods.
                object invokeValue = method.Invoke(classObject, BindingFlags.InvokeMethod, null, (args == null) ? null : LastParameterSet, null);

                return invokeValue;
            }

            return null; // when no methods, props or fields matches was found: no member was invoked
        }    
    }
}
