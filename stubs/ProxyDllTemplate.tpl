// Stand-in for the ProxyDllTemplate.tpl that Civil 3D keeps beside its executable: each call writes its name and the filled-in tokens.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        public void Draw()
        {
            WriteCall("Draw");
        }

        public void GetLogicalNames()
        {
            WriteCall("GetLogicalNames");
        }

        public void GetInputParameters()
        {
            WriteCall("GetInputParameters");
        }

        public void GetOutputParameters()
        {
            WriteCall("GetOutputParameters");
        }

        private static void WriteCall(string methodName)
        {
            Console.WriteLine(methodName + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }
    }
}
