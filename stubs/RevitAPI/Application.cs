/*
 * Stand-in for Revit's API, which only Revit itself has: a plain in-memory host written from the
 * calls of the SyveVex add-in, with only the members that it calls. This file holds the
 * application services, the creation helpers, the attributes and the exceptions.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionMode Mode;

        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public string VersionNumber;

        public ControlledApplication(string versionNumber)
        {
            VersionNumber = versionNumber;
        }
    }

    public class Application
    {
        public string VersionNumber;
        public string SharedParametersFilename { get; set; }
        public Autodesk.Revit.Creation.Application Create = new Autodesk.Revit.Creation.Application();

        public Application(string versionNumber)
        {
            VersionNumber = versionNumber;
        }

        public DefinitionFile OpenSharedParameterFile()
        {
            return File.Exists(SharedParametersFilename) ? new DefinitionFile(SharedParametersFilename) : null;
        }

        /// <summary>
        /// A template is a text file like a saved family (see Document.SaveAs); its category is
        /// what the new family gets.
        /// </summary>
        public Document NewFamilyDocument(string templateFileName)
        {
            if (!File.Exists(templateFileName))
            {
                return null;
            }
            Document document = new Document(this, true);
            document.OwnerFamily.FamilyCategory.Name = FamilyFile.Read(templateFileName, "Category").FirstOrDefault();
            return document;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CategorySet NewCategorySet()
        {
            return new CategorySet();
        }

        public TypeBinding NewTypeBinding(CategorySet categories)
        {
            return new TypeBinding(categories);
        }

        public InstanceBinding NewInstanceBinding(CategorySet categories)
        {
            return new InstanceBinding(categories);
        }
    }
}
