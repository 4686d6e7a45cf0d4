/*
 * Drives the SyveVex add-in through a simulated host that Machine runs with a document mode,
 * queued dialog answers and a list of buttons to press, and which returns a text transcript.
 * communication installs the add-in and leaves a drawing and settings.xml in an exchange folder
 * under Temp, as another program would. The tests then check the transcript, the family file,
 * complete.xml, the shared parameter file and the copied templates. Answers are used in the order
 * in which dialogs open, so changing a command sequence shifts which answer each dialog gets.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    public class SyveVexTests
    {
        /// <summary>
        /// Parameters of type internal fill fixed fields, and the others become typed shared
        /// parameters. height is a number with a non-numeric value, which the import reports
        /// without failing. Version 2 reappears in the shared parameter file name.
        /// </summary>
        const string Settings = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Settings>
  <Drawing filename=""chair.dwg"" />
  <Family name=""Chair"" type=""Standard"" />
  <Parameters version=""2"">
    <Parameter name=""vendor"" type=""internal"" value=""Acme"" />
    <Parameter name=""description"" type=""internal"" value=""A chair"" />
    <Parameter name=""itemNumber"" type=""internal"" value=""A-100"" />
    <Parameter name=""url"" type=""internal"" value=""https://www.example.com/a100"" />
    <Parameter name=""color"" type=""text"" label=""Color"" value=""Red"" />
    <Parameter name=""seats"" type=""integer"" label=""Seats"" value=""4"" />
    <Parameter name=""weight"" type=""number"" label=""Weight"" value=""12.5"" />
    <Parameter name=""height"" type=""number"" label=""Height"" value=""tall"" />
  </Parameters>
</Settings>";

        /// <summary>
        /// SyveVex installed by ModIni, and the drawing and settings.xml that another program left,
        /// without the line that holds without.
        /// </summary>
        static string communication(Machine machine, string without = "\0")
        {
            machine.InstallSyveVex();
            string folder = Directory.CreateDirectory(Path.Combine(machine.Temp, "CADClickRevitInterface")).FullName;
            File.WriteAllText(Path.Combine(folder, "chair.dwg"), "drawing");
            // Each line containing without is dropped; the default NUL occurs in no line of
            // Settings, so by default every line is kept.
            File.WriteAllLines(Path.Combine(folder, "settings.xml"), Settings.Split('\n').Where(line => !line.Contains(without)));
            return folder;
        }

        [Fact]
        public void StartUpMakesTheRibbonAndImportNeedsADocument()
        {
            using (Machine machine = new Machine())
            {
                machine.InstallSyveVex();
                // With no document open, Import is listed as not available and pressing it does
                // nothing, while Settings, which has a different availability class, still runs.
                string output = machine.Revit("--document none Import Settings");
                Assert.Contains("OnStartup SyveVex.PlugIn: Succeeded\nTab 'SyveVex'\nPanel 'CADClick' on tab 'SyveVex'\n"
                    + "  Button 'Settings': SyveVex.SettingsCommand, image 32x32, availability SyveVex.CommandAlwaysAvailable\n  ---\n"
                    + "  Button 'Library': SyveVex.BIMCADLibraryCommand, image 32x32, availability SyveVex.CommandAlwaysAvailable\n  ---\n"
                    + "  Button 'Import': SyveVex.CADClickCommand, image 32x32, availability SyveVex.CommandOnlyForDocumentAvailable\n", output);
                Assert.Contains("Press 'Import': not available\n", output);
                Assert.Contains("Press 'Settings': Succeeded", output);
                Assert.Contains("OnShutdown: Succeeded", output);
            }
        }

        [Fact]
        public void LibraryOpensTheAddressInTheRegisteredBrowser()
        {
            using (Machine machine = new Machine())
            {
                machine.InstallSyveVex();
                // With no https handler registered, the command shows a missing-browser dialog but
                // still returns Succeeded.
                Assert.Contains("Dialog '': Browser not found!\nPress 'Library': Succeeded", machine.Revit("Library"));

                string opened = Path.Combine(machine.Root, "opened.txt");
                string browser = Path.Combine(machine.Root, "browser.sh");
                File.WriteAllText(browser, "echo \"$1\" > " + opened + "\n");
                // Registers a shell script as the https open command; it writes its first argument
                // to opened.txt, and the loop waits up to 100 rounds of 100 ms for a trailing
                // newline so that the file is complete before it is read.
                machine.SetValues(@"HKEY_CURRENT_USER\SOFTWARE\Classes\https\shell\open\command", "", "/bin/sh " + browser + " %1");
                Assert.Contains("Press 'Library': Succeeded", machine.Revit("Library"));
                for (int i = 0; i < 100 && !(File.Exists(opened) && File.ReadAllText(opened).EndsWith("\n")); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal("https://www.example.com/cadclick/library\n", File.ReadAllText(opened));
            }
        }

        [Fact]
        public void SettingsAppliedWithOkAreUsedByTheNextImport()
        {
            using (Machine machine = new Machine())
            {
                string folder = communication(machine);
                File.WriteAllText(Path.Combine(machine.AddInDir, "Resources", "Metric Furniture.rft"), "Category: Furniture\n");
                // The answers go to dialogs in order: the first Settings dialog picks the Z axis
                // and cancels, the second picks the Furniture template, the X axis and 90 degrees
                // and confirms, and the Import name prompt takes OK.
                string output = machine.Revit("--answer \"rbZAxis=true;Cancel\" --answer \"cbTemplate=Furniture;rbXAxis=true;nudAngle=90;OK\" --answer OK Settings Settings Import");
                // The first dialog shows the defaults: the Y axis and 270 degrees.
                Assert.Contains("cbEnableRotation=True | rbXAxis=False | rbYAxis=True | rbZAxis=False | lblAngle=Angle (degrees): | nudAngle=270.0", output);
                Assert.Contains("cbTemplate=Generic Models of [", output);
                // Text after the first Settings press shows the second dialog still on the Y axis,
                // so Cancel kept nothing.
                Assert.Contains("rbXAxis=False | rbYAxis=True", output.Substring(output.IndexOf("Press 'Settings'")));
                Assert.Contains("Furniture", output.Substring(output.IndexOf("cbTemplate=Generic Models of [")));

                // The family takes its category from the template written above, and 90 degrees
                // becomes π/2, about 1.5707963267949 radians, about the X axis.
                string family = File.ReadAllText(Path.Combine(folder, "CC_Chair.rfa"));
                Assert.Contains("Category: Furniture\n", family);
                Assert.Contains("chair.dwg, rotated 1.5707963267949 rad about (1, 0, 0) through (0, 0, 0)\n", family);
                // The chosen template is copied into a Resources folder under AppData.
                Assert.True(File.Exists(Path.Combine(machine.AppData, "SyveVex", "CADClick", "2020", "Resources", "Metric Furniture.rft")));
            }
        }

        [Fact]
        public void ImportCreatesLoadsAndPlacesTheFamilyAndOffersToReuseAName()
        {
            using (Machine machine = new Machine())
            {
                string folder = communication(machine);
                // First Import: OK on the name prompt creates CC_Chair. Second: OK, then Yes
                // reuses it. Third: OK, then No asks again, and CC_Desk with OK creates a new
                // family.
                string output = machine.Revit("--answer OK --answer OK --answer Yes --answer OK --answer No --answer \"ebValue=CC_Desk;OK\" Import Import Import");
                Assert.Contains("Dialog 'CADClick': lblPrompt=Name of the family: | ebValue=CC_Chair", output);
                Assert.Contains("A family of this name exists already. Use it?", output);
                Assert.Contains("Family 'CC_Chair' (Generic Models)\nFamily 'CC_Desk' (Generic Models)\nPlacing 'CC_Chair'\nPlacing 'CC_Chair'\nPlacing 'CC_Desk'\n", output);

                // Internal values fill fixed fields, with description and itemNumber each used
                // twice, once under a name built from the vendor value; typed values follow by
                // label, and Height is absent because 'tall' is no number.
                string family = File.ReadAllText(Path.Combine(folder, "CC_Desk.rfa"));
                Assert.Contains("Family: CC_Desk\nCategory: Generic Models\nFamily parameter: Shared = 1\nFamily parameter: Always Vertical = 0\nType: CC_Desk\n"
                    + "  Manufacturer = Acme\n  Description = A chair\n  Type Comments = A chair\n  Model = A-100\n  Acme Artikel Nummer = A-100\n"
                    + "  URL = https://www.example.com/a100\n  Color = Red\n  Seats = 4\n  Weight = 12.5\n", family);
                // Default settings rotate by 270 degrees, 3π/2 or about 4.71238898038469 radians,
                // about the Y axis.
                Assert.Contains("chair.dwg, rotated 4.71238898038469 rad about (0, 1, 0) through (0, 0, 0)\n", family);
                // Only the last new family's file stays in the folder, and the progress marker is
                // gone.
                Assert.False(File.Exists(Path.Combine(folder, "CC_Chair.rfa")));
                Assert.False(File.Exists(Path.Combine(folder, "progress.tmp")));
                string complete = File.ReadAllText(Path.Combine(folder, "complete.xml"));
                // The invalid value becomes a remark, not a failure, so the status stays success.
                Assert.Contains("<RevitImport status=\"success\">", complete);
                Assert.Contains("id=\"InvalidParameter\" message=\"Parameter 'Height' has invalid double value: 'tall'!\"", complete);

                // The shared parameter file lies under a folder named after the vendor value, and
                // each typed parameter is listed with its type in capitals.
                string shared = File.ReadAllText(Path.Combine(machine.AppData, "Acme", "CADClick", "SharedParameters-v2.txt"));
                Assert.Contains("\tSeats\tINTEGER\t1\t1\n", shared);
                Assert.Contains("\tWeight\tNUMBER\t1\t1\n", shared);
                Assert.Contains("\tColor\tTEXT\t1\t1\n", shared);
            }
        }

        [Fact]
        public void ImportIsRefusedInAFamilyDocument()
        {
            using (Machine machine = new Machine())
            {
                string folder = communication(machine);
                // In a family document the command fails with a message and writes no
                // complete.xml.
                Assert.Contains("Press 'Import': Failed This command is not allowed in a family document.", machine.Revit("--document family Import"));
                Assert.False(File.Exists(Path.Combine(folder, "complete.xml")));
            }
        }

        /// <summary>
        /// Each case drops the line holding the given text: the vendor parameter, the Drawing entry
        /// or the Family entry.
        /// </summary>
        [Theory]
        [InlineData("name=\"vendor\"", "<Remark level=\"Error\" id=\"MissingVendor\" message=\"Parameter 'vendor' is required in the settings.xml!\" />")]
        [InlineData("<Drawing", "<Remark level=\"Error\" id=\"SettingsIncomplete\" message=\"Entry 'Drawing' missing in ")]
        [InlineData("<Family", "<Remark level=\"Error\" id=\"SettingsIncomplete\" message=\"Entry 'Family' missing in ")]
        public void ImportFailsWithRemarksWhenTheSettingsLackAnEntry(string without, string remark)
        {
            using (Machine machine = new Machine())
            {
                string folder = communication(machine, without);
                // A missing entry fails the command, and complete.xml reports it with status
                // failed; progress.tmp is removed on failure too.
                Assert.Contains("Press 'Import': Failed The family could not be created.", machine.Revit("Import"));
                string complete = File.ReadAllText(Path.Combine(folder, "complete.xml"));
                Assert.Contains("<RevitImport status=\"failed\">", complete);
                Assert.Contains(remark, complete);
                Assert.False(File.Exists(Path.Combine(folder, "progress.tmp")));
            }
        }
    }
}
