/*
 * Stand-in for Revit's API (see Application.cs): family parameters and types, shared-parameter
 * files with groups and definitions, bindings, transactions and failures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter
    {
        FAMILY_SHARED,
        FAMILY_ALWAYS_VERTICAL,
        ALL_MODEL_MANUFACTURER,
        ALL_MODEL_DESCRIPTION,
        ALL_MODEL_TYPE_COMMENTS,
        ALL_MODEL_MODEL,
        ALL_MODEL_URL
    }

    public enum BuiltInParameterGroup { PG_DATA, PG_IDENTITY_DATA }

    public enum BuiltInCategory { OST_GenericModel }

    public enum ParameterType { Invalid, Text, Integer, Number }

    public class Definition
    {
        public string Name;
        public ParameterType ParameterType;
    }

    public class ExternalDefinition : Definition
    {
        public Guid GUID;
        public bool Visible;
    }

    public class ExternalDefinitionCreationOptions
    {
        public string Name;
        public ParameterType Type;
        public bool Visible = true;

        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
        }
    }

    /// <summary>
    /// A shared-parameter file: tab-separated GROUP (id, name) and PARAM (guid, name, data type,
    /// group id, visible) lines; every change is written back at once.
    /// </summary>
    public class DefinitionFile
    {
        public string Filename;
        public DefinitionGroups Groups;

        public DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
            string[][] rows = File.ReadAllLines(filename).Select(line => line.Split('\t')).ToArray();
            foreach (string[] row in rows.Where(row => row[0] == "GROUP"))
            {
                Groups.m_groups.Add(new DefinitionGroup(this, row[2]));
            }
            foreach (string[] row in rows.Where(row => row[0] == "PARAM"))
            {
                // The PARAM row's group column is read as a position, 1 for the first GROUP line
                // and so on, and the ids in GROUP lines are ignored; Revit matches the group by
                // its id.
                Groups.m_groups[int.Parse(row[4]) - 1].Definitions.m_definitions.Add(new ExternalDefinition
                {
                    GUID = new Guid(row[1]),
                    Name = row[2],
                    ParameterType = (ParameterType)Enum.Parse(typeof(ParameterType), row[3], true),
                    Visible = row[5] == "1"
                });
            }
        }

        internal void save()
        {
            List<string> lines = new List<string> { "# This is a shared parameter file.", "*GROUP\tID\tNAME" };
            List<DefinitionGroup> groups = Groups.m_groups;
            lines.AddRange(groups.Select((group, i) => string.Format("GROUP\t{0}\t{1}", i + 1, group.Name)));
            lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tGROUP\tVISIBLE");
            for (int i = 0; i < groups.Count; ++i)
            {
                foreach (ExternalDefinition definition in groups[i].Definitions.m_definitions)
                {
                    lines.Add(string.Format("PARAM\t{0}\t{1}\t{2}\t{3}\t{4}", definition.GUID, definition.Name, definition.ParameterType.ToString().ToUpperInvariant(), i + 1, definition.Visible ? 1 : 0));
                }
            }
            File.WriteAllLines(Filename, lines);
        }
    }

    public class DefinitionGroups
    {
        private DefinitionFile m_file;
        internal List<DefinitionGroup> m_groups = new List<DefinitionGroup>();

        internal DefinitionGroups(DefinitionFile file)
        {
            m_file = file;
        }

        public DefinitionGroup this[string name]
        {
            get { return m_groups.FirstOrDefault(group => group.Name == name); }
        }

        public DefinitionGroup Create(string name)
        {
            DefinitionGroup group = new DefinitionGroup(m_file, name);
            m_groups.Add(group);
            m_file.save();
            return group;
        }
    }

    public class DefinitionGroup
    {
        public string Name;
        public Definitions Definitions;

        internal DefinitionGroup(DefinitionFile file, string name)
        {
            Name = name;
            Definitions = new Definitions(file);
        }
    }

    public class Definitions
    {
        private DefinitionFile m_file;
        internal List<ExternalDefinition> m_definitions = new List<ExternalDefinition>();

        internal Definitions(DefinitionFile file)
        {
            m_file = file;
        }

        public Definition this[string name]
        {
            get { return m_definitions.FirstOrDefault(definition => definition.Name == name); }
        }

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            ExternalDefinition definition = new ExternalDefinition { GUID = Guid.NewGuid(), Name = options.Name, ParameterType = options.Type, Visible = options.Visible };
            m_definitions.Add(definition);
            m_file.save();
            return definition;
        }
    }

    public class FamilyParameter
    {
        public Definition Definition;
        internal BuiltInParameter? m_builtIn;

        public bool IsDeterminedByFormula
        {
            // Always false in this stub, unlike Revit, where a parameter driven by a formula gives
            // true.
            get { return false; }
        }
    }

    public class FamilyType
    {
        public string Name;
        internal Dictionary<FamilyParameter, string> Values = new Dictionary<FamilyParameter, string>();
    }

    public class FamilyManager
    {
        private List<FamilyParameter> m_parameters = new List<FamilyParameter>();
        internal List<FamilyType> Types = new List<FamilyType>();
        public FamilyType CurrentType;

        internal FamilyManager()
        {
            addBuiltIn(BuiltInParameter.ALL_MODEL_MANUFACTURER, "Manufacturer");
            addBuiltIn(BuiltInParameter.ALL_MODEL_DESCRIPTION, "Description");
            addBuiltIn(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, "Type Comments");
            addBuiltIn(BuiltInParameter.ALL_MODEL_MODEL, "Model");
            addBuiltIn(BuiltInParameter.ALL_MODEL_URL, "URL");
        }

        private void addBuiltIn(BuiltInParameter builtIn, string name)
        {
            m_parameters.Add(new FamilyParameter { Definition = new Definition { Name = name, ParameterType = ParameterType.Text }, m_builtIn = builtIn });
        }

        public FamilyType NewType(string typeName)
        {
            CurrentType = new FamilyType { Name = typeName };
            Types.Add(CurrentType);
            return CurrentType;
        }

        public IList<FamilyParameter> GetParameters()
        {
            return m_parameters.ToList();
        }

        public FamilyParameter get_Parameter(string name)
        {
            return m_parameters.FirstOrDefault(parameter => parameter.Definition.Name == name);
        }

        public FamilyParameter get_Parameter(BuiltInParameter builtIn)
        {
            return m_parameters.FirstOrDefault(parameter => parameter.m_builtIn == builtIn);
        }

        public FamilyParameter get_Parameter(Definition definition)
        {
            return m_parameters.FirstOrDefault(parameter => parameter.Definition == definition);
        }

        public FamilyParameter AddParameter(ExternalDefinition definition, BuiltInParameterGroup group, bool isInstance)
        {
            // group and isInstance are ignored here; Revit uses them for the parameter's group and
            // to make it an instance or a type parameter.
            FamilyParameter parameter = new FamilyParameter { Definition = definition };
            m_parameters.Add(parameter);
            return parameter;
        }

        public void Set(FamilyParameter parameter, string value)
        {
            CurrentType.Values[parameter] = value;
        }

        public void Set(FamilyParameter parameter, int value)
        {
            Set(parameter, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Set(FamilyParameter parameter, double value)
        {
            Set(parameter, value.ToString(CultureInfo.InvariantCulture));
        }

        public void Set(FamilyParameter parameter, ElementId value)
        {
            Set(parameter, value.IntegerValue);
        }
    }

    public class CategorySet
    {
        private List<Category> m_categories = new List<Category>();

        public bool Insert(Category category)
        {
            // Accepts a category already in the set and still returns true; Revit's Insert returns
            // false for it.
            m_categories.Add(category);
            return true;
        }
    }

    public class Categories
    {
        private Dictionary<BuiltInCategory, Category> m_categories = new Dictionary<BuiltInCategory, Category>();

        public Category this[BuiltInCategory category]
        {
            get
            {
                if (!m_categories.ContainsKey(category))
                {
                    // The name is the enum member's, such as OST_GenericModel, where Revit gives
                    // the category's display name.
                    m_categories[category] = new Category { Name = category.ToString() };
                }
                return m_categories[category];
            }
        }
    }

    public class Settings
    {
        public Categories Categories = new Categories();
    }

    public class Binding { }

    public class ElementBinding : Binding
    {
        public CategorySet Categories;

        public ElementBinding(CategorySet categories)
        {
            Categories = categories;
        }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categories) : base(categories) { }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public class BindingMap
    {
        private Dictionary<Definition, Binding> m_bindings = new Dictionary<Definition, Binding>();

        public bool Contains(Definition definition)
        {
            return m_bindings.ContainsKey(definition);
        }

        public bool Insert(Definition definition, Binding binding, BuiltInParameterGroup group)
        {
            if (Contains(definition))
            {
                return false;
            }
            m_bindings.Add(definition, binding);
            return true;
        }
    }

    public class FailureDefinitionId
    {
        public Guid Guid;

        public FailureDefinitionId(Guid guid)
        {
            Guid = guid;
        }
    }

    public static class BuiltInFailures
    {
        public static class ImportFailures
        {
            /// <summary>
            /// A new random id each time the program runs; Revit's built-in failure ids are fixed.
            /// </summary>
            public static readonly FailureDefinitionId LostAcisObjectsOnImport = new FailureDefinitionId(Guid.NewGuid());
        }
    }

    public class FailureMessageAccessor
    {
        private FailureDefinitionId m_id;

        public FailureMessageAccessor(FailureDefinitionId id)
        {
            m_id = id;
        }

        public FailureDefinitionId GetFailureDefinitionId()
        {
            return m_id;
        }
    }

    public class FailuresAccessor
    {
        private Document m_document;

        internal FailuresAccessor(Document document)
        {
            m_document = document;
        }

        public IList<FailureMessageAccessor> GetFailureMessages()
        {
            return m_document.m_failures.ToList();
        }

        public void DeleteWarning(FailureMessageAccessor failure)
        {
            m_document.m_failures.Remove(failure);
        }
    }

    public enum FailureProcessingResult { Continue, ProceedWithCommit, ProceedWithRollBack }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor m_preprocessor;

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            m_preprocessor = preprocessor;
            return this;
        }
    }

    public enum TransactionStatus { Uninitialized, Started, Committed, RolledBack }

    /// <summary>
    /// Changes are made at once; Commit hands the failures posted meanwhile to the preprocessor
    /// that was set, and a failure that it leaves rolls the transaction back.
    /// </summary>
    public class Transaction : IDisposable
    {
        private Document m_document;
        private FailureHandlingOptions m_options = new FailureHandlingOptions();
        public TransactionStatus Status;

        public Transaction(Document document, string name)
        {
            m_document = document;
        }

        public TransactionStatus Start()
        {
            m_document.m_failures.Clear();
            return Status = TransactionStatus.Started;
        }

        public FailureHandlingOptions GetFailureHandlingOptions()
        {
            return m_options;
        }

        public void SetFailureHandlingOptions(FailureHandlingOptions options)
        {
            m_options = options;
        }

        public TransactionStatus Commit()
        {
            if (m_options.m_preprocessor != null)
            {
                // The preprocessor's result is ignored, so ProceedWithRollBack does not by itself
                // roll back as it does in Revit.
                m_options.m_preprocessor.PreprocessFailures(new FailuresAccessor(m_document));
            }
            return Status = m_document.m_failures.Count == 0 ? TransactionStatus.Committed : TransactionStatus.RolledBack;
        }

        public TransactionStatus RollBack()
        {
            // Only the status changes and the edits stay in the document, whereas Revit undoes
            // them.
            return Status = TransactionStatus.RolledBack;
        }

        /// <summary>
        /// Does nothing; Revit rolls back a transaction that is still started when it is disposed.
        /// </summary>
        public void Dispose() { }
    }
}
