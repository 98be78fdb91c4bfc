/*
 * Builds a proxy DLL from a C# source template, loads it by reflection, and forwards four
 * parameterless calls to one loaded instance. The static constructor runs once, on first use of
 * the class. It checks whether the DLL must be rebuilt, compiles it through CompileCodes if so,
 * and then calls InitializeMethods to bind the method handles and create the instance. Every
 * public method shares this static state and ignores the proxied method's return value.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using System.Reflection;

namespace Subassembly
{
    class Fill_With_StonePitching
    {
        /// <summary>
        /// A single instance of the loaded proxy type, shared by every Fill_With_StonePitching
        /// object, is the target of all four forwarded invocations.
        /// </summary>
        private static Object _subassemblyProxy;
        /// <summary>
        /// InitializeMethods binds each handle once by looking up a public method by its exact
        /// name. GetMethod yields null when no such method exists.
        /// </summary>
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;

        static Fill_With_StonePitching()
        { 
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            //
            // Generate the code-behind dll file if it doesn't exist or it is obsolete.
            //

            string currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The DLL lives beside the executing assembly, while the template is read from the
            // host executable's folder; these two folders can differ.
            string codeBehindDllFile = Path.Combine(currentPath, "d568eec014d7498291bebcb80234e8f3_Proxy.dll");
            string xamlPath = Path.GetDirectoryName(Application.ExecutablePath);
            string xamlCSharpProxyTemplateFile = Path.Combine(xamlPath, "ProxyDllTemplate.tpl");

            bool generateNewDll = false;

            // The DLL is rebuilt when it is missing, or when the template exists and was saved
            // after the DLL. If the template is absent, an existing DLL is kept as it is.
            if (!File.Exists(codeBehindDllFile))
                generateNewDll = true;
            else
            {
                if (File.Exists(xamlCSharpProxyTemplateFile))
                {
                    DateTime dllLastModified = File.GetLastWriteTime(codeBehindDllFile);
                    DateTime templateFileLastModified = File.GetLastWriteTime(xamlCSharpProxyTemplateFile);

                    if (dllLastModified < templateFileLastModified) // template is newer than the code-behind dll
                        generateNewDll = true;
                }
            }

            if (generateNewDll)
            {
                // string.Replace substitutes every occurrence of each token, not only the first.
                string codeTemplate = File.ReadAllText(xamlCSharpProxyTemplateFile);

                // Replace the tokens in the code template with the actual values
                string sourceCodes = codeTemplate.Replace("%SubassemblyClassName_Proxy%", "Fill_With_StonePitching");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "d568eec014d7498291bebcb80234e8f3");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.3.854.0");

                //
                // These assemblies are referenced when compiling the generated code.
                //
                string systemWindowsFormsDll = "System.Windows.Forms.dll";
                // For dynamic keyword reference
                string dynamicAssemblyReference = "Microsoft.CSharp.dll";
                string systemDll = "System.dll";

                // Template code compiles only against these listed references.
                string[] assembliesReferenced = new string[] { systemWindowsFormsDll, dynamicAssemblyReference, systemDll };

                // The old DLL is removed first so the compiler writes a fresh file at the same
                // path.
                if (File.Exists(codeBehindDllFile)) File.Delete(codeBehindDllFile);

                CompileCodes(sourceCodes, assembliesReferenced, codeBehindDllFile);

            }


            // Load the methods from the generated code-behind dll dynamically
            InitializeMethods(codeBehindDllFile);
        }

        private static void InitializeMethods(string dllFile)
        {
            try
            {
                Assembly DLL = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw when the type is not found, leaving the try
                // block before any method is bound or any instance is created.
                Type type = DLL.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Fill_With_StonePitching", true);

                // Invokes the codes defined in the pack in function Draw
                _DrawMethod = type.GetMethod("Draw");

                // Gets logical names of the points the subassembly needs to draw itself
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");

                // Gets input parameters of the subassembly
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");

                // Gets output parameters of the subassembly
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");

                // The instance is created last, after all lookups, through the type's public
                // parameterless constructor.
                _subassemblyProxy = Activator.CreateInstance(type);

            }
            catch (Exception)
            {

            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information; the assembly is written to
            // outputDLLPath rather than kept only in memory.
            CompilerParameters parameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            parameters.GenerateExecutable = false;

            using (Microsoft.CSharp.CSharpCodeProvider objCSharpCodeProvider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                CompilerResults results = objCSharpCodeProvider.CompileAssemblyFromSource(parameters, new string[] { sourceCodes });

                // Handle errors.
                if (results.Errors.HasErrors)
                {
                    // Because this runs inside the static constructor, the exception surfaces to
                    // callers as a TypeInitializationException on first use of the class.
                    throw new ApplicationException("Failed to compile assembly from source!" + results.Errors.ToString());
                }
            }

        }

        public void Draw()
        {
            // Passing null supplies no arguments, which matches a parameterless target method.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null ); 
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
