/*
 * Defines two Revit external commands. The first works only in a project document: it builds a
 * family from XML inside one manual transaction, with a failure preprocessor attached. Unless the
 * user cancelled, it then starts interactive placement of the resulting symbol. The second only
 * opens a URL looked up in the translations.
 */
using System;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SyveVex {

    
    [Transaction(TransactionMode.Manual)]
    class CADClickCommand : IExternalCommand {

        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements) {

            Translations translations = PlugIn.Instance.Translations;

            UIApplication uiapp = revit.Application;
            Document doc = uiapp.ActiveUIDocument.Document;

            // Family documents are rejected before any transaction is opened.
            if (doc.IsFamilyDocument) {
                message = translations.get("BLC.Command not allowed in Family Document");
                return Result.Failed;
            }

            FamilyCreator creator = null;

            string categoryBrowserName = null;
            bool bCancelled = false;
            using  (Transaction tran = new Transaction(doc, "Load Marker Symbol")) {

                tran.Start();

                try  {
                    FailureHandlingOptions failOpt = tran.GetFailureHandlingOptions();
                    // The preprocessor is attached before createFromXml, so failures raised while
                    // the family is built are filtered when the transaction commits.
                    failOpt.SetFailuresPreprocessor(new ErrorHandler());
                    tran.SetFailureHandlingOptions(failOpt);

                    creator = new FamilyCreator(revit.Application);
                    categoryBrowserName = creator.createFromXml(doc, out bCancelled);
                 
                    tran.Commit();

                 } catch (Exception exc) {
                    // Any exception undoes the whole transaction and returns its message as the
                    // failure text.
                    tran.RollBack();
                    message = exc.Message;
                    return Result.Failed;
                 }
             }

            // A null category name counts as failure only when the user did not cancel. A
            // cancelled run falls through to Succeeded even though nothing was created.
            if (!bCancelled && categoryBrowserName == null) {
                message = translations.get("BLC.Family could not be created");
                return Result.Failed;
            }

            //if comamnd wasn't cancelled then start placement of element
            if (!bCancelled) {
                try {
                    // Placement starts after the transaction has been disposed. Its exceptions are
                    // swallowed, so the command still reports Succeeded.
                    uiapp.ActiveUIDocument.PromptForFamilyInstancePlacement(creator.getFamilySymbol(doc));
                } catch (Exception) {
                }
            }
            return Result.Succeeded;
        }


    }


    
    /// <summary>
    /// ReadOnly fits because the command never modifies the document.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    class BIMCADLibraryCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            Translations translations = PlugIn.Instance.Translations;
            RevitUtils.browseURL(translations.get("BCL.URL.BIMCADLibrary"));
            return Result.Succeeded;
        }
    }

}
