using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Each test lays out a fresh host folder and a fresh folder holding only the subassembly, and runs
// the host stand-in as its own process, since the class's static constructor runs once a process.
public class SubassemblyTests
{
    const string Dll = "CH_DE_Kabel__mehrfach_V2020.dll";
    const string Proxy = "6f2be9940d9f4af5bdfa74624e6dd46f_Proxy.dll";
    /// <summary>
    /// Text printed after each call name when the proxy comes from the unedited template.
    /// </summary>
    const string Values = " CH_DE_Kabel__mehrfach_V2020 6f2be9940d9f4af5bdfa74624e6dd46f 13.0.613.0\n";
    static readonly string Built = AppDomain.CurrentDomain.BaseDirectory;
    readonly string host = Fresh(), sub = Fresh();
    string Template => Path.Combine(host, "ProxyDllTemplate.tpl");

    public SubassemblyTests()
    {
        foreach (string file in new[] { "Host.exe", "ProxyDllTemplate.tpl" })
        {
            File.Copy(Path.Combine(Built, file), Path.Combine(host, file));
        }
        File.Copy(Path.Combine(Built, Dll), Path.Combine(sub, Dll));
    }

    static string Fresh()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    }

    (int code, string output, string error) Run()
    {
        var start = new ProcessStartInfo("mono", $"\"{Path.Combine(host, "Host.exe")}\" \"{Path.Combine(sub, Dll)}\" Subassembly.CH_DE_Kabel__mehrfach_V2020")
        {
            UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
        };
        using (Process run = Process.Start(start))
        {
            // Both streams are read to the end before waiting, so the process can finish writing
            // to its pipes.
            string output = run.StandardOutput.ReadToEnd(), error = run.StandardError.ReadToEnd();
            run.WaitForExit();
            return (run.ExitCode, output, error);
        }
    }

    [Fact]
    public void FirstRunBuildsProxyBesideSubassemblyAndForwardsCalls()
    {
        var (code, output, error) = Run();

        Assert.True(code == 0, error);
        Assert.Equal(string.Concat(new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }.Select(call => call + Values)), output);
        Assert.True(File.Exists(Path.Combine(sub, Proxy)));
        // The proxy goes beside the subassembly, not into the host folder.
        Assert.False(File.Exists(Path.Combine(host, Proxy)));
    }

    /// <summary>
    /// A template 60 seconds newer than the proxy gives " rebuilt". Equal times or a deleted
    /// template keep the old proxy and its original output.
    /// </summary>
    [Theory]
    [InlineData(60, " rebuilt\n")]
    [InlineData(0, Values)]
    [InlineData(null, Values)]
    public void LaterRunRebuildsProxyOnlyFromNewerTemplate(int? templateSecondsNewer, string expected)
    {
        Run();
        // Only a proxy rebuilt from this edited template prints " rebuilt".
        File.WriteAllText(Template, File.ReadAllText(Template).Replace("\" %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%\"", "\" rebuilt\""));
        var built = new DateTime(2026, 1, 1);
        // A fixed write time on the proxy gives the template times a known point to compare
        // against.
        File.SetLastWriteTime(Path.Combine(sub, Proxy), built);
        if (templateSecondsNewer == null) File.Delete(Template);
        else File.SetLastWriteTime(Template, built.AddSeconds(templateSecondsNewer.Value));

        var (code, output, error) = Run();

        Assert.True(code == 0, error);
        Assert.EndsWith("Draw" + expected, output);
    }

    [Theory]
    [InlineData("no template", "ProxyDllTemplate.tpl")]
    [InlineData("template that does not compile", "Failed to compile assembly from source!")]
    [InlineData("proxy without the expected type", "TypeLoadException")]
    public void RunFails(string fault, string expected)
    {
        if (fault == "template that does not compile") File.WriteAllText(Template, "not C#");
        else File.Delete(Template);
        // Host.exe loads as an assembly but lacks the proxy's type. With that file already in
        // place, the run is expected to fail on loading the type, not on the missing template.
        if (fault == "proxy without the expected type") File.Copy(Path.Combine(host, "Host.exe"), Path.Combine(sub, Proxy));

        var (code, output, error) = Run();

        Assert.NotEqual(0, code);
        Assert.Equal("", output);
        Assert.Contains(expected, error);
    }
}
