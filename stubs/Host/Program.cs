// Stand-in for the CAD host application: it loads a subassembly's assembly, creates the class by its
// full name and makes the host's four calls on it, in order. An exception ends the process.
using System;
using System.Reflection;

class Program
{
    static void Main(string[] args)
    {
        Type type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
        object subassembly = Activator.CreateInstance(type, true);
        foreach (string call in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
        {
            type.GetMethod(call).Invoke(subassembly, null);
        }
    }
}
