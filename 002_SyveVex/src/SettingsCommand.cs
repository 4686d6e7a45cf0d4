/*
 * Ribbon command that shows the application settings dialog modally and returns Succeeded however
 * the dialog is closed. It runs in read-only transaction mode.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SyveVex
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.ReadOnly)]
    class SettingsCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData revit, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            AppSettingDialog dialog = new AppSettingDialog(revit.Application);
            dialog.ShowDialog();

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
