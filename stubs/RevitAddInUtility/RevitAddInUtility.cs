/*
 * Stand-in for Revit's add-in utility library (Autodesk.RevitAddIns), which no registry serves.
 * It holds only the members that ModIni and the Revit stand-in call: a manifest that is written as
 * Revit reads it, and the installed Revit products, read from the registry's uninstall keys
 * (HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{product code}, values
 * InstallLocation and AllUsersAddInFolder; the README shows how to write them).
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Win32;

namespace Autodesk.RevitAddIns
{
    public class RevitAddInApplication
    {
        public string Name;
        public string Assembly;
        public Guid AddInId;
        public string FullClassName;
        public string VendorId;

        public RevitAddInApplication(string name, string assembly, Guid addInId, string fullClassName, string vendorId)
        {
            Name = name;
            Assembly = assembly;
            AddInId = addInId;
            FullClassName = fullClassName;
            VendorId = vendorId;
        }
    }

    public class RevitAddInCommand
    {
        public string Text;
        public string Description;
        public string Assembly;
        public Guid AddInId;
        public string FullClassName;
        public string VendorId;

        public RevitAddInCommand(string assembly, Guid addInId, string fullClassName, string vendorId)
        {
            Assembly = assembly;
            AddInId = addInId;
            FullClassName = fullClassName;
            VendorId = vendorId;
        }
    }

    public class RevitAddInManifest
    {
        public List<RevitAddInApplication> AddInApplications = new List<RevitAddInApplication>();
        public List<RevitAddInCommand> AddInCommands = new List<RevitAddInCommand>();

        public void SaveAs(string filename)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(filename, settings))
            {
                writer.WriteStartElement("RevitAddIns");
                foreach (RevitAddInApplication app in AddInApplications)
                {
                    writeAddIn(writer, "Application", "Name", app.Name, null, app.Assembly, app.AddInId, app.FullClassName, app.VendorId);
                }
                foreach (RevitAddInCommand command in AddInCommands)
                {
                    writeAddIn(writer, "Command", "Text", command.Text, command.Description, command.Assembly, command.AddInId, command.FullClassName, command.VendorId);
                }
                writer.WriteEndElement();
            }
        }

        private static void writeAddIn(XmlWriter writer, string type, string nameTag, string name, string description, string assembly, Guid addInId, string fullClassName, string vendorId)
        {
            writer.WriteStartElement("AddIn");
            writer.WriteAttributeString("Type", type);
            writeElement(writer, nameTag, name);
            writeElement(writer, "Description", description);
            writeElement(writer, "Assembly", assembly);
            writeElement(writer, "AddInId", addInId.ToString());
            writeElement(writer, "FullClassName", fullClassName);
            writeElement(writer, "VendorId", vendorId);
            writer.WriteEndElement();
        }

        private static void writeElement(XmlWriter writer, string tag, string text)
        {
            if (text != null)
            {
                writer.WriteElementString(tag, text);
            }
        }
    }

    public class RevitProduct
    {
        public Guid ProductCode;
        public string InstallLocation;
        public string AllUsersAddInFolder;
    }

    public static class RevitProductUtility
    {
        public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public static List<RevitProduct> GetAllInstalledRevitProducts()
        {
            List<RevitProduct> products = new List<RevitProduct>();
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey))
            {
                foreach (string code in uninstall == null ? new string[0] : uninstall.GetSubKeyNames())
                {
                    using (RegistryKey key = uninstall.OpenSubKey(code))
                    {
                        Guid productCode;
                        // Every uninstall entry whose key name parses as a Guid becomes a product,
                        // whatever program it belongs to, and a missing value stays null; the
                        // library returns only Revit products.
                        if (Guid.TryParse(code, out productCode))
                        {
                            RevitProduct product = new RevitProduct();
                            product.ProductCode = productCode;
                            product.InstallLocation = key.GetValue("InstallLocation") as string;
                            product.AllUsersAddInFolder = key.GetValue("AllUsersAddInFolder") as string;
                            products.Add(product);
                        }
                    }
                }
            }
            return products;
        }
    }
}
