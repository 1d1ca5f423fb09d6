// Stand-in for the host CAD program: loads the plug-in from its own folder by reflection, as the host
// does, and calls its jobs.
using System;
using System.IO;
using System.Reflection;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            string pluginPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RStO12_Tafel_2_Zeile_3_1_V2020.dll");
            Type subassemblyType = Assembly.LoadFrom(pluginPath).GetType("Subassembly.RStO12_Tafel_2_Zeile_3_1_V2020", true);
            object subassembly = Activator.CreateInstance(subassemblyType);
            foreach (string methodName in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            {
                subassemblyType.GetMethod(methodName).Invoke(subassembly, null);
            }
        }
    }
}
