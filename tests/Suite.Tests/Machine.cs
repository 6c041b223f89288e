using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

// Programs that look for other processes by name must not see another test's.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Suite.Tests
{
    /// <summary>
    /// One test's machine: its own HOME (Mono's registry), event-log folder and stand-in state folder,
    /// and the programs of out/ started in it as their users start them.
    /// </summary>
    public sealed class Machine : IDisposable
    {
        public static readonly string Out = Path.Combine(FindRoot(), "out");
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "suite-test-" + Guid.NewGuid().ToString("N"));
        readonly List<Process> started = new List<Process>();
        readonly List<string> output = new List<string>();

        public Machine() { Directory.CreateDirectory(Dir); }

        static string FindRoot()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Suite.sln"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        string RegistryFile(string key)
        {
            return Path.Combine(Dir, ".mono/registry/CurrentUser", key.ToLowerInvariant().Replace('\\', '/'), "values.xml");
        }

        /// <summary>Sets a string value under HKCU\key, as Mono keeps it.</summary>
        public void SetRegistry(string key, string name, string value)
        {
            var file = RegistryFile(key);
            var values = File.Exists(file) ? XElement.Load(file) : new XElement("values");
            values.Elements().Where(v => (string)v.Attribute("name") == name).Remove();
            values.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", "string"), value));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            values.Save(file);
        }

        public string GetRegistry(string key, string name)
        {
            var file = RegistryFile(key);
            try
            {
                return XElement.Load(file).Elements().Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault();
            }
            catch (Exception e) when (e is IOException || e is System.Xml.XmlException)
            {
                return null; // missing, or being written by Mono right now
            }
        }

        /// <summary>The messages of an event log, oldest first.</summary>
        public List<string> Log(string log)
        {
            var dir = Path.Combine(Dir, "log", log);
            if (!Directory.Exists(dir)) return new List<string>();
            var messages = new List<string>();
            foreach (var file in Directory.GetFiles(dir, "*.log").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f))))
            {
                var text = File.ReadAllText(file);
                int strings = text.IndexOf("ReplacementStrings:");
                if (strings < 0 || text.IndexOf('\n', strings) < 0 || !text.EndsWith("\0"))
                    break; // being written right now: it and what follows are not there yet
                messages.Add(text.Substring(text.IndexOf('\n', strings) + 1).TrimEnd('\0', '\n', ' '));
            }
            return messages;
        }

        /// <summary>
        /// Writes an entry to an event log as the firmware service or another program does: the next
        /// numbered file in Mono's local store, moved into place whole.
        /// </summary>
        public void WriteLog(string log, string source, string message)
        {
            var dir = Path.Combine(Dir, "log", log);
            Directory.CreateDirectory(Path.Combine(dir, source));
            Directory.CreateDirectory(Path.Combine(dir, log));
            int next = Directory.GetFiles(dir, "*.log").Select(f => int.Parse(Path.GetFileNameWithoutExtension(f))).DefaultIfEmpty(0).Max() + 1;
            var temp = Path.Combine(Dir, "entry.tmp");
            File.WriteAllText(temp, "InstanceID: 0\nEntryType: 4\nSource: " + source + "\nCategory: 0\nTimeGenerated: "
                + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "\nReplacementStrings: 1\n" + message + "\0");
            File.Move(temp, Path.Combine(dir, next + ".log"));
        }

        public string State(string file)
        {
            var path = Path.Combine(Dir, file);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public void SetState(string file, string text) { File.WriteAllText(Path.Combine(Dir, file), text); }

        /// <summary>Starts a process named <paramref name="name"/> that lives for a minute.</summary>
        public Process Fake(string name)
        {
            var path = Path.Combine(Dir, name);
            File.Copy("/bin/sleep", path, true);
            return Track(Process.Start(new ProcessStartInfo(path, "60") { UseShellExecute = false }));
        }

        /// <summary>Starts out/<paramref name="exe"/> under Mono from out/, in this machine's environment.</summary>
        public Process Start(string exe, string args)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Out, exe) + "\" " + args)
            {
                UseShellExecute = false,
                WorkingDirectory = Out,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["HOME"] = Dir;
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Dir, "log");
            info.EnvironmentVariables["STUB_STATE"] = Dir;
            info.EnvironmentVariables["PATH"] = Path.Combine(Dir, "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            var process = Track(Process.Start(info));
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>The lines that the programs started here wrote to their standard output.</summary>
        public List<string> Output
        {
            get { lock (output) return new List<string>(output); }
        }

        /// <summary>Puts a program named <paramref name="name"/> on this machine's PATH that records its arguments in <paramref name="name"/>.args.</summary>
        public void FakeCommand(string name)
        {
            var bin = Path.Combine(Dir, "bin");
            Directory.CreateDirectory(bin);
            var path = Path.Combine(bin, name);
            File.WriteAllText(path, "#!/bin/sh\necho \"$*\" >> \"" + Path.Combine(Dir, name + ".args") + "\"\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        /// <summary>Runs out/<paramref name="exe"/> to its end and returns its exit code.</summary>
        public int Run(string exe, string args)
        {
            var process = Start(exe, args);
            Assert.True(process.WaitForExit(30000), exe + " " + args + " did not end");
            return process.ExitCode;
        }

        Process Track(Process process) { started.Add(process); return process; }

        /// <summary>Waits until <paramref name="condition"/> holds, or fails after <paramref name="seconds"/>.</summary>
        public static void Until(Func<bool> condition, int seconds, string what)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }

        public void Kill(Process process)
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
        }

        public void Dispose()
        {
            foreach (var process in started) try { Kill(process); } catch (InvalidOperationException) { }
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
