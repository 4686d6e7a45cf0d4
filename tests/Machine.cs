/*
 * Gives each test its own temporary tree and runs programs under Mono inside it. The constructor
 * makes the tree under the system temp folder and copies the ModIni and SyveVex build folders into
 * it; SetValues writes registry keys there as files, and Start points MONO_REGISTRY_PATH and HOME
 * at the same tree, so a started program reads those keys as its registry. InstallSyveVex has to
 * come before Revit, since RevitHost stops when no product is registered. Dispose deletes the
 * tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Tests
{
    /// <summary>
    /// A machine of its own for one test: Mono's registry (local machine and user), APPDATA, the
    /// temp folder, and copies of ModIni's and SyveVex's build folders, so that tests run apart.
    /// </summary>
    public sealed class Machine : IDisposable
    {
        public const string RevitCode = "{7346B4A0-2000-0510-0000-705C0D862004}";
        public const string IniProductCode = "{5A1E8C2D-2012-0510-0000-705C0D862004}";

        public readonly string Root, AppData, Temp, AddIns, Product, ModIniDir, AddInDir;

        public Machine()
        {
            // The "N" format gives 32 hex digits with no dashes, so each Machine gets a fresh
            // folder and tests running at once share no files.
            Root = Path.Combine(Path.GetTempPath(), "machine-" + Guid.NewGuid().ToString("N"));
            AppData = Directory.CreateDirectory(Path.Combine(Root, "appdata")).FullName;
            Temp = Directory.CreateDirectory(Path.Combine(Root, "tmp")).FullName;
            AddIns = Directory.CreateDirectory(Path.Combine(Root, "addins")).FullName;
            Product = Directory.CreateDirectory(Path.Combine(Root, "product")).FullName;
            ModIniDir = copy(build("ModIni"), Path.Combine(Root, "modini"));
            AddInDir = copy(build("SyveVex"), Path.Combine(Root, "addin"));
        }

        static string build(string name)
        {
            // The test assembly carries one AssemblyMetadata attribute per build folder, keyed by
            // project name; First throws when the key is missing.
            return typeof(Machine).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == name).Value;
        }

        static string copy(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // The + 1 skips the separator after from, so from must not end with one; for
                // example from /b and file /b/x/y.dll give to/x/y.dll.
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // File.Copy without overwrite throws if the target exists, so each destination
                // must be new; only files are copied, so empty folders are not recreated.
                File.Copy(file, target);
            }
            return to;
        }

        /// <summary>
        /// Writes a registry key's values as Mono keeps them.
        /// </summary>
        public void SetValues(string key, params string[] namesAndValues)
        {
            // Local-machine keys go below MONO_REGISTRY_PATH as Start sets it and user keys below
            // HOME; for example HKEY_CURRENT_USER\Environment becomes
            // home/.mono/registry/CurrentUser/environment/values.xml under Root.
            string hive = key.StartsWith("HKEY_LOCAL_MACHINE") ? "registry/LocalMachine" : "home/.mono/registry/CurrentUser";
            string folder = Path.Combine(Root, hive, key.Substring(key.IndexOf('\\') + 1).ToLowerInvariant().Replace('\\', '/'));
            Directory.CreateDirectory(folder);
            // Arguments pair up as name then value; an odd last name is dropped, since Length / 2
            // rounds down. The file is replaced, so a second call for the same key drops its
            // earlier values.
            new XElement("values", Enumerable.Range(0, namesAndValues.Length / 2).Select(i =>
                new XElement("value", new XAttribute("name", namesAndValues[2 * i]), new XAttribute("type", "string"), namesAndValues[2 * i + 1])))
                .Save(Path.Combine(folder, "values.xml"));
        }

        public void RegisterProduct(string code, params string[] namesAndValues)
        {
            SetValues(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + code, namesAndValues);
        }

        /// <summary>
        /// Registers a Revit product and installs SyveVex's manifest into its add-in folder with
        /// ModIni's example, as a user does; TMP is set as Windows keeps it.
        /// </summary>
        public void InstallSyveVex()
        {
            // The product and TMP are written before ModIni starts, so they are in place from the
            // process's first read.
            RegisterProduct(RevitCode, "InstallLocation", Product, "AllUsersAddInFolder", AddIns);
            SetValues(@"HKEY_CURRENT_USER\Environment", "TMP", Temp);
            ModIni("-s -c example.xml -p " + AddInDir);
        }

        public Process Start(string program, string arguments)
        {
            // The program path is quoted so that a folder with spaces stays one argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + program + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            // MONO_IOMAP=all lets Mono resolve Windows-style paths, ignoring case and backslashes.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            info.EnvironmentVariables["HOME"] = Path.Combine(Root, "home");
            info.EnvironmentVariables["APPDATA"] = AppData;
            return Process.Start(info);
        }

        /// <summary>
        /// Runs the program to its end; answers what it wrote to standard output and error.
        /// </summary>
        public string Run(string program, string arguments)
        {
            using (Process process = Start(program, arguments))
            {
                // Both streams are drained at once before waiting, so a child that fills one pipe
                // cannot stall while the other is read; the result is standard output followed by
                // standard error, not interleaved.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                // 60000 ms is one minute; a child still running then is killed and the caller gets
                // a TimeoutException naming the command.
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException(program + " " + arguments);
                }
                return output.Result + error.Result;
            }
        }

        public string ModIni(string arguments)
        {
            return Run(Path.Combine(ModIniDir, "ModIni.exe"), arguments);
        }

        public string Revit(string arguments)
        {
            // RevitHost runs from its build folder rather than from a copy in Root.
            return Run(Path.Combine(build("RevitHost"), "RevitHost.exe"), arguments);
        }

        public string ModIniLog
        {
            get
            {
                string log = Path.Combine(ModIniDir, "ModIni-error.log");
                // Null means ModIni wrote no error log in its copied folder.
                return File.Exists(log) ? File.ReadAllText(log) : null;
            }
        }

        public void Dispose()
        {
            // Recursive, so every file the started programs wrote into the tree goes as well.
            Directory.Delete(Root, true);
        }
    }
}
