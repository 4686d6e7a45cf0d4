/*
 * Adds a large-image push button to a ribbon panel, using the command's class name both as the
 * button's name and as the class Revit runs; the image path is joined to assemblyPath().
 */
using Autodesk.Revit.UI;
using System.Drawing;
using System.IO;

namespace SyveVex
{
    public partial class PlugIn
    {
        private void addPushButton(RibbonPanel ribbonPanel, string text, string className, string imagePath, string assemblyName)
        {
            PushButtonData buttonData = new PushButtonData(className, text, assemblyName, className);
            // read through a stream: Image.FromFile does not take the backslashes of imagePath under Mono
            buttonData.LargeImage = Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(assemblyPath(), imagePath))));
            // Compared with FullName, so className must be the namespace-qualified name for this
            // branch to be taken.
            if (className == typeof(CADClickCommand).FullName)
            {
                buttonData.AvailabilityClassName = typeof(CommandOnlyForDocumentAvailable).FullName;
            }
            else
            {
                buttonData.AvailabilityClassName = typeof(CommandAlwaysAvailable).FullName;
            }
            ribbonPanel.AddItem(buttonData);
        }
    }
}
