/*
 * Runs the built game as a child process under dotnet and collects its output with asynchronous
 * read callbacks into locked lists. Standard output becomes screen lines and standard error
 * becomes log lines. Tests write captions to standard input and poll Screen or Log until text
 * appears, or until a timeout throws. Dispose kills the process tree, so each instance belongs in
 * a using block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One running instance of the built game, in a working folder of its own, played through stdin and stdout.
public sealed class Instance : IDisposable
{
    public readonly string Folder;
    readonly Process process;
    readonly List<string> output = new List<string>();
    readonly List<string> log = new List<string>();

    public Instance(string args = "", string folder = null)
    {
        // A new temporary folder is made unless one is given. A given folder carries over its
        // files, such as a settings file or those a previous instance wrote.
        Folder = folder ?? Directory.CreateTempSubdirectory("ganitguthi").FullName;
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = Folder, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
        // Starts the assembly that holds Scene, so its Main runs; a non-empty args is passed as
        // one argument.
        start.ArgumentList.Add(typeof(Scene).Assembly.Location);
        if (args.Length > 0) start.ArgumentList.Add(args);
        process = Process.Start(start);
        // Null data, which marks the end of the stream, is skipped.
        process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
        process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public static string UserDir(string folder)
    {
        return Path.Combine(folder, toastExample.getUserDir() + toastExample.getPlayerName());
    }

    /// <summary>
    /// Waits up to 10 seconds and is false if the process is still running.
    /// </summary>
    public bool Exited { get { return process.WaitForExit(10000); } }

    // The last screen printed.
    public string Screen
    {
        get
        {
            lock (output)
            {
                int last = output.LastIndexOf("=====");
                return string.Join("\n", output.GetRange(last + 1, output.Count - last - 1));
            }
        }
    }

    public string Log { get { lock (log) return string.Join("\n", log); } }

    // Clicks each button in turn, one a frame.
    public void Click(params string[] captions)
    {
        // Each caption is written on its own line, and the game takes one line per frame.
        foreach (string caption in captions) process.StandardInput.WriteLine(caption);
        process.StandardInput.Flush();
    }

    public void WaitScreen(string text, int seconds = 15)
    {
        Wait(() => Screen.Contains(text), seconds, "screen to show '" + text + "'");
    }

    public void WaitLog(string text, int seconds = 15)
    {
        Wait(() => Log.Contains(text), seconds, "log to hold '" + text + "'");
    }

    public void Wait(Func<bool> done, int seconds, string what)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            // The timeout message includes the last screen to show where the game stopped.
            if (watch.Elapsed.TotalSeconds > seconds)
                throw new TimeoutException("waited " + seconds + " s for the " + what + "; last screen:\n" + Screen);
            Thread.Sleep(100);
        }
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree. WaitForExit makes sure it has ended before the
        // folder is reused.
        if (!process.HasExited) process.Kill(true);
        process.WaitForExit();
    }
}
