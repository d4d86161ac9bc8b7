// Stand-in for the host application's proxy template: the subassembly fills in its placeholders and
// compiles it into its proxy. Each call prints its name and the values put in.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        static void Say(string call)
        {
            System.Console.WriteLine(call + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void GetLogicalNames() { Say("GetLogicalNames"); }
        public void GetInputParameters() { Say("GetInputParameters"); }
        public void GetOutputParameters() { Say("GetOutputParameters"); }
        public void Draw() { Say("Draw"); }
    }
}
