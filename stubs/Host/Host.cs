// Stand-in for Civil 3D: loads the subassembly proxy and invokes each method named on the command line, in order.
using System;

namespace Host
{
    class Host
    {
        static void Main(string[] args)
        {
            Type type = Type.GetType("Subassembly.Fill_With_StonePitching, __SubassemblyProxy", true);
            Object subassembly = Activator.CreateInstance(type);

            foreach (string methodName in args)
                type.GetMethod(methodName).Invoke(subassembly, null);
        }
    }
}
