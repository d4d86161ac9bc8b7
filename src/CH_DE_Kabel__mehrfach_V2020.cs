/*
 * Builds a proxy assembly at runtime from a text template when needed, then forwards four public
 * calls to an instance of a type inside it through reflection. The static constructor checks
 * whether the DLL is missing or older than the template and, if so, fills the template's
 * placeholders and compiles it with CSharpCodeProvider. It then loads the DLL, caches four
 * MethodInfo objects and creates one proxy instance. All instances of this class share that single
 * proxy, and the forwarders work only after the static constructor has finished.
 */
namespace Subassembly
{
    using System;
    using System.CodeDom.Compiler;
    using Microsoft.CSharp;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    internal class CH_DE_Kabel__mehrfach_V2020
    {
        /// <summary>
        /// Created once in InitializeMethods and shared by every instance of this class.
        /// </summary>
        private static object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;        
               
        static CH_DE_Kabel__mehrfach_V2020()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            // The proxy DLL sits beside this assembly, while the template is read from the host
            // application's executable folder, and the two folders can differ.
            string executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string proxyDllFileFullPath = Path.Combine(executingDir, "6f2be9940d9f4af5bdfa74624e6dd46f_Proxy.dll");

            string thisAppDir = Path.GetDirectoryName(Application.ExecutablePath);
            string sourceCodeTpl = Path.Combine(thisAppDir, "ProxyDllTemplate.tpl");
            //Check whether current folder contains the Proxy Dll file, then load it.
            //If the Proxy Dll is older than the template file, then re-generate it.
            bool needToGenerateNewDll = false;
            if (!File.Exists(proxyDllFileFullPath))
            {
                //Can not find proxy dll, re-generate it
                needToGenerateNewDll = true;
            }
            else
            {
                if (File.Exists(sourceCodeTpl))
                {
                    DateTime proxyDllModified = File.GetLastWriteTime(proxyDllFileFullPath);
                    DateTime tplModified = File.GetLastWriteTime(sourceCodeTpl);
                    // If the template was saved after the DLL, the DLL is rebuilt; equal write
                    // times keep the existing DLL.
                    if (proxyDllModified < tplModified)
                    {
                        needToGenerateNewDll = true;
                    }
                }
                else
                {
                    //Can not find template file, no way to regenerate proxy.
                }
            }

            if (needToGenerateNewDll)
            {
                //Load source codes template
                string codes = File.ReadAllText(sourceCodeTpl);


                //Replace subassembly meta data
                //replace class name
                string sourceCodes = codes.Replace("%SubassemblyClassName_Proxy%", "CH_DE_Kabel__mehrfach_V2020");
                // string.Replace swaps every occurrence of each token, so a placeholder may appear
                // several times in the template.
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "6f2be9940d9f4af5bdfa74624e6dd46f");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.0.613.0");

                //Specify the assemblies to reference
                string[] referencedAssemblies = { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };

                // The old DLL is removed first so the compiler writes a fresh file at the same
                // path.
                if (File.Exists(proxyDllFileFullPath))
                {
                    File.Delete(proxyDllFileFullPath);
                }

                CompileCodes(sourceCodes, referencedAssemblies, proxyDllFileFullPath);
            }

            // Runs on both branches, so an up-to-date DLL is loaded without being compiled again.
            InitializeMethods(proxyDllFileFullPath);
        }

        private static void InitializeMethods(string dllFile)
        {
            // Any load failure is passed on, so the type initializer fails with its real cause.
            try
            {
                //Initialize methods and Proxy
                Assembly subassemblyProxyAss = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw when the type is absent instead of returning
                // null.
                Type type = subassemblyProxyAss.GetType("Autodesk.SubassemblyComposer.CivilRuntime.CH_DE_Kabel__mehrfach_V2020", true);
                // GetMethod returns null when no public method has the name, and any such null
                // shows up only when the matching forwarder is called.
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");

                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch (Exception)
            {
                throw;
            }
        }



        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument requests debug information, and turning off GenerateExecutable
            // produces a library rather than an executable.
            CompilerParameters _compilerParameters = new CompilerParameters(assembliesReferenced,outputDLLPath,true);
            _compilerParameters.GenerateExecutable = false;

            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults results = provider.CompileAssemblyFromSource(_compilerParameters, sourceCodes);
                if (results.Errors.HasErrors)
                {
                    // All compiler errors are joined, one per line, into the message, and warnings
                    // alone do not stop the build.
                    throw new ApplicationException("Failed to compile assembly from source!" + Environment.NewLine + string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>()));
                }
            }
        }
                               
            

        /// <summary>
        /// Calls the proxy's Draw with no arguments and discards its return value; exceptions
        /// thrown inside it arrive wrapped in TargetInvocationException.
        /// </summary>
        public void Draw()
        {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
        

        /// <summary>
        /// Same forwarding pattern as Draw, using the cached GetLogicalNames method.
        /// </summary>
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
        

        /// <summary>
        /// Forwards to the proxy's GetOutputParameters; any result it returns is dropped here.
        /// </summary>
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        

        /// <summary>
        /// Forwards to the proxy's GetInputParameters on the shared instance.
        /// </summary>
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        
    }
}
