/*
 * Runs one pass of the setup helper from the form's Load event. Command-line options are parsed
 * into fields, the XML configuration fills the lists of allowed products and actions, and
 * installed products are found by matching their product codes. Each installed product flagged for
 * installation then either gets every action applied to its INI file, with a temporary backup
 * restored if an action throws, or gets an add-in manifest written to or deleted from its
 * all-users add-in folder. The -u flag switches every step to removal. All messages go through
 * ShowMessage, which shows a dialog or, in system mode, appends to a log file beside the
 * executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Reflection;
using Autodesk.RevitAddIns;

namespace ModIni
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Win32 MessageBox style flags; ShowMessage ORs them into an OK-only, warning-icon,
        /// system-modal box.
        /// </summary>
        private const uint MB_OK = 0x00000000;
        private const uint MB_ICONWARNING = 0x00000030;
        private const uint MB_SYSTEMMODAL = 0x00001000;

        /// <summary>
        /// Set by -c; HandleArguments rejects an empty value, and HandleOption may replace a
        /// relative name with one resolved against the assembly folder.
        /// </summary>
        private string m_configFileName;
        private string m_path;
        /// <summary>
        /// Taken from the addin_name attribute of the Settings element and used as the manifest
        /// file name; it stays empty if the attribute is missing or empty.
        /// </summary>
        private string m_addinName;
        private List<Product> m_allowedProducts;
        private List<Action> m_actions;
        /// <summary>
        /// Maps placeholders to values and is handed to every action before it is triggered; only
        /// -p fills it, with the key $(TARGET_PATH).
        /// </summary>
        private Dictionary<string, string> m_variables;
        /// <summary>
        /// Set by -u; it selects Untrigger for INI actions and file deletion for add-in manifests.
        /// </summary>
        private bool m_uninstall;
        private bool m_quitWhenDone;
        /// <summary>
        /// Set by -s; ShowMessage then appends to the log file instead of showing dialogs.
        /// </summary>
        private bool m_systemMode;

        /// <summary>
        /// Filled by findInstalledProducts with every installed product the add-in utility reports,
        /// whether it matches an allowed product or not.
        /// </summary>
        private List<RevitProduct> m_installedRevitProducts;

        public MainForm()
        {
            m_configFileName = "";
            m_path = "";
            m_addinName = "";
            m_allowedProducts = new List<Product>();
            m_actions = new List<Action>();
            m_variables = new Dictionary<string, string>();
            m_uninstall = false;
            m_quitWhenDone = false;
            m_systemMode = false;
            InitializeComponent();
            // register xml types
            RegisterXmlTypes();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // If any option is invalid, ShowUsage has already reported it, so the form only
            // closes.
            bool allArgsCorrect = HandleArguments();
            if (!allArgsCorrect)
            {
                // close application
                Close();
                return;
            }

            // HandleArguments has already checked that the config file exists; both lists stay
            // empty if the file has no Settings element.
            ReadConfig();

            // The summary is built before ApplyVariablesToActions runs, so entries are shown with
            // placeholders such as $(TARGET_PATH) still in place.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Config File    = '{0}'\r\n", m_configFileName);
            sb.AppendFormat("Path           = '{0}'\r\n", m_path);
            sb.AppendFormat("Allowed Products:\r\n");

            for (int i = 0; i < m_allowedProducts.Count; i++)
            {
                sb.AppendFormat("  GUID[{0}]: '{1}'\r\n", i, m_allowedProducts[i].Guid);
            }

            for (int i = 0; i < m_actions.Count; i++)
            {
                Action action = m_actions[i];
                sb.AppendFormat("  Action[{0}]: '{1}'\r\n", i, action.Type);
                foreach (string key in action.Entries.Keys)
                {
                    sb.AppendFormat("    Entry: '{0}' -> '{1}'\r\n", key, action.Entries[key]);
                }
            }

            // find all installed products
            List<Product> installedProducts = findInstalledProducts(sb);

            // feedback
            this.ebOutput.Text = sb.ToString();

            // apply variables
            ApplyVariablesToActions();

            // continue processing?
            if (installedProducts.Count > 0)
            {
                // This runs only when at least one allowed product was found; TriggerAllActions
                // skips any of them whose InstallAddIn is false.
                TriggerAllActions(installedProducts);
            }
            else
            {
                StringBuilder message = new StringBuilder();
                message.AppendFormat("None of the following products is installed on this system:\r\n\r\n");
                foreach (Product product in m_allowedProducts)
                {
                    message.AppendFormat("    - '{0}'\r\n", product.Name);
                }
                message.AppendFormat("\r\nThe software might not work as expected.");
                // In system mode this warning goes to the log file instead, and no file is
                // changed.
                ShowMessage(message.ToString(), "Warning");
            }

            // perhaps close when done
            if (m_quitWhenDone)
            {
                // Without -q or -s the form stays open and shows the summary until the user closes
                // it.
                Close();
            }
        }

        /// <summary>
        /// start processing all actions on all products.
        /// </summary>
        /// <param name="installedProducts"></param>
        protected void TriggerAllActions(List<Product> installedProducts)
        {
            // Products whose InstallAddIn is false are skipped; a non-empty IniFilename selects
            // INI editing, otherwise an add-in manifest is written or removed.
            foreach (Product product in installedProducts)
            {
                if (product.InstallAddIn)
                {
                    if (!String.IsNullOrEmpty(product.IniFilename))
                    {
                        string targetFilename = product.FullIniFilename;

                        // A missing INI file is reported and that product is skipped; the loop
                        // goes on with the next product.
                        if (!File.Exists(targetFilename))
                        {
                            string message = string.Format("INI File '{0}' not found!", targetFilename);
                            // no ini file
                            ShowMessage(message, "Error in configuration");
                        }
                        else
                        {
                            // deal with all actions on the INI file. backup first.
                            string backupFilename = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(targetFilename));
                            // The backup is named after the INI file without its extension, e.g.
                            // C:\App\Product.ini is copied to <temp>\Product.bak, and it
                            // overwrites any earlier copy of that name.
                            backupFilename += ".bak";
                            File.Copy(targetFilename, backupFilename, true);
                            try
                            {
                                TriggerAllActions(product);
                            }
                            catch (Exception e)
                            {
                                // If any action throws, the INI file is overwritten with the
                                // backup taken before the first action ran.
                                ShowMessage(e.Message, "Exception");
                                // restore from backup
                                File.Copy(backupFilename, targetFilename, true);
                            }
                        }
                    }
                    else
                    {
                        TriggerAllAddinActions(product);
                    }
                }
            }
        }

        /// <summary>
        /// Handling for *.ini files, all actions are applied to the product's INI file
        /// </summary>
        /// <param name="product"></param>
        protected void TriggerAllActions(Product product)
        {
            // All actions share one wrapper and run in configuration order; with -u, each action's
            // Untrigger is called instead of Trigger, in the same order.
            IniWrapper wrapper = new IniWrapper(product.FullIniFilename);

            foreach (Action action in m_actions)
            {
                if (m_uninstall)
                {
                    action.Untrigger(wrapper);
                }
                else
                {
                    action.Trigger(wrapper);
                }
            }
        }

        /// <summary>
        /// Specialhandling for *.addin files, creating a RVT-Specific addin manifest
        /// </summary>
        /// <param name="product"></param>
        protected void TriggerAllAddinActions(Product product)
        {
            // addin specific actions only
            RevitAddInManifest manifest = new RevitAddInManifest();
            // On uninstall the manifest stays empty, because only the file deletion below is
            // needed.
            if (!m_uninstall)
            {
                foreach (Action action in m_actions)
                {
                    action.Trigger(manifest);
                }
            }

            List<RevitProduct> installedProducts = RevitProductUtility.GetAllInstalledRevitProducts();
            foreach (RevitProduct revitProduct in installedProducts)
            {
                if (product.matches(revitProduct.ProductCode))
                {
                    string filename = revitProduct.AllUsersAddInFolder;
                    // For example, addin_name 'Tools' gives <AllUsersAddInFolder>\Tools.addin.
                    filename = Path.Combine(filename, String.Format("{0}.addin", m_addinName));
                    if (m_uninstall)
                    {
                        // On uninstall a manifest that is already missing is not treated as an
                        // error.
                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }
                    }
                    else
                    {
                        // SaveAs writes every add-in entry that the actions added to the manifest.
                        manifest.SaveAs(filename);
                    }
                    // Only the first installed product with a matching code is handled; for
                    // example, when two installed versions match, only the one listed first gets a
                    // manifest.
                    break;
                }
            }
        }

        /// <summary>
        /// Initializes each action with the List of variables to be applied.
        /// </summary>
        protected void ApplyVariablesToActions()
        {
            foreach (Action action in m_actions)
            {
                // This must run before any Trigger or Untrigger so that entries containing
                // $(TARGET_PATH) carry the -p path; without -p the dictionary is empty.
                action.ApplyVariables(m_variables);
            }
        }

        /// <summary>
        /// Searches for installed ad all installed products. Returns a List of installed products that
        /// where selected by the user (via options)
        /// </summary>
        /// <param name="sb">a StringBuilder, that on return contains the Names and Versions of the installed Products</param>
        /// <returns></returns>
        protected List<Product> findInstalledProducts(StringBuilder sb)
        {
            List<Product> installedProducts = new List<Product>();

            // The result is cached in m_installedRevitProducts; each allowed product is then
            // compared with every installed one by product code.
            m_installedRevitProducts = RevitProductUtility.GetAllInstalledRevitProducts();
            foreach (Product product in m_allowedProducts)
            {
                foreach (RevitProduct installedRevitProduct in m_installedRevitProducts)
                {
                    if (product.matches(installedRevitProduct.ProductCode))
                    {
                        sb.AppendFormat("Install Location = {0}\r\n", installedRevitProduct.InstallLocation);
                        product.InstallPath = installedRevitProduct.InstallLocation;
                        // Only the first match is taken, as for the add-in manifest, so a product
                        // matching several installed entries is added once, with that location.
                        installedProducts.Add(product);
                        break;
                    }
                }
            }

            return installedProducts;
        }

        /// <summary>
        /// Searches in the registry for installed products using the Guid set in
        /// options. The uninstall key is looked up in
        /// SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{} first, then in
        /// SOFTWARE\Wow6432Node\.
        /// </summary>
        protected List<Product> findInstalledProductsInRegistry(StringBuilder sb)
        {
            List<Product> installedProducts = new List<Product>();

            foreach (Product product in m_allowedProducts)
            {
                // Products with a wildcard key are skipped, since the key path is built from the
                // literal Guid.
                if (!product.hasWildCardProductKey())
                {
                    // The native uninstall key is tried first; the Wow6432Node branch below holds
                    // the entries that 32-bit installers write on 64-bit Windows.
                    string keyName = string.Format("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{0}", product.Guid);
                    Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine;
                    regKey = regKey.OpenSubKey(keyName);
                    if (regKey != null)
                    {
                        object theValue = regKey.GetValue("InstallLocation");

                        sb.AppendFormat("Install Location = {0}\r\n", theValue);
                        product.InstallPath = Convert.ToString(theValue);
                        installedProducts.Add(product);
                        regKey.Close();
                    }
                    else
                    {
                        keyName = string.Format("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{0}", product.Guid);
                        regKey = Microsoft.Win32.Registry.LocalMachine;
                        regKey = regKey.OpenSubKey(keyName);
                        if (regKey != null)
                        {
                            object theValue = regKey.GetValue("InstallLocation");

                            sb.AppendFormat("Install Location = {0}\r\n", theValue);
                            product.InstallPath = Convert.ToString(theValue);
                            installedProducts.Add(product);
                            regKey.Close();
                        }
                    }
                }
            }

            return installedProducts;
        }

        private void ReadConfig()
        {
            // preferences
            if (File.Exists(m_configFileName))
            {
                // The return value is ignored; ReadConfigXML has already shown any read error.
                ReadConfigXML(m_configFileName);
            }
        }


        /// <summary>
        /// Reads the XML Config File.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns>true - Read succeeded. false - on error reading, any error message will be displayed</returns>
        protected bool ReadConfigXML(string filename)
        {
            bool retVal = false;
            XmlContext context = new XmlContext(filename);
            XmlReader reader = null;

            try
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // Comments are skipped so that they never reach the Products and Actions loops as
                // nodes.
                readerSettings.IgnoreComments = true;

                reader = XmlReader.Create(filename, readerSettings);

                // Only the first Settings element is read; if there is none, the method returns
                // false and both lists stay as they were.
                if (reader.ReadToFollowing("Settings"))
                {
                    string addinName = reader.GetAttribute("addin_name");
                    if (!String.IsNullOrEmpty(addinName))
                    {
                        m_addinName = addinName;
                    }

                    do
                    {
                        // MoveToContent skips whitespace and processing instructions so the checks
                        // below see elements; the loop ends at </Settings> or at the end of the
                        // file.
                        reader.MoveToContent();
                        if (reader.NodeType == XmlNodeType.EndElement
                            && reader.Name == "Settings")
                        {
                            break;
                        }

                        // ReadProducts and ReadActions return with the reader on their closing
                        // tag, and the Read in the loop condition then steps past it.
                        if (reader.IsStartElement("Products"))
                        {
                            ReadProducts(context, reader);
                        }
                        else if (reader.IsStartElement("Actions"))
                        {
                            ReadActions(context, reader);
                        }
                    }
                    while (reader.Read());

                    retVal = true;
                }
            }
            catch (Exception e)
            {
                // Through ShowMessage, so in system mode the error goes to the log file.
                ShowMessage(e.Message, "Error in configuration");
                retVal = false;
            }
            finally
            {
                if (reader != null)
                {
                    // Closing in finally releases the file handle after an exception as well.
                    reader.Close();
                }
            }

            return retVal;
        }

        protected void ReadProducts(XmlContext context, XmlReader reader)
        {
            // product section found
            m_allowedProducts.Clear();

            // The list was cleared first, so a second Products section replaces the first instead
            // of adding to it; each Product element up to </Products> is read, other nodes are
            // passed over and null results are dropped.
            while (reader.Read())
            {
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.EndElement
                    && reader.Name == "Products")
                {
                    break;
                }

                if (reader.IsStartElement("Product"))
                {
                    // The cast throws InvalidCastException if readObject returns another type;
                    // ReadConfigXML catches and reports it.
                    Product product = (Product)Object.readObject(context, reader);
                    if (product != null)
                    {
                        m_allowedProducts.Add(product);
                    }
                }
            }
        }

        protected void ReadActions(XmlContext context, XmlReader reader)
        {
            // action section found
            m_actions.Clear();

            // This follows the same pattern as ReadProducts: the list is cleared, then each Action
            // element up to </Actions> is added in document order, which is the order the actions
            // later run in.
            while (reader.Read())
            {
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.EndElement
                    && reader.Name == "Actions")
                {
                    break;
                }

                if (reader.IsStartElement("Action"))
                {
                    Action action = (Action)Object.readObject(context, reader);
                    if (action != null)
                    {
                        m_actions.Add(action);
                    }
                }
            }
        }

        private void RegisterXmlTypes()
        {
            // Pairs the element names with full type names; it runs in the constructor, so the
            // pairs are in place before ReadConfig passes Product and Action elements to
            // Object.readObject.
            Object.RegisterType("Product", typeof(Product).FullName);
            Object.RegisterType("Action", typeof(Action).FullName);
        }

        private bool HandleArguments()
        {
            bool allArgumentsValid = true;
            // Element 0 is the executable path, so parsing starts at 1; the loop stops at the
            // first invalid argument.
            string[] args = Environment.GetCommandLineArgs();
            int n = args.GetLength(0);

            for (int i = 1; allArgumentsValid && i < n; i++)
            {
                string arg = args[i];
                if (arg.StartsWith("-") || arg.StartsWith("/"))
                {
                    // HandleOption moves i past an option's value; for -c cfg.xml -u it moves i
                    // from 1 to 2, and the loop then steps to 3 for -u.
                    allArgumentsValid = HandleOption(arg, args, ref i);
                }
                else
                {
                    ShowUsage(string.Format("Invalid Argument '{0}'", arg));
                    allArgumentsValid = false;
                }
            }

            // sanity check
            if (allArgumentsValid && string.IsNullOrEmpty(m_configFileName))
            {
                // -c is the only required option.
                ShowUsage("Configuration File must be specified");
                allArgumentsValid = false;
            }

            return allArgumentsValid;
        }

        private bool HandleOption(string arg, string[] args, ref int index)
        {
            bool valid = true;

            // Only the first character is dropped and the rest is compared whole, so -C and /c are
            // the same option but -cfg is rejected.
            string theOption = arg.Substring(1).ToLowerInvariant();
            if (theOption == "c")
            {
                // config file
                if (args.GetLength(0) > index + 1)
                {
                    index++;

                    this.m_configFileName = args[index];

                    // A relative name that is not found from the current directory is tried again
                    // against the assembly's folder, e.g. cfg.xml becomes <assembly
                    // folder>\cfg.xml.
                    if (!File.Exists(this.m_configFileName)
                        && !Path.IsPathRooted(this.m_configFileName))
                    {
                        // append the current directory (of the assembly) and try again
                        string assemblyPath = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
                        string combinedPath = Path.Combine(assemblyPath, m_configFileName);
                        if (File.Exists(combinedPath))
                        {
                            m_configFileName = combinedPath;
                        }
                    }

                    if (!File.Exists(this.m_configFileName))
                    {
                        ShowUsage(string.Format("Configuration File '{0}' not found!", this.m_configFileName));
                        valid = false;
                    }

                }
            }
            else if (theOption == "u")
            {
                m_uninstall = true;
            }
            else if (theOption == "q")
            {
                m_quitWhenDone = true;
            }
            else if (theOption == "s")
            {
                // System mode implies -q, so the form never stays open waiting for the user.
                m_systemMode = true;
                m_quitWhenDone = true;
            }
            else if (theOption == "p")
            {
                // path
                if (args.GetLength(0) > index + 1)
                {
                    index++;
                    m_path = args[index];
                    // One quote is removed from each end; a trailing quote can remain because a
                    // backslash before a quote escapes it in Windows argument splitting, so
                    // "C:\Target\" arrives as C:\Target" and ends up as C:\Target.
                    if (m_path.StartsWith("\""))
                    {
                        m_path = m_path.Substring(1);
                    }
                    if (m_path.EndsWith("\""))
                    {
                        m_path = m_path.Substring(0, m_path.Length - 1);
                    }

                    // The same assembly-folder fallback as for -c, applied to directories.
                    if (!Directory.Exists(m_path)
                        && !Path.IsPathRooted(m_path))
                    {
                        // try appending current directory
                        string assemblyPath = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
                        string combinedPath = Path.Combine(assemblyPath, m_path);
                        if (Directory.Exists(combinedPath))
                        {
                            m_path = combinedPath;
                        }
                    }

                    if (!Directory.Exists(this.m_path))
                    {
                        ShowUsage(string.Format("Path '{0}' not found!", this.m_path));
                        valid = false;
                    }
                    else
                    {
                        // Dictionary.Add throws ArgumentException if the key already exists, so -p
                        // can be given only once per run.
                        m_variables.Add("$(TARGET_PATH)", m_path);
                    }
                }
            }
            else
            {
                // invalid option
                valid = false;
                ShowUsage(string.Format("Invalid Option '{0}'", arg));
            }

            return valid;
        }

        private void ShowUsage(string message)
        {
            // The program name in the usage line is the assembly's file name without its
            // extension.
            string appname = Path.GetFileNameWithoutExtension(typeof(MainForm).Assembly.Location);

            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Error: {0}\r\n", message);
            sb.AppendFormat("\r\n");
            sb.AppendFormat("Usage: {0} -c <config_file> [-u] [-q] [-s] [-p <path>]\r\n", appname);

            sb.AppendFormat("\r\n");
            sb.AppendFormat("Options:\r\n");
            sb.AppendFormat("  -c : configuration file (XML Format)\r\n");
            sb.AppendFormat("  -u : uninstall, removes the entries defined in the configuration\r\n");
            sb.AppendFormat("  -q : Quit when done (without this a dialog needs to be confirmed)\r\n");
            sb.AppendFormat("  -p : pass target path, that replaces variable $(TARGET_PATH) in the XML configuration\r\n");
            sb.AppendFormat("  -s : System Mode, no Dialogs will be shown (forces -q too), errors in log file\r\n");
            
            sb.AppendFormat("\r\n");
            sb.AppendFormat("Copyright 2012 by Example Corp\r\n");

            // Through ShowMessage this goes to the log under -s, but only for errors found after
            // -s itself was parsed, because options are handled from left to right.
            ShowMessage(sb.ToString(), "Error in arguments");
        }

        private void ShowMessage(string message, string caption)
        {
            if (!m_systemMode)
            {
                // Passing 0u as the owner window gives a box with no parent form.
                MessageBoxAPI.Show(0u, message, caption, MB_ICONWARNING | MB_SYSTEMMODAL | MB_OK);
            }
            else
            {
                string myFolder = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
                string myName = Path.GetFileNameWithoutExtension(typeof(MainForm).Assembly.Location);
                // The log sits beside the assembly, e.g. C:\Tools\Setup.exe logs to
                // C:\Tools\Setup-error.log; each entry is appended as a time-and-caption line
                // followed by the message.
                string logfile = Path.Combine(myFolder, myName) + "-error.log";

                if (ensureDirectoryExists(logfile))
                {
                    try
                    {
                        // Write failures are swallowed, so in system mode a message that cannot be
                        // logged is lost.
                        using (StreamWriter sw = File.AppendText(logfile))
                        {
                            sw.WriteLine("{0}: {1}", DateTime.Now.ToLongTimeString(), caption);
                            sw.WriteLine("{0}", message);
                            sw.Flush();
                            sw.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // nothing done here, we're running in system mode after all
                    }

                }
            }
        }

        public static bool ensureDirectoryExists(string filename)
        {
            // Creates the folder of the given file path if needed and returns whether it now
            // exists; the file itself is not created.
            string dirname = Path.GetDirectoryName(filename);
            if (!Directory.Exists(dirname))
            {
                Directory.CreateDirectory(dirname);
            }
            return Directory.Exists(dirname);
        }
    }
}
