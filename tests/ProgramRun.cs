using System.Diagnostics;
using System.Reflection;

namespace Tests;

/// <summary>
/// One start of a built program under Mono, as its users start it, from a temporary copy of its
/// output folder (App) inside a folder of its own (Home).
/// </summary>
internal sealed class ProgramRun : IDisposable
{
    private static readonly Assembly Tests = typeof(ProgramRun).Assembly;
    private static readonly string Root = Metadata("Root");

    public readonly string Home = Path.Combine(Path.GetTempPath(), "run" + Guid.NewGuid().ToString("N"));
    public readonly Dictionary<string, string> Environment = new() { ["MONO_IOMAP"] = "all" };
    public int ExitCode;

    public ProgramRun(string program)
    {
        string output = Path.Combine(Root, program, "bin", Metadata("Configuration"), "net48");
        Directory.CreateDirectory(App);
        foreach (string file in Directory.GetFiles(output))
            File.Copy(file, Path.Combine(App, Path.GetFileName(file)));
    }

    public string App => Path.Combine(Home, "app");

    public static string Data(string name) => Path.Combine(Root, "tests", "data", name);

    private static string Metadata(string key) =>
        Tests.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;

    /// <summary>
    /// Runs the program in App with no input, as the given Unix user when one is named, and returns
    /// what it printed.
    /// </summary>
    public string Start(string exe, string[] args, string user = null)
    {
        ProcessStartInfo start = new(user == null ? "mono" : "setpriv")
        {
            WorkingDirectory = App,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        if (user != null)
            foreach (string option in new[] { "--reuid=" + user, "--regid=" + user, "--clear-groups", "mono" })
                start.ArgumentList.Add(option);
        start.ArgumentList.Add(Path.Combine(App, exe));
        foreach (string arg in args)
            start.ArgumentList.Add(arg);
        foreach (var setting in Environment)
            start.Environment[setting.Key] = setting.Value;

        using Process process = Process.Start(start);
        process.StandardInput.Close();
        Task<string> errors = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        ExitCode = process.ExitCode;
        return output + errors.Result;
    }

    public void Dispose() => Directory.Delete(Home, true);
}
