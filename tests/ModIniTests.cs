/*
 * Runs the installer executable inside a throwaway Machine and checks what it leaves behind: ini
 * entries that are added, renumbered and removed, manifest files that are written and deleted, and
 * messages sent to the returned output or to the log. Each test builds its own Machine in a using
 * block, registers product codes with install or add-in folders, and then calls ModIni with
 * command-line options. writeIni and writeConfig prepare an ini file and variants of example.xml,
 * so they must run before the ModIni call that reads them. Results are read back from files, from
 * the returned output and from ModIniLog.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    public class ModIniTests
    {
        /// <summary>
        /// The argument-error theory below expects this text after the reason and a blank line.
        /// </summary>
        const string Usage = "Usage: ModIni -c <config_file> [-u] [-q] [-s] [-p <path>]";

        /// <summary>
        /// Writes a config of that name beside the program: the example, changed.
        /// </summary>
        static void writeConfig(Machine machine, string name, Func<string, string> change)
        {
            // example.xml must already be in ModIniDir; the whole text passes through change, so a
            // Replace that matches nothing leaves the copy identical to the example.
            File.WriteAllText(Path.Combine(machine.ModIniDir, name), change(File.ReadAllText(Path.Combine(machine.ModIniDir, "example.xml"))));
        }

        /// <summary>
        /// Creates an ini in the product folder with three sections and returns its path. It also
        /// registers that folder as the install location of the ini product and writes other.xml,
        /// which differs from the example only in its class name, so its assembly entry still names
        /// SyveVex.dll.
        /// </summary>
        static string writeIni(Machine machine)
        {
            string ini = Path.Combine(machine.Product, "Revit.ini");
            // The lowercase eacount=0 lets tests tell an untouched file from one the tool rewrote,
            // which reads EACount=.
            File.WriteAllText(ini, "[General]\r\nLanguage=ENU\r\n\r\n[externalapplications]\r\neacount=0\r\n\r\n[Paths]\r\nTemp=C:\\Temp\r\n");
            machine.RegisterProduct(Machine.IniProductCode, "InstallLocation", machine.Product);
            // other.xml has no whitespace between its elements
            writeConfig(machine, "other.xml", example => Regex.Replace(example.Replace("SyveVex.PlugIn", "Other.App"), ">\\s+<", "><"));
            return ini;
        }

        [Fact]
        public void SummaryWindowStaysOpenWithoutQuitOption()
        {
            using (Machine machine = new Machine())
            {
                machine.RegisterProduct(Machine.RevitCode, "AllUsersAddInFolder", machine.AddIns);
                using (var process = machine.Start(Path.Combine(machine.ModIniDir, "ModIni.exe"), "-c example.xml -p " + machine.AddInDir))
                {
                    // Polls every 100 ms for up to 300 rounds, about 30 seconds, so the install
                    // has run before the check.
                    for (int i = 0; i < 300 && !File.Exists(Path.Combine(machine.AddIns, "SyveVex.addin")); i++)
                    {
                        Thread.Sleep(100);
                    }
                    // The extra second gives a process that quits after installing time to exit;
                    // without -q it must still be running, and it is killed so the using block can
                    // dispose it.
                    Thread.Sleep(1000);
                    Assert.False(process.HasExited);
                    process.Kill();
                }
                Assert.True(File.Exists(Path.Combine(machine.AddIns, "SyveVex.addin")));
            }
        }

        [Fact]
        public void IniInstallAddsIndexedEntriesAndRewritesADuplicate()
        {
            using (Machine machine = new Machine())
            {
                string ini = writeIni(machine);
                // The same config is installed twice: example.xml marks EAClassName as
                // replaceDuplicate, so the second run rewrites index 1 and EACount stays 1.
                machine.ModIni("-s -c example.xml -p " + machine.AddInDir);
                machine.ModIni("-s -c example.xml -p " + machine.AddInDir);
                string text = File.ReadAllText(ini);
                Assert.Contains("EACount=1\r\nEAClassName1=SyveVex.PlugIn\r\nEAAssembly1=" + machine.AddInDir + "\\SyveVex.dll\r\nVendorId1=SYVE\r\n", text);
                // The sections around the rewritten one must come through unchanged.
                Assert.Contains("[General]\r\nLanguage=ENU\r\n", text);
                Assert.Contains("[Paths]\r\nTemp=C:\\Temp\r\n", text);

                // A different class name is no duplicate, so it takes the next index, 2.
                machine.ModIni("-s -c other.xml -p " + machine.AddInDir);
                text = File.ReadAllText(ini);
                Assert.Contains("EACount=2\r\n", text);
                Assert.Contains("EAClassName2=Other.App\r\nEAAssembly2=", text);
                // With -s every message goes to the log, so a null log means that no run reported
                // anything.
                Assert.Null(machine.ModIniLog);
            }
        }

        [Fact]
        public void IniUninstallRemovesTheEntryAndMovesHigherIndexesDown()
        {
            using (Machine machine = new Machine())
            {
                string ini = writeIni(machine);
                machine.ModIni("-s -c example.xml -p " + machine.AddInDir);
                machine.ModIni("-s -c other.xml -p " + machine.AddInDir);
                // Removing index 1 moves Other.App down from 2 to 1; its assembly still reads
                // SyveVex.dll because other.xml changed only the class name.
                machine.ModIni("-s -u -c example.xml -p " + machine.AddInDir);
                string text = File.ReadAllText(ini);
                Assert.Contains("[externalapplications]\r\nEACount=1\r\nEAClassName1=Other.App\r\nEAAssembly1=" + machine.AddInDir + "\\SyveVex.dll\r\nVendorId1=SYVE\r\n", text);
                Assert.DoesNotContain("SyveVex.PlugIn", text);
                // No key with index 2 may remain after the shift.
                Assert.DoesNotContain("2=", text);

                // a section too large to be read whole keeps its other entries
                string filler = string.Concat(Enumerable.Range(0, 500).Select(i => "Filler" + i + "=" + new string('x', 70) + "\r\n"));
                // 500 lines of 80 to 83 characters, 41,390 characters in all, are inserted before
                // [Paths], so they end the externalapplications section and make it large.
                File.WriteAllText(ini, text.Replace("[Paths]", filler + "[Paths]"));
                machine.ModIni("-s -u -c other.xml -p " + machine.AddInDir);
                text = File.ReadAllText(ini);
                // Uninstalling the last entry drops the count to 0, and every filler line is
                // written back.
                Assert.Contains("EACount=0\r\n", text);
                Assert.Contains(filler, text);
            }
        }

        [Fact]
        public void IniProductMatchingTwoInstallsGetsItsActionsOnce()
        {
            using (Machine machine = new Machine())
            {
                string first = writeIni(machine);
                // A copy of the ini goes into its own folder and is registered under a second
                // product code.
                string second = Path.Combine(Directory.CreateDirectory(Path.Combine(machine.Root, "second")).FullName, "Revit.ini");
                File.Copy(first, second);
                machine.RegisterProduct("{5A1E8C2D-2013-0510-0000-705C0D862004}", "InstallLocation", Path.GetDirectoryName(second));
                // The product code becomes a pattern ending in '*' and replaceDuplicate is
                // dropped. A repeated add to one file would then give EACount=2, and an add to
                // both files would leave no lowercase eacount=0, so the two checks below need one
                // file changed once.
                writeConfig(machine, "both.xml", example => example
                    .Replace("{5A1E8C2D-2012-0510-0000-705C0D862004}", "{5A1E8C2D-*}").Replace(" replaceDuplicate=\"EAClassName\"", ""));
                machine.ModIni("-s -c both.xml -p " + machine.AddInDir);
                string text = File.ReadAllText(first) + File.ReadAllText(second);
                Assert.Contains("EACount=1\r\n", text);
                Assert.Contains("eacount=0\r\n", text);
            }
        }

        [Fact]
        public void MissingIniFileIsReported()
        {
            using (Machine machine = new Machine())
            {
                // The product is registered but no ini is written, so the log must name the
                // missing file at its expected path.
                machine.RegisterProduct(Machine.IniProductCode, "InstallLocation", machine.Product);
                machine.ModIni("-s -c example.xml -p " + machine.AddInDir);
                Assert.Contains("INI File '" + Path.Combine(machine.Product, "Revit.ini") + "' not found!", machine.ModIniLog);
            }
        }

        [Fact]
        public void ManifestIsWrittenIntoTheAddInFolderAndDeletedOnUninstall()
        {
            using (Machine machine = new Machine())
            {
                string otherFolder = Directory.CreateDirectory(Path.Combine(machine.Root, "other")).FullName;
                // A second product gets its own add-in folder; that folder staying empty shows the
                // manifest goes only to the product the config names.
                machine.RegisterProduct("{11111111-2000-0510-0000-705C0D862004}", "AllUsersAddInFolder", otherFolder);
                machine.RegisterProduct(Machine.RevitCode, "InstallLocation", machine.Product, "AllUsersAddInFolder", machine.AddIns);
                machine.ModIni("-s -c example.xml -p " + machine.AddInDir);
                string manifest = Path.Combine(machine.AddIns, "SyveVex.addin");
                string text = File.ReadAllText(manifest);
                Assert.Contains("<AddIn Type=\"Application\">", text);
                Assert.Contains("<Assembly>" + machine.AddInDir + "\\SyveVex.dll</Assembly>", text);
                Assert.Contains("<FullClassName>SyveVex.PlugIn</FullClassName>", text);
                Assert.Contains("<VendorId>SYVE</VendorId>", text);
                Assert.Empty(Directory.GetFiles(otherFolder));

                // Uninstall without -p still deletes the manifest; the second uninstall, with the
                // file already gone, must log nothing.
                machine.ModIni("-s -u -c example.xml");
                Assert.False(File.Exists(manifest));
                machine.ModIni("-s -u -c example.xml");
                Assert.Null(machine.ModIniLog);

                // entries without a VendorId
                writeConfig(machine, "novendor.xml", example => example
                    .Replace("<Entry name=\"VendorId\" value=\"SYVE\" />", "").Replace("</Actions>", "<Action type=\"AddIndexedEntry\" section=\"ExternalCommands\">"
                    + "<Entry name=\"ECClassName\" value=\"SyveVex.SettingsCommand\" /><Entry name=\"ECAssembly\" value=\"SyveVex.dll\" /><Entry name=\"ECName\" value=\"Settings\" /></Action></Actions>"));
                // The VendorId entry is removed and an ExternalCommands action is added, so the
                // rewritten manifest must hold the application and a command whose ECName appears
                // as its Text.
                machine.ModIni("-s -c novendor.xml");
                text = File.ReadAllText(manifest);
                Assert.Contains("<FullClassName>SyveVex.PlugIn</FullClassName>", text);
                Assert.Contains("<Text>Settings</Text>", text);
                Assert.Null(machine.ModIniLog);
            }
        }

        [Fact]
        public void NoAllowedProductInstalledWarnsWithTheirNames()
        {
            using (Machine machine = new Machine())
            {
                // Only an unrelated product code is registered, so neither product in example.xml
                // is found; the warning names both, and no manifest is written.
                machine.RegisterProduct("{11111111-2000-0510-0000-705C0D862004}", "InstallLocation", machine.Product, "AllUsersAddInFolder", machine.AddIns);
                machine.ModIni("-s -c example.xml -p " + machine.AddInDir);
                string log = machine.ModIniLog;
                Assert.Contains("Warning", log);
                Assert.Contains("None of the following products is installed on this system:", log);
                Assert.Contains("- 'Revit (add-in manifest)'", log);
                Assert.Contains("- 'Revit (Revit.ini)'", log);
                Assert.Empty(Directory.GetFiles(machine.AddIns));
            }
        }

        /// <summary>
        /// Without -s, errors go to the returned output as a header line, the reason, a blank line
        /// and the usage. The -q case fails because -c is required whatever else is given.
        /// </summary>
        [Theory]
        [InlineData("-c example.xml stray", "Invalid Argument 'stray'")]
        [InlineData("-c example.xml -x", "Invalid Option '-x'")]
        [InlineData("-q", "Configuration File must be specified")]
        [InlineData("-c missing.xml", "Configuration File 'missing.xml' not found!")]
        [InlineData("-c example.xml -p /no/such/folder", "Path '/no/such/folder' not found!")]
        public void BadArgumentsShowTheUsageWithTheReason(string arguments, string reason)
        {
            using (Machine machine = new Machine())
            {
                string output = machine.ModIni(arguments);
                Assert.Contains("Error in arguments\nError: " + reason + "\r\n\r\n" + Usage, output);
            }
        }

        [Fact]
        public void SystemModeAppendsEveryMessageToTheLogBesideTheProgram()
        {
            using (Machine machine = new Machine())
            {
                // With -s, none of these runs prints anything containing Error; each message is
                // appended to the log, which holds all of them afterwards. The truncated XML gives
                // a configuration error, not an argument error.
                Assert.DoesNotContain("Error", machine.ModIni("-s -x"));
                Assert.DoesNotContain("Error", machine.ModIni("-s -c missing.xml"));
                File.WriteAllText(Path.Combine(machine.ModIniDir, "broken.xml"), "<Settings><Products>");
                Assert.DoesNotContain("Error", machine.ModIni("-s -c broken.xml"));
                string log = machine.ModIniLog;
                Assert.Contains("Error in configuration\n", log);
                Assert.Contains("Error in arguments\n", log);
                Assert.Contains("Error: Invalid Option '-x'\r\n", log);
                Assert.Contains("Error: Configuration File 'missing.xml' not found!\r\n", log);
            }
        }
    }
}
