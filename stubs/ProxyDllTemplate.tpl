// Stand-in for the host program's proxy template: the plug-in replaces its three tokens and compiles it.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        public void Draw()
        {
            Console.WriteLine("Draw %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void GetLogicalNames()
        {
            Console.WriteLine("GetLogicalNames %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void GetInputParameters()
        {
            Console.WriteLine("GetInputParameters %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void GetOutputParameters()
        {
            Console.WriteLine("GetOutputParameters %XamlFileName_Proxy% %Version_Proxy%");
        }
    }
}
