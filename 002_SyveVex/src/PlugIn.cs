/*
 * Revit entry point for the add-in. OnStartup stores the instance in a static field and builds the
 * translation table, the application settings and the family template cache. It then creates a
 * ribbon tab, a panel and three push buttons whose labels come from the translations. Other code
 * reaches these shared objects through PlugIn.Instance, so they are usable only after OnStartup
 * has run. The two availability classes decide when a command may run: one allows it at any time,
 * the other only while a document is open in the UI.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Reflection;

namespace SyveVex
{
    public partial class PlugIn : IExternalApplication
    {
        #region Members
        /// <summary>
        /// Assigned in OnStartup; it stays null until Revit has loaded the add-in.
        /// </summary>
        private static PlugIn s_instance;
        private Translations m_translations;
        private AppSettings m_appSettings;
        private FamilyTemplateCache m_familyTemplateCache;
        #endregion

        #region Properties
        public static PlugIn Instance
        {
            get { return s_instance; }
        }

        public Translations Translations
        {
            get { return m_translations; }
        }

        public AppSettings AppSettings
        {
            get { return m_appSettings; }
        }

        public FamilyTemplateCache FamilyTemplateCache
        {
            get { return m_familyTemplateCache; }
        }
        #endregion

        #region IExternalApplication implementation

        public Result OnStartup(UIControlledApplication application)
        {
            s_instance = this;
            // Translations are built first because the ribbon labels below, configurationPath and
            // Settings.readFamily all read from them.
            m_translations = new Translations(assemblyPath());
            m_appSettings = new AppSettings();
            m_familyTemplateCache = new FamilyTemplateCache(application.ControlledApplication);

            string tabName = m_translations.get("BCL.Ribbon.TabName");
            string panelName = m_translations.get("BCL.Ribbon.PanelName");
            string buttonSettings = m_translations.get("BCL.Ribbon.ButtonSettings");
            string buttonImport = m_translations.get("BCL.Ribbon.ButtonImport");
            string buttonLibrary = m_translations.get("BCL.Ribbon.ButtonLibrary");

            try
            {
                // Swallowing the exception lets the panel be added to the tab of the same name
                // that already exists.
                application.CreateRibbonTab(tabName);
            }
            // Error is signaled if the Ribbon Tab already exists
            catch (Autodesk.Revit.Exceptions.ArgumentException) { }

            RibbonPanel ribbonPanel = application.CreateRibbonPanel(tabName, panelName);
            // Each button names its command class by full type name together with this assembly's
            // location. Image paths are relative Resources entries.
            string assemblyName = Assembly.GetAssembly(typeof(PlugIn)).Location;
            addPushButton(ribbonPanel, buttonSettings, typeof(SettingsCommand).FullName, "Resources\\Settings.png", assemblyName);
            ribbonPanel.AddSeparator();

            addPushButton(ribbonPanel, buttonLibrary, typeof(BIMCADLibraryCommand).FullName, "Resources\\CADClickLibraryButton.png", assemblyName);
            ribbonPanel.AddSeparator();

            addPushButton(ribbonPanel, buttonImport, typeof(CADClickCommand).FullName, "Resources\\CADClickButton.png", assemblyName);
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
        #endregion

        #region Public API
        public static string assemblyPath()
        {
            // Dynamically retrieve the location of the executing assembly to enable unit tests.
            return Path.GetDirectoryName(typeof(PlugIn).Assembly.Location);
        }

        public static string appDataPath()
        {
            return Environment.GetEnvironmentVariable("APPDATA");
        }

        public string configurationPath()
        {
            string tabName = m_translations.get("BCL.Ribbon.TabName");
            // The result has the form %APPDATA%\<tab name>\CADClick, so the folder follows the
            // translated tab label; for example, a tab named "Tools" gives
            // %APPDATA%\Tools\CADClick.
            return Path.Combine(Path.Combine(appDataPath(), tabName), "CADClick");
        }

        public string getVersion()
        {
            // The version is read from the assembly file on disk through its path rather than
            // taken from the loaded Assembly object.
            return AssemblyName.GetAssemblyName(Assembly.GetExecutingAssembly().Location).Version.ToString();
        }

        public void showMessage(string title, string message)
        {
            // The dialog caption is the translated application name. The title argument becomes
            // the main instruction.
            TaskDialog dialog = new TaskDialog(m_translations.get("BCL.ApplicationName"));
            dialog.MainInstruction = title;
            dialog.MainContent = message;
            dialog.Show();
        }
        #endregion
    }

    public class CommandAlwaysAvailable : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }

    public class CommandOnlyForDocumentAvailable : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Enables the command only while a document is active in the Revit UI.
            return applicationData.ActiveUIDocument != null;
        }
    }
}
