using System;

namespace Subassembly
{
    internal class RStO12_Tafel_2_Zeile_3_1_V2020
    {
        private static System.Object _subassemblyProxy;
        private static System.Reflection.MethodInfo _DrawMethod;
        private static System.Reflection.MethodInfo _GetLogicalNamesMethod;
        private static System.Reflection.MethodInfo _GetInputParametersMethod;
        private static System.Reflection.MethodInfo _GetOutputParametersMethod;
        
        /// <summary>
        /// Runs once per AppDomain before first use, so a stale or missing helper library is
        /// rebuilt and loaded at most once per process.
        /// </summary>
        static RStO12_Tafel_2_Zeile_3_1_V2020()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;
            
            //Get the current dll running directory
            string runningDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            //Full path of proxy dll file
            string proxyDllPath = System.IO.Path.Combine(runningDir, "6535aeba01d84cf58c05233a022650b3_Proxy.dll");

            //Get current application folder
            string appFolder = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            //Full path of proxy dll template file
            string proxyDllTempleatePath = System.IO.Path.Combine(appFolder, "ProxyDllTemplate.tpl");

            // A rebuild happens only when the library is missing or older than the template. When
            // the library exists but the template is missing, the existing library is loaded.
            bool needReCompileSourceCode = false;
            
            //If proxy dll file does not exist, recompile
            if (!System.IO.File.Exists(proxyDllPath)) needReCompileSourceCode = true;
            //If template file exists, check the dates of files
            else if (System.IO.File.Exists(proxyDllTempleatePath))
            {
                //You can modity this file and make the re-compile finished
                System.DateTime proxyDllLastWriteTime = System.IO.File.GetLastWriteTime(proxyDllPath);
                //You should not modify this file
                System.DateTime proxyDllTemplateLastWriteTime = System.IO.File.GetLastWriteTime(proxyDllTempleatePath);
                //If proxy dll file is older than the proxy dll template file, recompile
                if (proxyDllLastWriteTime < proxyDllTemplateLastWriteTime) needReCompileSourceCode = true;
            }
            
            //Re-compile proxy code
            if (needReCompileSourceCode)
            {
                // The template must contain these tokens exactly. Any token that is not matched
                // stays in the source unchanged.
                string sourceCodes = System.IO.File.ReadAllText(proxyDllTempleatePath);
                sourceCodes = sourceCodes.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_2_Zeile_3_1_V2020");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "6535aeba01d84cf58c05233a022650b3");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.0.613.0");

                string[] assembliesReferenced = { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };
                // The old library is deleted before compiling. If compiling then fails, no
                // outdated file is left behind, and the next process start sees it missing and
                // tries again.
                if (System.IO.File.Exists(proxyDllPath)) System.IO.File.Delete(proxyDllPath);
                CompileCodes(sourceCodes, assembliesReferenced, proxyDllPath);
            }
            
            InitializeMethods(proxyDllPath);
        }
        
        private static void InitializeMethods(string dllFile)
        {
            // Failures are passed on with their cause, so they escape the static constructor like a
            // failed compile, instead of leaving null members behind.
            try
            {
                //Dynamiclly load and create instance
                System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFrom(dllFile);
                // Passing true makes a missing type throw, which is then caught below, instead of
                // returning null.
                System.Type type = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_2_Zeile_3_1_V2020", true);
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");

                // One instance is shared by every wrapper object, because it is held in a static
                // field.
                _subassemblyProxy = System.Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                //You can place a break point here to check the exception.
                //Typically, you can fix the exception by restarting API application to reload the all dll files (delete previous dll)
                throw new System.ApplicationException("Failed to load the proxy from " + dllFile + "!", ex);
            }
        }
        
        /// <summary>
        /// String of source code of the subassembly, without source code lines from other dependent dlls or assemblies
        /// </summary>
        /// <param name="sourceCodes">String of source code of the subassembly</param>
        /// <param name="assembliesReferenced">The dependency dlls of the subassembly target code</param>
        /// <param name="outputDLLPath">Output file name with full file path</param>
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // Indicate output dll path where to output
            System.CodeDom.Compiler.CompilerParameters compilerParameter = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            compilerParameter.GenerateExecutable = false; //Output DLL file
            using (Microsoft.CSharp.CSharpCodeProvider csharpCodeProvider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                System.CodeDom.Compiler.CompilerResults result = csharpCodeProvider.CompileAssemblyFromSource(compilerParameter, sourceCodes);

                if (result.Errors.HasErrors)
                {
                     // An exception thrown here escapes the static constructor, so every later
                     // access to this type throws TypeInitializationException for the rest of the
                     // process.
                     throw new System.ApplicationException("Failed to compile assembly from source!" + System.Environment.NewLine
                         + string.Join(System.Environment.NewLine, System.Linq.Enumerable.Cast<System.CodeDom.Compiler.CompilerError>(result.Errors)));
                }
            }
        }

        //********************************************************************************Interface methods********************************************************************************
        public void Draw()
        {
            // Arguments are null, so the proxied methods must take no parameters. A failed load
            // has already thrown from the static constructor before this call is reached.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        
    }
}
