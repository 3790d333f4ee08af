using System.Diagnostics;

namespace RescanValidations.Tests;

/// <summary>
/// Loads the stand-in platform (stubs/platform.sql) for a prefix of the test's own into the
/// stand-in database that stubs/start-db.sh started, applies the test's changes to its rows
/// (psql, where :"central", :"local" and :"mngt" name the prefix's schemas), then runs the built
/// program against that prefix as its users do.
/// </summary>
public static class StandIn
{
    public static readonly string Root = FindRoot();
    public static readonly string Delivery = Path.Combine(Root, "stubs", "delivery");
    static readonly string Port = Environment.GetEnvironmentVariable("STUB_PGPORT") ?? "55432";

    public static ProgramRun Run(string prefix, string changes = "", string delivery = null)
    {
        Psql("\\i '" + Path.Combine(Root, "stubs", "platform.sql") + "'\n" + changes + "\n",
            "-v", "prefix=" + prefix, "-v", "delivery=" + (delivery ?? Delivery));
        return RunProgram(prefix);
    }

    public static ProgramRun RunProgram(string prefix)
    {
        // The program is built with the tests, in the same configuration (bin/<configuration>/net10.0).
        string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
        string program = Path.Combine(Root, "src", "bin", configuration, "net10.0", "RescanValidations.dll");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (string arg in new[] { program, "127.0.0.1", Port, "postgres", "postgres", prefix })
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start);
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return new ProgramRun(process.ExitCode, output);
    }

    static void Psql(string script, params string[] args)
    {
        var start = new ProcessStartInfo("psql") { RedirectStandardInput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (string arg in new[] { "-X", "-q", "-v", "ON_ERROR_STOP=1", "-h", "127.0.0.1", "-p", Port, "-U", "postgres", "-d", "postgres" }.Concat(args))
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start);
        process.StandardInput.Write(script);
        process.StandardInput.Close();
        string errors = process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new InvalidOperationException("psql failed: " + errors);
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", "platform.sql")))
            dir = dir.Parent;
        return dir.FullName;
    }
}

public record ProgramRun(int ExitCode, string Output)
{
    public string[] Lines => Output.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

    /// <summary>The result field of a check line, such as "Success; Check 4; Red; ...;".</summary>
    public string Result(string check)
    {
        string line = Lines.Single(l => l.StartsWith(check + " | "));
        return line.Split(" | ")[2];
    }

    /// <summary>The colour field of a check's result.</summary>
    public string Colour(string check) => Result(check).Split(';')[2].Trim();

    public string Advice(string check) => Lines.Single(l => l.StartsWith(check + " | ")).Split(" | ")[3];
}
