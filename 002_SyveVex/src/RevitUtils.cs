/*
 * Static helpers over the Revit API and the Windows registry. They map the add-in's own parameter
 * type enum to Revit's, create and check shared parameter definitions, save a document, create an
 * oriented isometric 3D view and open a URL in the default browser. For the browser, browseURL
 * calls getDefaultBrowserWithArgument, which finds the scheme's handler command in the registry,
 * and GetTempPath, which reads TMP and TEMP through GetEnvVarFromRegistry so the started browser
 * gets those values. Several failures come back as false or null instead of exceptions.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Media;
using Color = Autodesk.Revit.DB.Color;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;
using View = Autodesk.Revit.DB.View;

namespace SyveVex
{
    public class RevitUtils
    {
        // further numeric type that is accepted as a match for numbers
        private const Autodesk.Revit.DB.ParameterType AlternativeNumberType = (Autodesk.Revit.DB.ParameterType)99;

        public static Element getElement(Document document, ElementId id)
        {
            return document.GetElement(id);
        }

        public enum ParameterType
        {
            Text,
            Integer,
            Number
        }

        /// <summary>
        /// Maps the three add-in values one to one. The throw is reached only by a value outside
        /// the enum, for example an integer cast to ParameterType.
        /// </summary>
        private static Autodesk.Revit.DB.ParameterType getParameterType(ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Text:
                    return Autodesk.Revit.DB.ParameterType.Text;
                case ParameterType.Integer:
                    return Autodesk.Revit.DB.ParameterType.Integer;
                case ParameterType.Number:
                    return Autodesk.Revit.DB.ParameterType.Number;
            }
            throw new System.InvalidOperationException($"Unsupported parameter type '{type.ToString()}'!");
        }

        public static Definition createDefinition(DefinitionGroup group, string name, ParameterType type, bool visible)
        {
            Autodesk.Revit.DB.ParameterType paramType = getParameterType(type);
            // The new definition takes its name, Revit parameter type and visibility from these
            // options, and Create adds it to the group's shared parameter file.
            ExternalDefinitionCreationOptions definitionCreationOptions = new ExternalDefinitionCreationOptions(name, paramType);
            definitionCreationOptions.Visible = visible;
            return group.Definitions.Create(definitionCreationOptions);
        }

        public static bool definitionMatchesType(Definition definition, ParameterType type)
        {
            Autodesk.Revit.DB.ParameterType paramType = getParameterType(type);
            return definition.ParameterType == paramType;
        }

        /// <summary>
        /// Overload resolution goes by the argument's compile-time type, so a caller holding a
        /// Definition variable gets the stricter overload above even when the object is an
        /// ExternalDefinition. Here a Number request also accepts AlternativeNumberType, while Text
        /// and Integer need an exact match.
        /// </summary>
        public static bool definitionMatchesType(ExternalDefinition externalDef, ParameterType type)
        {
            Autodesk.Revit.DB.ParameterType paramType = getParameterType(type);
            bool res = externalDef.ParameterType == paramType;
            if (type == ParameterType.Number)
            {
                // some numeric types match - both are legitimate ;-)
                res = res || externalDef.ParameterType == AlternativeNumberType;
            }
            return res;
        }

        public static bool saveDocumentAs(Document document, string filename, bool overwriteExisting)
        {
            bool result = false;
            // Only Revit's ApplicationException is turned into false; any other exception raised
            // by SaveAs propagates to the caller.
            try
            {
                SaveAsOptions saveOptions = new SaveAsOptions();
                saveOptions.OverwriteExistingFile = overwriteExisting;
                document.SaveAs(filename, saveOptions);
                result = true;
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException)
            {
                // attempt to suppress the exception raised by SaveAs
                result = false;
            }
            return result;
        }

        public static View create3DView(Document document, XYZ direction)
        {
            View result = null;
            try
            {
                // The first ViewFamilyType of the 3D family is used. If there is none, the id
                // stays -1 and CreateIsometric gets an invalid id; any exception it raises ends in
                // the null return below.
                IList<Element> vftList = new FilteredElementCollector(document).OfClass(typeof(ViewFamilyType)).ToElements();
                ElementId viewFamilID = new ElementId(-1);
                foreach (ViewFamilyType vft in vftList)
                {
                    if (vft.ViewFamily == ViewFamily.ThreeDimensional)
                    {
                        viewFamilID = vft.Id;
                        break;
                    }
                }

                result = View3D.CreateIsometric(document, viewFamilID);

                // direction points towards the viewer; up is the vertical seen from there, or Y when looking along Z
                XYZ forward = direction.Normalize().Negate();
                // Example: direction (1,1,1) gives forward (-1,-1,-1)/√3. Crossing with Z gives
                // (-1,1,0)/√3, and crossing that with forward gives up along (-1,-1,2), which
                // tilts toward +Z. Direction (0,0,1) makes the first cross product zero, hence the
                // BasisY fallback.
                XYZ up = forward.CrossProduct(XYZ.BasisZ).CrossProduct(forward);
                // The eye sits 5 units from the origin on the viewer's side: the normalized
                // direction times 5, about (2.89, 2.89, 2.89) for (1,1,1).
                ViewOrientation3D viewOrientation = new ViewOrientation3D(forward.Negate().Multiply(5), up.IsZeroLength() ? XYZ.BasisY : up.Normalize(), forward);
                ((View3D)result).SetOrientation(viewOrientation);
            }
            catch (System.Exception)
            {
                // Any exception while creating, casting or orienting the view becomes a null
                // result.
                result = null;
            }

            return result;

        }

        public static View create2DView(Document document)
        {
            return null;
        }

        /* properly return TEMP directory
         */
        public static string GetTempPath()
        {
            // Reads the values stored in the registry, not this process's environment block.
            // User-level TMP is tried, then user-level TEMP, and only then are machine-wide values
            // allowed for TMP and then TEMP. The result can be empty when nothing is found.
            string path = GetEnvVarFromRegistry("TMP", true);

            if (string.IsNullOrEmpty(path))
                path = GetEnvVarFromRegistry("TEMP", true);

            if (string.IsNullOrEmpty(path))
                path = GetEnvVarFromRegistry("TMP", false);

            if (string.IsNullOrEmpty(path))
                path = GetEnvVarFromRegistry("TEMP", false);

            return path;
        }



        /* start the default browser with the given URL
         * https://stackoverflow.com/a/3762594
         * https://stackoverflow.com/questions/14967630/how-to-launch-default-browser-with-arguments-from-another-app
         */
        public static void browseURL(string urlPath)
        {
            string path = GetTempPath();

            string fileName;
            string arguments;

            if (getDefaultBrowserWithArgument(urlPath, out fileName, out arguments))
            {
                // The temp path is set explicitly in the child's environment. .NET applies
                // EnvironmentVariables only when UseShellExecute is false.
                var psi = new ProcessStartInfo()
                {
                    EnvironmentVariables =
                    {
                        ["TMP"] = path,
                        ["TEMP"] = path
                    },
                    UseShellExecute = false,
                    FileName = fileName,
                    Arguments = arguments
                };
                Process.Start(psi);
            }
            else
            {
                // Reached when no handler command is registered for the scheme or its executable
                // does not exist on disk.
                MessageBox.Show("Browser not found!");
            }
        }

        private static bool getDefaultBrowserWithArgument(string pathOrUrl, out string defaultBrowser, out string argument)
        {
            defaultBrowser = null;
            argument = null;

            // remove whitespaces, remove "
            pathOrUrl = pathOrUrl.Trim().Trim('\"').Trim();

            // get schema from string, default to http
            var schema = Uri.UriSchemeHttp;
            if (Regex.IsMatch(pathOrUrl, "^[a-z]+" + Regex.Escape(Uri.SchemeDelimiter), RegexOptions.IgnoreCase))
            {
                var index = pathOrUrl.IndexOf(Uri.SchemeDelimiter, StringComparison.Ordinal);
                if (index > -1)
                    schema = pathOrUrl.Substring(0, index).ToLowerInvariant();
            }

            string browserPath = null;

            // First try getting the default browser from the current-user registry
            using (var progIdKey = Registry.CurrentUser.OpenSubKey(
              @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\" + schema + @"\UserChoice"))
            {
                // When a UserChoice ProgId is set for the scheme, it replaces the scheme as the
                // class key name for the command lookups below. Otherwise the scheme name itself
                // is used as the class key.
                if (progIdKey?.GetValue("Progid") is string progId)
                    schema = progId;
            }

            // Read the application command line from the current-user registry
            using (var key = Registry.CurrentUser.OpenSubKey(
              $@"SOFTWARE\Classes\{schema}\shell\open\command"))
            {
                if (key?.GetValue(null) is string value)
                    browserPath = value;
            }

            // The lookup falls through in order: current-user classes, then local-machine classes,
            // then the classes root. The first command string found wins.
            if (browserPath == null)
            {
                // Read the application command line from the local-machine registry
                using (var key = Registry.LocalMachine.OpenSubKey(
                  $@"SOFTWARE\Classes\{schema}\shell\open\command"))
                {
                    if (key?.GetValue(null) is string value)
                        browserPath = value;
                }
            }

            if (browserPath == null)
            {
                // Read the application command line from the classes root registry (all users)
                using (var key = Registry.ClassesRoot.OpenSubKey($@"{schema}\shell\open\command"))
                {
                    if (key?.GetValue(null) is string value)
                        browserPath = value;
                }
            }


            if (string.IsNullOrEmpty(browserPath))
                return false;

            var pathIsZeroTerminated = false;
            // The command's "%1" placeholder receives the path or URL, and the flag records that
            // it was inserted, so it is not appended again below.
            if (browserPath.Contains("%1"))
            {
                // pathOrUrl can be a local or http path
                browserPath = browserPath.Replace("%1", pathOrUrl);
                pathIsZeroTerminated = true;
            }

            // Split the parts of the command line: the file-path, and possibly a single argument
            if (browserPath[0] == '\"')
                defaultBrowser = browserPath.Substring(0, browserPath.IndexOf('\"', 1) + 1).Trim();
            else
            {
                var firstSpace = browserPath.IndexOf(" ", StringComparison.Ordinal);
                if (firstSpace > -1)
                    defaultBrowser = browserPath.Substring(0, firstSpace).Trim();
                else
                    defaultBrowser = browserPath;
            }
            // This is computed while the quotes are still on the executable, so the length skips
            // exactly the quoted text in the command line.
            argument = browserPath.Substring(defaultBrowser.Length).TrimStart();
            // if the path or URL was not placed into the command line, add it as argument
            if (!pathIsZeroTerminated)
            {
                // With no placeholder, the URL goes after any existing arguments, separated by one
                // space.
                if (argument.Length > 0)
                    argument = argument + " ";
                argument = argument + pathOrUrl;
            }
            // remove the quotes around the browser path
            defaultBrowser = defaultBrowser.Trim('\"');

            // The out values are already filled in, but false is returned when the executable is
            // not a file on disk.
            if (!File.Exists(defaultBrowser))
                return false;

            return true;
        }

        /* read the environment variable directly from the registry
         * https://stackoverflow.com/questions/14188128/change-env-tmp-variable-during-runtime
         */

        private static string GetEnvVarFromRegistry(string envVar, bool userVarsOnly)
        {
            string def = string.Empty;

            // Registry.GetValue returns the given default "" when the value name is absent from
            // the key. Matching that default is what triggers the machine-wide lookup, and only
            // when userVarsOnly is false.
            string value = (string)Registry.GetValue(@"HKEY_CURRENT_USER\Environment", envVar, def);

            if (!userVarsOnly && value == def)
                value = (string)Registry.GetValue(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\Environment",
                    envVar,
                    def);

            return value;
        }
    }
}
