/*
 * Manages Revit shared parameters: it finds a parameter file next to the add-in assembly, points
 * the application at it, finds or creates groups and definitions in it, binds definitions to a
 * document category and writes values into family parameters. The lookup overloads chain from file
 * to group to definition. The creating overloads let FindGroup add a missing group. The read-only
 * ones pass null through when a group or definition is absent. Because OpenSharedParameterFile
 * changes the application-wide SharedParametersFilename, later shared-parameter calls in the
 * session read whichever file was opened last.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.IO;

namespace SyveVex
{
    public class ParameterUtils
    {
        private const string CADClickParamFilename = "CADClickSharedParams.txt";
        public static string SharedParameterFilenameForCADClick()
        {
            // The file sits in the directory of the loaded assembly, so its path follows wherever
            // the add-in is installed rather than the current working directory.
            var location = typeof(ParameterUtils).Assembly.Location;
            string filename = Path.Combine(Path.GetDirectoryName(location), CADClickParamFilename);
            return filename;
        }

        public static DefinitionFile OpenSharedParameterFile(UIApplication revitApp, string filename, bool createIfNotExists)
        {
            var file = new FileInfo(filename);
            // A missing file gives null when creation is not requested. Otherwise an empty file is
            // created and its handle is closed at once, so Revit can open it on the next lines.
            if (!file.Exists)
            {
                if (!createIfNotExists) { return null; }
                var newCADClickFile = File.Create(filename);
                newCADClickFile.Close();
            }

            // SharedParametersFilename is application-wide state, and OpenSharedParameterFile
            // reads whichever file it names, so the assignment has to come first.
            revitApp.Application.SharedParametersFilename = filename;
            return revitApp.Application.OpenSharedParameterFile();
        }

        public static DefinitionGroup FindGroup(DefinitionFile file, string name, bool createIfNotExists)
        {
            DefinitionGroup result = null;
            // A null file gives a null group, so callers can chain FindGroup straight after
            // OpenSharedParameterFile without checking the result themselves.
            if (file != null)
            {
                result = file.Groups[name];
                // A group is created only when the lookup by name found nothing and the caller
                // allowed creation, so an existing group is never duplicated.
                if (result == null && createIfNotExists)
                {
                    result = file.Groups.Create(name);
                }
            }
            return result;
        }

        public static Definition FindDefinition(DefinitionGroup group, string name)
        {
            Definition result = null;
            if (group != null)
            {
                result = group.Definitions[name];
            }
            return result;
        }

        public static Definition FindDefinition(DefinitionGroup group, string name, RevitUtils.ParameterType type, bool visible)
        {
            Definition result = null;
            if (group != null)
            {
                result = group.Definitions[name];
                // Only a missing definition is created, with the requested type and visibility. A
                // definition that already exists under this name is returned as found.
                if (result == null)
                {
                    result = RevitUtils.createDefinition(group, name, type, visible);
                }
                else
                {
                    RevitUtils.definitionMatchesType(result, type);
                }
            }
            return result;
        }

        public static ExternalDefinition FindDefinition(DefinitionFile file, string group, string name, RevitUtils.ParameterType type, bool visible)
        {
            // The group is created if missing (when the file is not null) before the
            // lookup-or-create. The cast gives null if the definition found is not an
            // ExternalDefinition.
            return FindDefinition(FindGroup(file, group, true), name, type, visible) as ExternalDefinition;
        }

        public static ExternalDefinition FindDefinition(DefinitionFile file, string group, string name)
        {
            // Read-only counterpart: neither group nor definition is created, so null comes back
            // when either is missing.
            return FindDefinition(FindGroup(file, group, false), name) as ExternalDefinition;
        }

        public static bool BindParameterToType(Document document, Definition definition, BuiltInCategory category)
        {
            BindingMap map = document.ParameterBindings;
            // A definition already in the binding map counts as success and is not rebound, so a
            // second call for another category does not change its existing binding.
            if (!map.Contains(definition))
            {
                Category c = document.Settings.Categories[category];
                CategorySet categories = document.Application.Create.NewCategorySet();
                categories.Insert(c);
                // The category set holds just the requested category. The type binding attaches
                // the parameter to the family types of that category, under the Data group, and
                // Insert's result is returned.
                TypeBinding binding = document.Application.Create.NewTypeBinding(categories);
                return map.Insert(definition, binding, BuiltInParameterGroup.PG_DATA);
            }
            return true;
        }

        public static bool BindParameterToInstance(Document document, Definition definition, BuiltInCategory category)
        {
            BindingMap map = document.ParameterBindings;
            if (!map.Contains(definition))
            {
                Category c = document.Settings.Categories[category];
                CategorySet categories = document.Application.Create.NewCategorySet();
                categories.Insert(c);
                // Same steps as BindParameterToType, but the binding attaches the parameter to
                // each element instance of the category rather than to its types.
                InstanceBinding binding = document.Application.Create.NewInstanceBinding(categories);
                return map.Insert(definition, binding, BuiltInParameterGroup.PG_DATA);
            }
            return true;
        }

        /// <summary>
        /// These first three overloads differ only in the value type. Each adds the shared
        /// parameter to the family as a type parameter (isInstance false) when it is absent,
        /// fetches it again, and then sets the value.
        /// </summary>
        public static void SetParameter(FamilyManager familyManager, ExternalDefinition def, BuiltInParameterGroup builtInGroup, int value)
        {
            FamilyParameter param = familyManager.get_Parameter(def);
            if (param == null)
            {
                familyManager.AddParameter(def, builtInGroup, false);
                param = familyManager.get_Parameter(def);
            }
            familyManager.Set(param, value);
        }

        public static void SetParameter(FamilyManager familyManager, ExternalDefinition def, BuiltInParameterGroup builtInGroup, double value)
        {
            FamilyParameter param = familyManager.get_Parameter(def);
            if (param == null)
            {
                familyManager.AddParameter(def, builtInGroup, false);
                param = familyManager.get_Parameter(def);
            }
            familyManager.Set(param, value);
        }

        public static void SetParameter(FamilyManager familyManager, ExternalDefinition def, BuiltInParameterGroup builtInGroup, string value)
        {
            FamilyParameter param = familyManager.get_Parameter(def);
            if (param == null)
            {
                familyManager.AddParameter(def, builtInGroup, false);
                param = familyManager.get_Parameter(def);
            }
            familyManager.Set(param, value);
        }

        public static void SetParameter(FamilyManager familyManager, string parameterName, string value)
        {
            // The name-based overloads never add a parameter: an unknown name is skipped without
            // any error.
            FamilyParameter param = familyManager.get_Parameter(parameterName);
            if (param != null)
            {
                familyManager.Set(param, value);
            }
        }

        public static void SetParameter(FamilyManager familyManager, string parameterName, Material material)
        {
            FamilyParameter param = familyManager.get_Parameter(parameterName);
            if (param != null)
            {
                // A material parameter stores the material's element id, not the material object.
                familyManager.Set(param, material.Id);
            }
        }

        public static void SetParameter(FamilyManager familyManager, string parameterName, double value)
        {
            FamilyParameter param = familyManager.get_Parameter(parameterName);
            // A parameter whose value is determined by a formula is left unchanged. Only this
            // double overload makes that check.
            if (param != null && !param.IsDeterminedByFormula)
            {
                familyManager.Set(param, value);
            }
        }

        public static void SetParameter(Family family, BuiltInParameter parameter, int value)
        {
            // Works on a built-in parameter of the Family element itself rather than through
            // FamilyManager. A parameter the family lacks is skipped.
            Parameter param = family.get_Parameter(parameter);
            if (param != null)
            {
                param.Set(value);
            }
        }
    }
}
