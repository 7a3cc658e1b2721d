// Runs the example program in a child process, in its own working folder, one command at a time,
// and reads back each screen it prints.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

sealed class App
{
    readonly Process process;
    readonly StringBuilder log = new StringBuilder();
    public readonly string Folder;
    public string Screen { get; private set; }

    public App(string folder, string app, string program = "example/bin/{0}/net10.0/Example.dll")
    {
        Folder = folder;
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        string config = dir.Parent.Name, root = dir.Parent.Parent.Parent.Parent.FullName;
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(root, string.Format(program, config)));
        start.ArgumentList.Add(app);
        start.Environment["DOTNET_SYSTEM_GLOBALIZATION_INVARIANT"] = "1";
        process = Process.Start(start);
        process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
        process.BeginErrorReadLine();
        Screen = Read();
    }

    public static App Paid(string folder) => new App(folder, "client", "tests/PaidStore/bin/{0}/net10.0/PaidStore.dll");

    public static string NewFolder() => Directory.CreateTempSubdirectory("combine-test-").FullName;

    // Runs the commands one by one and returns the screen after the last.
    public string Do(params string[] commands)
    {
        foreach (var command in commands)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            Screen = Read();
        }
        return Screen;
    }

    string Read()
    {
        var reading = Task.Run(() =>
        {
            var screen = new StringBuilder();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && line != "") screen.AppendLine(line);
            return screen.ToString();
        });
        if (!reading.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException("no screen");
        return reading.Result;
    }

    public bool Exited => process.WaitForExit(10000);

    // Ends the input, waits for the program to end and returns what it logged.
    public string End()
    {
        process.StandardInput.Close();
        if (!process.WaitForExit(60000)) process.Kill();
        process.WaitForExit();
        lock (log) return log.ToString();
    }

    static string StorePath(string folder) => Path.Combine(folder, "GameSparksStore.json");

    public JsonNode Store => JsonNode.Parse(File.ReadAllText(StorePath(Folder)));

    public static string Device => Environment.MachineName;

    // A store with one match a tip: match and tip i+1 on 12/(10+i)/2026 19:45 with odds[i], and a
    // player with the given tokens when there is one.
    public static string WriteStore(int? tokens, params string[] odds)
    {
        var folder = NewFolder();
        var store = new JsonObject
        {
            ["counters"] = new JsonObject { ["matchID"] = odds.Length, ["tipID"] = odds.Length },
            ["matches"] = new JsonArray(odds.Select((o, i) => (JsonNode)new JsonObject
            {
                ["_id"] = i + 1, ["actual"] = 1, ["drawable"] = 1, ["flag"] = "nowhere", ["league"] = "League",
                ["home"] = "Home" + (i + 1), ["away"] = "Away" + (i + 1), ["datetime"] = $"12/{10 + i}/2026 19:45:00"
            }).ToArray()),
            ["tips"] = new JsonArray(odds.Select((o, i) => (JsonNode)new JsonObject { ["_id"] = i + 1, ["_idMatch"] = i + 1, ["tip"] = "Tip" + (i + 1), ["odd"] = o }).ToArray())
        };
        if (tokens != null) store["players"] = new JsonObject { [Device] = new JsonObject { ["userId"] = "user1", ["token"] = tokens } };
        File.WriteAllText(StorePath(folder), store.ToJsonString());
        return folder;
    }

    // Makes the whole store unreadable, so every request fails, and returns what it held.
    public static string DamageStore(string folder)
    {
        string path = StorePath(folder), held = File.Exists(path) ? File.ReadAllText(path) : null;
        File.WriteAllText(path, "{ damaged");
        return held;
    }

    public static void RestoreStore(string folder, string held) => File.WriteAllText(StorePath(folder), held);

    // Makes one entry's id unreadable, so only the requests that look entries up by id fail.
    public static void DamageEntry(string folder, string list, int index)
    {
        var store = JsonNode.Parse(File.ReadAllText(StorePath(folder)));
        store[list][index]["_id"] = "damaged";
        File.WriteAllText(StorePath(folder), store.ToJsonString());
    }
}
