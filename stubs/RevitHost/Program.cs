/*
 * Stand-in for Revit itself, the host program of add-ins: it does Revit's part and no more. It
 * loads the applications named in the .addin manifests of the first registered Revit product's
 * all-users add-in folder and calls their OnStartup, prints the ribbon, presses the buttons named
 * on the command line in an open project document (or a family document, or none) after checking
 * each button's availability class, prints each command's result, the project's families and the
 * types placed, and calls OnShutdown.
 *
 *   mono RevitHost.exe [--document project|family|none] [--answer ANSWER]... [BUTTON]...
 *
 * Each dialog that a command shows is printed and closed with the next answer (Cancel when there
 * is none left): a DialogResult such as OK or Yes, after control=value settings separated by ';'
 * (a check box or radio button takes true or false, a combo box an item's text, a number field
 * a number, others their text).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.RevitAddIns;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace RevitHost
{
    static class Program
    {
        const string VersionNumber = "2020";

        static Queue<string> s_answers = new Queue<string>();
        static Form s_answered;

        [STAThread]
        static int Main(string[] args)
        {
            string documentKind = "project";
            List<string> buttons = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--document")
                    documentKind = args[++i];
                else if (args[i] == "--answer")
                    s_answers.Enqueue(args[++i]);
                else
                    buttons.Add(args[i]);
            }

            RevitProduct product = RevitProductUtility.GetAllInstalledRevitProducts().FirstOrDefault(p => p.AllUsersAddInFolder != null);
            if (product == null)
            {
                Console.WriteLine("No Revit product is registered.");
                return 1;
            }

            UIControlledApplication controlled = new UIControlledApplication(new ControlledApplication(VersionNumber));
            List<IExternalApplication> applications = new List<IExternalApplication>();
            // Revit also loads manifests from the current user's add-in folder; this host reads
            // only the all-users folder of the first product that names one.
            foreach (string manifest in Directory.GetFiles(product.AllUsersAddInFolder, "*.addin"))
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(manifest);
                // Only Application entries are loaded; Revit also loads Command entries and lists
                // them under External Tools, which this host leaves out.
                foreach (XmlElement addIn in xml.SelectNodes("/RevitAddIns/AddIn[@Type='Application']"))
                {
                    string assembly = addIn["Assembly"].InnerText.Replace('\\', Path.DirectorySeparatorChar);
                    IExternalApplication application = (IExternalApplication)Assembly.LoadFrom(assembly).CreateInstance(addIn["FullClassName"].InnerText);
                    Console.WriteLine("OnStartup {0}: {1}", addIn["FullClassName"].InnerText, application.OnStartup(controlled));
                    applications.Add(application);
                }
            }
            printRibbon(controlled);

            Application revit = new Application(VersionNumber);
            UIApplication uiApplication = new UIApplication(revit);
            if (documentKind != "none")
            {
                uiApplication.ActiveUIDocument = new UIDocument(new Document(revit, documentKind == "family"));
            }

            Timer timer = new Timer { Interval = 200 };
            timer.Tick += answerDialog;
            timer.Start();
            foreach (string button in buttons)
            {
                press(uiApplication, controlled, button);
            }
            timer.Stop();

            if (uiApplication.ActiveUIDocument != null)
            {
                foreach (Family family in new FilteredElementCollector(uiApplication.ActiveUIDocument.Document).OfClass(typeof(Family)))
                {
                    Console.WriteLine("Family '{0}' ({1})", family.Name, family.FamilyCategory.Name);
                }
                foreach (string type in uiApplication.ActiveUIDocument.PlacedTypes)
                {
                    Console.WriteLine("Placing '{0}'", type);
                }
            }
            foreach (IExternalApplication application in applications)
            {
                Console.WriteLine("OnShutdown: {0}", application.OnShutdown(controlled));
            }
            return 0;
        }

        static void printRibbon(UIControlledApplication controlled)
        {
            foreach (string tab in controlled.Tabs)
            {
                Console.WriteLine("Tab '{0}'", tab);
            }
            foreach (RibbonPanel panel in controlled.Panels)
            {
                Console.WriteLine("Panel '{0}' on tab '{1}'", panel.Name, panel.Tab);
                foreach (RibbonItem item in panel.Items)
                {
                    if (item == null)
                    {
                        Console.WriteLine("  ---");
                        continue;
                    }
                    PushButtonData data = item.Data;
                    Console.WriteLine("  Button '{0}': {1}, image {2}x{3}, availability {4}", data.Text, data.ClassName,
                        data.LargeImage == null ? 0 : data.LargeImage.Width, data.LargeImage == null ? 0 : data.LargeImage.Height, data.AvailabilityClassName);
                }
            }
        }

        static void press(UIApplication uiApplication, UIControlledApplication controlled, string text)
        {
            PushButtonData data = controlled.Panels.SelectMany(panel => panel.Items).Where(item => item != null).Select(item => item.Data).FirstOrDefault(d => d.Text == text);
            if (data == null)
            {
                Console.WriteLine("Press '{0}': no such button", text);
                return;
            }
            Assembly assembly = Assembly.LoadFrom(data.AssemblyName);
            if (data.AvailabilityClassName != null)
            {
                IExternalCommandAvailability availability = (IExternalCommandAvailability)assembly.CreateInstance(data.AvailabilityClassName);
                // Revit passes the categories of the current selection; this host always passes an
                // empty set, so an availability class sees nothing selected.
                if (!availability.IsCommandAvailable(uiApplication, new CategorySet()))
                {
                    Console.WriteLine("Press '{0}': not available", text);
                    return;
                }
            }
            IExternalCommand command = (IExternalCommand)assembly.CreateInstance(data.ClassName);
            string message = "";
            // Revit passes an element set that a failing command may fill for highlighting and
            // shows the message on failure; here the set is empty and the message is only printed.
            Result result = command.Execute(new ExternalCommandData { Application = uiApplication }, ref message, new ElementSet());
            Console.WriteLine("Press '{0}': {1} {2}", text, result, message);
        }

        static string describe(Control control)
        {
            if (control is CheckBox)
                return control.Name + "=" + ((CheckBox)control).Checked;
            if (control is RadioButton)
                return control.Name + "=" + ((RadioButton)control).Checked;
            if (control is ComboBox)
                return control.Name + "=" + control.Text + " of [" + string.Join(", ", ((ComboBox)control).Items.Cast<object>()) + "]";
            return control.Name + "=" + control.Text;
        }

        static void answerDialog(object sender, EventArgs e)
        {
            Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && f != s_answered);
            if (form == null)
            {
                return;
            }
            s_answered = form;
            // Mono's message box keeps its text in this field
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            Console.WriteLine("Dialog '{0}': {1}", form.Text, text != null ? text.GetValue(form) : string.Join(" | ", form.Controls.Cast<Control>().Select(describe)));

            string answer = s_answers.Count > 0 ? s_answers.Dequeue() : "Cancel";
            foreach (string part in answer.Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals < 0)
                {
                    // a button of that result is clicked, so that its handler runs
                    DialogResult result = (DialogResult)Enum.Parse(typeof(DialogResult), part);
                    Button button = form.Controls.OfType<Button>().FirstOrDefault(b => b.DialogResult == result);
                    if (button != null)
                        button.PerformClick();
                    else
                        form.DialogResult = result;
                    continue;
                }
                Control control = form.Controls.Find(part.Substring(0, equals), true)[0];
                string value = part.Substring(equals + 1);
                if (control is CheckBox)
                    ((CheckBox)control).Checked = bool.Parse(value);
                else if (control is RadioButton)
                    ((RadioButton)control).Checked = bool.Parse(value);
                else if (control is NumericUpDown)
                    ((NumericUpDown)control).Value = decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                else if (control is ComboBox)
                    ((ComboBox)control).SelectedIndex = ((ComboBox)control).FindStringExact(value);
                else
                    control.Text = value;
            }
        }
    }
}
