/*
 * Stand-in for Revit's UI API (see Application.cs): applications, documents, commands, the ribbon
 * and TaskDialog, which writes to the console. Where Revit takes a WPF ImageSource (a button's
 * image) this takes a System.Drawing.Image, since WPF does not run under Mono.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public class ExternalCommandData
    {
        public UIApplication Application;
    }

    public class UIApplication
    {
        public Application Application;
        public UIDocument ActiveUIDocument;

        public UIApplication(Application application)
        {
            Application = application;
        }
    }

    public class UIDocument
    {
        public Document Document;
        public List<string> PlacedTypes = new List<string>();

        public UIDocument(Document document)
        {
            Document = document;
        }

        /// <summary>
        /// Revit lets the user place instances of the type in the view; this stub only appends the
        /// type's name to PlacedTypes.
        /// </summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            if (familySymbol == null)
            {
                throw new ArgumentNullException("familySymbol");
            }
            PlacedTypes.Add(familySymbol.Name);
        }
    }

    public class UIControlledApplication
    {
        public ControlledApplication ControlledApplication;
        public List<string> Tabs = new List<string>();
        public List<RibbonPanel> Panels = new List<RibbonPanel>();

        public UIControlledApplication(ControlledApplication application)
        {
            ControlledApplication = application;
        }

        public void CreateRibbonTab(string tabName)
        {
            if (Tabs.Contains(tabName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException(string.Format("The tab '{0}' already exists.", tabName));
            }
            Tabs.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            RibbonPanel panel = new RibbonPanel { Tab = tabName, Name = panelName };
            Panels.Add(panel);
            return panel;
        }
    }

    public class RibbonItemData
    {
        public string Name;
    }

    public class PushButtonData : RibbonItemData
    {
        public string Text, AssemblyName, ClassName, AvailabilityClassName, ToolTip;
        public Image Image, LargeImage;

        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }
    }

    public class RibbonItem
    {
        public PushButtonData Data;
    }

    public class PushButton : RibbonItem { }

    public class RibbonPanel
    {
        public string Tab, Name;
        /// <summary>
        /// The buttons in order; a separator is a null item.
        /// </summary>
        public List<RibbonItem> Items = new List<RibbonItem>();

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Revit also accepts other kinds of item data here; this stub casts every one to
            // PushButtonData, so any other kind throws InvalidCastException.
            RibbonItem item = new PushButton { Data = (PushButtonData)itemData };
            Items.Add(item);
            return item;
        }

        public void AddSeparator()
        {
            Items.Add(null);
        }
    }

    public enum TaskDialogResult { None, Ok, Cancel }

    public class TaskDialog
    {
        public string Title, MainInstruction, MainContent;

        public TaskDialog(string title)
        {
            Title = title;
        }

        /// <summary>
        /// Revit shows a modal dialog and returns the button the user chose; this stub prints the
        /// text to the console and always returns Ok.
        /// </summary>
        public TaskDialogResult Show()
        {
            Console.WriteLine("TaskDialog '{0}': {1}{2}", Title, MainInstruction, MainContent == null ? "" : " / " + MainContent);
            return TaskDialogResult.Ok;
        }

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }
}
