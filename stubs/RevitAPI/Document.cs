/*
 * Stand-in for Revit's API (see Application.cs): documents, elements, collectors, transactions
 * and the family work, all in memory. A saved family (.rfa) or template (.rft) is a readable
 * text file of "Key: value" lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public int IntegerValue;

        public ElementId(int id)
        {
            IntegerValue = id;
        }
    }

    public class Element
    {
        public Document Document;
        public ElementId Id;
        public virtual string Name { get; set; }
        internal Dictionary<BuiltInParameter, Parameter> m_parameters = new Dictionary<BuiltInParameter, Parameter>();

        public Parameter get_Parameter(BuiltInParameter parameter)
        {
            Parameter result;
            return m_parameters.TryGetValue(parameter, out result) ? result : null;
        }
    }

    public class Parameter
    {
        public string Name;
        public string Value;

        public bool Set(int value)
        {
            Value = value.ToString();
            return true;
        }
    }

    public class Category
    {
        public string Name;
    }

    public class Family : Element
    {
        public Category FamilyCategory = new Category();
    }

    public class FamilySymbol : Element
    {
        public Family Family;
    }

    public class Material : Element { }

    public class Color
    {
        public byte Red, Green, Blue;
    }

    public class ImportInstance : Element
    {
        public string Filename;
        public List<string> Rotations = new List<string>();
    }

    public enum ViewFamily { ThreeDimensional, FloorPlan }

    public class ViewFamilyType : Element
    {
        public ViewFamily ViewFamily;
    }

    public class View : Element
    {
        public bool IsTemplate
        {
            // Always false in this stub, unlike Revit, where a view template gives true.
            get { return false; }
        }
    }

    public class ViewPlan : View { }

    public class ViewSheet : View { }

    public class View3D : View
    {
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            // viewFamilyTypeId is ignored in this stub, whereas Revit builds the view from that
            // view family type.
            return document.Add(new View3D { Name = "{3D}" });
        }

        /// <summary>
        /// Does nothing in this stub; in Revit it turns the view to the given orientation.
        /// </summary>
        public void SetOrientation(ViewOrientation3D orientation) { }
    }

    public class XYZ
    {
        public double X, Y, Z;

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static readonly XYZ BasisY = new XYZ(0, 1, 0), BasisZ = new XYZ(0, 0, 1);

        public XYZ Multiply(double value)
        {
            return new XYZ(X * value, Y * value, Z * value);
        }

        public XYZ Negate()
        {
            return Multiply(-1);
        }

        public XYZ Normalize()
        {
            return Multiply(1 / Math.Sqrt(X * X + Y * Y + Z * Z));
        }

        public bool IsZeroLength()
        {
            return X * X + Y * Y + Z * Z < 1e-18;
        }

        public XYZ CrossProduct(XYZ other)
        {
            return new XYZ(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
        }
    }

    public class ViewOrientation3D
    {
        /// <summary>
        /// The stub drops its three vectors, while Revit keeps them as the orientation's eye
        /// position, up and forward directions.
        /// </summary>
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection) { }
    }

    public class Line
    {
        public XYZ Origin, Direction;

        public static Line CreateBound(XYZ start, XYZ end)
        {
            // Direction is end minus start and is not normalized, so (0,0,0) to (2,0,0) gives
            // (2,0,0), and nearly equal points are accepted. In Revit, Direction is a unit vector
            // and CreateBound throws for a line shorter than its tolerance.
            return new Line { Origin = start, Direction = new XYZ(end.X - start.X, end.Y - start.Y, end.Z - start.Z) };
        }
    }

    public static class ElementTransformUtils
    {
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            // The stub only records the rotation as text and works only on an ImportInstance,
            // throwing for other elements; Revit rotates the geometry of any rotatable element.
            ImportInstance instance = (ImportInstance)document.GetElement(elementId);
            instance.Rotations.Add(string.Format(CultureInfo.InvariantCulture, "{0} rad about {1} through {2}", angle, axis.Direction, axis.Origin));
        }
    }

    public class DWGImportOptions { }

    public class SaveAsOptions
    {
        public bool OverwriteExistingFile;
    }

    public class ElementSet { }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> m_elements;

        public FilteredElementCollector(Document document)
        {
            m_elements = document.m_elements;
        }

        public FilteredElementCollector OfClass(Type type)
        {
            m_elements = m_elements.Where(element => type.IsInstanceOfType(element)).ToList();
            return this;
        }

        public IList<Element> ToElements()
        {
            return m_elements.ToList();
        }

        public IEnumerator<Element> GetEnumerator()
        {
            return m_elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Document
    {
        internal List<Element> m_elements = new List<Element>();
        internal List<FailureMessageAccessor> m_failures = new List<FailureMessageAccessor>();

        public Application Application;
        public bool IsFamilyDocument;
        public string PathName = "";
        public FamilyManager FamilyManager;
        public Family OwnerFamily;
        public BindingMap ParameterBindings = new BindingMap();
        public Settings Settings = new Settings();

        /// <summary>
        /// A family document has its family with the built-in parameters of a family, and a 3D
        /// and a plan view; a project document starts empty.
        /// </summary>
        public Document(Application application, bool isFamilyDocument)
        {
            Application = application;
            IsFamilyDocument = isFamilyDocument;
            if (isFamilyDocument)
            {
                FamilyManager = new FamilyManager();
                OwnerFamily = Add(new Family());
                OwnerFamily.m_parameters[BuiltInParameter.FAMILY_SHARED] = new Parameter { Name = "Shared", Value = "0" };
                OwnerFamily.m_parameters[BuiltInParameter.FAMILY_ALWAYS_VERTICAL] = new Parameter { Name = "Always Vertical", Value = "1" };
                Add(new ViewFamilyType { Name = "3D View", ViewFamily = ViewFamily.ThreeDimensional });
                Add(new ViewPlan { Name = "Ref. Level" });
                Add(new View3D { Name = "View 1" });
            }
        }

        internal T Add<T>(T element) where T : Element
        {
            element.Document = this;
            element.Id = new ElementId(m_elements.Count + 1);
            m_elements.Add(element);
            return element;
        }

        public Element GetElement(ElementId id)
        {
            return m_elements.FirstOrDefault(element => element.Id.IntegerValue == id.IntegerValue);
        }

        public bool Import(string file, DWGImportOptions options, View view, out ElementId elementId)
        {
            // options and view are ignored in this stub; Revit imports into the given view with
            // the given options.
            elementId = null;
            if (!File.Exists(file))
            {
                return false;
            }
            elementId = Add(new ImportInstance { Filename = file }).Id;
            return true;
        }

        public void SaveAs(string filename)
        {
            SaveAs(filename, new SaveAsOptions());
        }

        /// <summary>
        /// Writes the family as text: its name (the file's name, as Revit names a family) and
        /// category, its parameters, its types with their values and the imported drawings.
        /// </summary>
        public void SaveAs(string filename, SaveAsOptions options)
        {
            if (File.Exists(filename) && !options.OverwriteExistingFile)
            {
                throw new Autodesk.Revit.Exceptions.ApplicationException(string.Format("The file '{0}' already exists.", filename));
            }
            PathName = filename;
            List<string> lines = new List<string>();
            lines.Add("Family: " + FamilyFile.NameOf(filename));
            lines.Add("Category: " + OwnerFamily.FamilyCategory.Name);
            foreach (Parameter parameter in OwnerFamily.m_parameters.Values)
            {
                lines.Add(string.Format("Family parameter: {0} = {1}", parameter.Name, parameter.Value));
            }
            foreach (FamilyType type in FamilyManager.Types)
            {
                lines.Add("Type: " + type.Name);
                foreach (KeyValuePair<FamilyParameter, string> value in type.Values)
                {
                    lines.Add(string.Format("  {0} = {1}", value.Key.Definition.Name, value.Value));
                }
            }
            foreach (ImportInstance instance in new FilteredElementCollector(this).OfClass(typeof(ImportInstance)))
            {
                lines.Add(string.Format("Import: {0}{1}", instance.Filename, string.Concat(instance.Rotations.Select(rotation => ", rotated " + rotation))));
            }
            File.WriteAllLines(filename, lines);
        }

        public bool Close()
        {
            return Close(true);
        }

        public bool IsValidObject = true;

        public bool Close(bool saveModified)
        {
            // saveModified is ignored and nothing is saved, unlike Revit, which saves a modified
            // document before closing when it is true.
            IsValidObject = false;
            return true;
        }

        /// <summary>
        /// Loads the family saved in filename with its category and types; false when a family of
        /// that name is loaded already.
        /// </summary>
        public bool LoadFamily(string filename, out Family family)
        {
            family = null;
            string name = FamilyFile.NameOf(filename);
            if (new FilteredElementCollector(this).OfClass(typeof(Family)).Any(element => element.Name == name))
            {
                return false;
            }
            family = Add(new Family { Name = name });
            family.FamilyCategory.Name = FamilyFile.Read(filename, "Category").FirstOrDefault();
            foreach (string type in FamilyFile.Read(filename, "Type"))
            {
                Add(new FamilySymbol { Name = type, Family = family });
            }
            return true;
        }
    }

    internal static class FamilyFile
    {
        /// <summary>
        /// The family's name from its file's name; the add-in builds paths with backslashes.
        /// </summary>
        public static string NameOf(string filename)
        {
            return Path.GetFileNameWithoutExtension(filename.Replace('\\', '/'));
        }

        /// <summary>
        /// The values of the lines "key: value" in the file.
        /// </summary>
        public static List<string> Read(string filename, string key)
        {
            return File.ReadAllLines(filename).Where(line => line.StartsWith(key + ": ")).Select(line => line.Substring(key.Length + 2)).ToList();
        }
    }
}
