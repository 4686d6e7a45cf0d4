/*
 * Builds a Revit family from a settings XML written into a temp communication folder, loads it
 * into the active project and reports the outcome back through files in that folder. createFromXml
 * drives the run: it writes a progress marker, reads the settings, asks for a family name, and
 * then either builds a new family or reuses an existing one. A new family is built in this order:
 * a family document from a cached template, then a type, a DWG import, parameters and flags, all
 * in one transaction. The family is then saved as .rfa and loaded. m_settings, m_familyDocument
 * and m_categoryBrowserName carry state between these steps, so getFamilySymbol is only usable
 * after createFromXml has set m_settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Xml;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Exceptions;
using System.Windows.Forms;

using View = Autodesk.Revit.DB.View;

namespace SyveVex
{
	internal partial class FamilyCreator
	{
		/// <summary>
		/// Fixed culture for parsing number parameter values, so "2.5" reads as 2.5 whatever the
		/// user's locale is.
		/// </summary>
		private static CultureInfo s_cultureUS = new CultureInfo("en-US");

		private const string s_communicationSubDir = "CADClickRevitInterface";
		private const string s_communicationXmlFilename = "settings.xml";
		private const string s_progressFilename = "progress.tmp";
		private const string s_completeFilename = "complete.xml";
		/// <summary>
		/// Temp path plus the subfolder; holds the settings, the progress and complete marker
		/// files, and the saved .rfa files.
		/// </summary>
		private string		 m_communicationDirectory;

		private UIApplication			m_revitApp;
		/// <summary>
		/// Set by createDocument, edited by createFamilyType, then closed either by loadFamily on
		/// success or by the finally block in createFromXml on failure.
		/// </summary>
		private Document				m_familyDocument;
		private Settings				m_settings;
		/// <summary>
		/// Result of a successful run, formatted as "Category/Family - Type" by loadFamily or
		/// setFromExistingFamily.
		/// </summary>
		private string					m_categoryBrowserName;

		public FamilyCreator(UIApplication revitApp)
		{
			m_revitApp = revitApp;
			m_communicationDirectory = Path.Combine(RevitUtils.GetTempPath(), s_communicationSubDir);
		}

		/// <summary>
		/// Returns the browser name on success and null on failure or cancel; canceled is true only
		/// when the name prompt is dismissed.
		/// </summary>
		public string createFromXml(Document document, out bool canceled)
		{
			bool success = true;
			canceled = false;

			try
			{
				// Remarks collected during this run end up in complete.xml, so earlier ones are
				// cleared first.
				Remark.clearRemarks();
				startCommunication();

				m_settings = new Settings(Path.Combine(m_communicationDirectory, s_communicationXmlFilename));

				if (m_settings.IsValid)
				{
					if (promptFamilyName(document))
					{
						// Checked again after the prompt: if the user chose Yes to reuse an
						// existing name, the existing family is used and nothing new is built.
						if (!familyNameInUse(document, m_settings.FamilyName))
						{
							deleteOldFamilies();

							// Each step runs only if the earlier ones succeeded.
							success = success && createDocument();
							success = success && createFamilyType();
							success = success && loadFamily();
						}
						else
						{
							success = setFromExistingFamily(document, m_settings.FamilyName);
						}
					}
					else
					{
						canceled = true;
					}
				}
				else
				{
					success = false;
				}
			}
			catch (Exception exc)
			{
				string errorMessage = exc.Message;
				// Exceptions are recorded as remarks under the exception type name, so they reach
				// complete.xml rather than escaping.
				Remark.addRemark(RemarkLevel.Error, exc.GetType().Name, errorMessage);
				success = false;
			}
			finally
			{
				// On success loadFamily has already closed the document, so it is only closed
				// here, without saving, after a failure.
				if (!success && m_familyDocument != null && m_familyDocument.IsValidObject)
				{
					m_familyDocument.Close(false);
				}
				endCommunication(success);
			}

			return success ? m_categoryBrowserName : null;
		}
		/// <summary>
		/// Finds the first symbol whose name equals the family name; this matches the created type
		/// because promptFamilyName gives the type that same name. Returns null when there is none.
		/// </summary>
		public FamilySymbol getFamilySymbol(Document document)
		{
			FamilySymbol symbol = null;

			FilteredElementCollector collector = new FilteredElementCollector(document);
			List<Element> symbolElements = collector.OfClass(typeof(FamilySymbol)).Where(element => element.Name == m_settings.FamilyName).ToList();
			if (symbolElements.Count > 0)
			{
				symbol = symbolElements[0] as FamilySymbol;
			}

			return symbol;
		}

		/// <summary>
		/// Loops until a name is accepted or the dialog is closed: a free name is accepted at once;
		/// for a taken name, Yes accepts it, No shows the dialog again and Cancel gives up. The
		/// accepted name becomes both the family and the type name.
		/// </summary>
		protected bool promptFamilyName(Document document)
		{
			bool success = false;
			Translations translations = PlugIn.Instance.Translations;

			InputDialog inputDialog = new InputDialog();
			inputDialog.Name = translations.get("BCL.ApplicationName");
			inputDialog.Prompt = translations.get("BCL.FamilyCreator.Prompt.Family Name");
			inputDialog.Value = m_settings.FamilyName;
			while (!success && (inputDialog.ShowDialog() == DialogResult.OK))
			{
				string familyName = inputDialog.Value;
				if (familyNameInUse(document, familyName))
				{
					DialogResult result = MessageBox.Show( translations.get("BCL.FamilyCreator.Message FamilyExists"), translations.get("BCL.ApplicationName"), MessageBoxButtons.YesNoCancel);
					if (result == DialogResult.Yes)
					{
						success = true;
					}
					if (result == DialogResult.No)
					{
						continue;
					}
					if (result == DialogResult.Cancel)
					{
						break;
					}
				}
				else
				{
					success = true;
				}

				if (success)
				{
					m_settings.FamilyName = familyName;
					m_settings.FamilyTypeName = familyName;
				}
			}

			return success;
		}

		/// <summary>
		/// Linear scan of all families; stops at the first one whose name matches exactly.
		/// </summary>
		private bool familyNameInUse(Document document, string familyName)
		{
			bool isFound = false;

			FilteredElementCollector collector = new FilteredElementCollector(document);
			collector.OfClass(typeof(Family));
			foreach (Element element in collector)
			{
				Family family = (Family)element;
				if (family.Name == familyName)
				{
					isFound = true;
					break;
				}
			}

			return isFound;
		}
		private Family findFamily(Document document, string familyName)
		{
			Family foundFamily = null;

			FilteredElementCollector collector = new FilteredElementCollector(document);
			collector.OfClass(typeof(Family));
			foreach (Element element in collector)
			{
				Family family = (Family)element;
				if (family.Name == familyName)
				{
					foundFamily = family;
					break;
				}
			}

			return foundFamily;
		}

		protected bool createDocument()
		{
			String templatePath = familyTemplate();
			// Template path comes from the template cache, which may first copy the template into
			// the cache.
			m_familyDocument = m_revitApp.Application.NewFamilyDocument(templatePath);
			if (null == m_familyDocument)
			{
				Translations translations = PlugIn.Instance.Translations;
				String message = String.Format(translations.get("BCL.CreateFromFamilyTemplateFailed"), templatePath);
				TaskDialog.Show(translations.get("BCL.ApplicationName"), message);
			}

			return (m_familyDocument != null);
		}
		/// <summary>
		/// All edits happen in one transaction with a custom failure preprocessor; the transaction
		/// is committed even when a step returns false, and it is rolled back only when an
		/// exception is thrown.
		/// </summary>
		protected bool createFamilyType()
		{
			bool success = false;

			Transaction ts = new Transaction(m_familyDocument, "createFamilyType");
			ts.Start();
			try
			{
				FailureHandlingOptions failureHandlingOptions = ts.GetFailureHandlingOptions();
				failureHandlingOptions.SetFailuresPreprocessor(new ErrorHandler());
				ts.SetFailureHandlingOptions(failureHandlingOptions);

				FamilyManager familyManager = m_familyDocument.FamilyManager;
				familyManager.NewType(m_settings.FamilyTypeName);

				// getView may return null; the view is passed to the import and decides whether
				// setFamilyParameters applies.
				View view = getView();
				success = importDWG(view);
				success = success && addParameters();
				success = success && setFamilyParameters(view);

				ts.Commit();
			}
			catch (Exception exc)
			{
				TaskDialog.Show("Revit", exc.Message);
				ts.RollBack();
				success = false;
			}

			return success;
		}
		protected bool setFamilyParameters(View view)
		{
			// Shared and always-vertical flags are only set when the chosen view is 3D.
			if (typeof(View3D).IsInstanceOfType(view))
			{
				Family family = m_familyDocument.OwnerFamily;
				ParameterUtils.SetParameter(family, BuiltInParameter.FAMILY_SHARED, 1);
				ParameterUtils.SetParameter(family, BuiltInParameter.FAMILY_ALWAYS_VERTICAL, 0);
			}

			return true;
		}
		/// <summary>
		/// Typed entries become shared parameters named by their Label. Internal entries are mapped
		/// by Name onto built-in parameters, and internal names not listed here are ignored. Always
		/// returns true.
		/// </summary>
		protected bool addParameters()
		{
			bool success = true;

			FamilyManager	 familyManager = m_familyDocument.FamilyManager;
			DefinitionFile	 definitionFile = ParameterUtils.OpenSharedParameterFile(m_revitApp, m_settings.ParameterFilename, true);
			foreach (ParameterSettings parameterSetting in m_settings.getParameters())
			{
				if (parameterSetting.ParameterType == ParameterSettings.Type.Text)
				{
					setCustomParameter(familyManager, definitionFile, RevitUtils.ParameterType.Text, parameterSetting.Label, parameterSetting.Value);
				}
				else if (parameterSetting.ParameterType == ParameterSettings.Type.Integer)
				{
					setCustomParameter(familyManager, definitionFile, RevitUtils.ParameterType.Integer, parameterSetting.Label, parameterSetting.Value);
				}
				else if (parameterSetting.ParameterType == ParameterSettings.Type.Number)
				{
					setCustomParameter(familyManager, definitionFile, RevitUtils.ParameterType.Number, parameterSetting.Label, parameterSetting.Value);
				}
				else if (parameterSetting.ParameterType == ParameterSettings.Type.Internal)
				{
					if (parameterSetting.Name.Equals("vendor"))
					{
						setInternalParameter(familyManager, BuiltInParameter.ALL_MODEL_MANUFACTURER, parameterSetting.Value);
					}
					else if (parameterSetting.Name.Equals("description"))
					{
						setInternalParameter(familyManager, BuiltInParameter.ALL_MODEL_DESCRIPTION, parameterSetting.Value);
						setInternalParameter(familyManager, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, parameterSetting.Value);
					}
					else if (parameterSetting.Name.Equals("itemNumber"))
					{
						setInternalParameter(familyManager, BuiltInParameter.ALL_MODEL_MODEL, parameterSetting.Value);

						// Item number is also stored in a text parameter named after the vendor,
						// e.g. vendor "Acme" gives "Acme Artikel Nummer".
						String artikelNumberLabel = String.Format("{0} {1}", m_settings.vendor(), "Artikel Nummer");
						setCustomParameter(familyManager, definitionFile, RevitUtils.ParameterType.Text, artikelNumberLabel, parameterSetting.Value);
					}
					else if (parameterSetting.Name.Equals("url"))
					{
						setInternalParameter(familyManager, BuiltInParameter.ALL_MODEL_URL, parameterSetting.Value);
					}
				}
			}

			return success;
		}
		protected void setInternalParameter(FamilyManager familyManager, BuiltInParameter builtInParam, string value)
		{
			FamilyParameter parameter = familyManager.get_Parameter(builtInParam);
			// Absent or formula-driven parameters are skipped, leaving the family unchanged.
			if (parameter != null && !parameter.IsDeterminedByFormula)
			{
				familyManager.Set(parameter, value);
			}
		}
		/// <summary>
		/// An existing family parameter with this name just gets the raw string. Otherwise the
		/// shared definition's type decides how the value is converted. A value that fails to parse
		/// adds an error remark and no parameter.
		/// </summary>
		protected void setCustomParameter(FamilyManager familyManager, DefinitionFile definitionFile, RevitUtils.ParameterType paramType, string parameterName, string value)
		{
			ExternalDefinition exDefinition = ParameterUtils.FindDefinition(definitionFile, Globals.ParameterDefinitionGroup, parameterName, paramType, true);

			FamilyParameter familyParameter = null;
			foreach (FamilyParameter parameter in familyManager.GetParameters())
			{
				if (parameter.Definition.Name == parameterName)
				{
					familyParameter = parameter;
					break;
				}
			}
			if (familyParameter != null)
			{
				familyManager.Set(familyParameter, value);
				return;
			}

			exDefinition = ParameterUtils.FindDefinition(definitionFile, Globals.ParameterDefinitionGroup, parameterName);
			if (RevitUtils.definitionMatchesType(exDefinition, RevitUtils.ParameterType.Number))
			{
				double doubleValue = 0.0;
				if (double.TryParse(value, NumberStyles.Any, s_cultureUS, out doubleValue))
				{
					ParameterUtils.SetParameter(familyManager, exDefinition, BuiltInParameterGroup.PG_IDENTITY_DATA, doubleValue);
				}
				else
				{
					Remark.addRemark(RemarkLevel.Error, "InvalidParameter", String.Format("Parameter '{0}' has invalid double value: '{1}'!", parameterName, value));
				}
			}
			else if (RevitUtils.definitionMatchesType(exDefinition, RevitUtils.ParameterType.Integer))
			{
				int intValue = 0;
				// Integer parsing uses the current culture, unlike the number branch.
				if (int.TryParse(value, out intValue))
				{
					ParameterUtils.SetParameter(familyManager, exDefinition, BuiltInParameterGroup.PG_IDENTITY_DATA, intValue);
				}
				else
				{
					Remark.addRemark(RemarkLevel.Error, "InvalidParameter", String.Format("Parameter '{0}' has invalid integer value: '{1}'!", parameterName, value));
				}
			}
			else
			{
				ParameterUtils.SetParameter(familyManager, exDefinition, BuiltInParameterGroup.PG_IDENTITY_DATA, value);
			}
		}

		/// <summary>
		/// Clears every .rfa left in the communication folder before a new one is saved there.
		/// </summary>
		protected void deleteOldFamilies()
		{
			string[] filenames = Directory.GetFiles(m_communicationDirectory, "*.rfa");
			foreach (string filename in filenames)
			{
				File.Delete(filename);
			}
		}
		protected bool loadFamily()
		{
			Family family = null;

			// Saved under the family name, e.g. family "Desk" gives "<folder>\Desk.rfa".
			String path = m_communicationDirectory + "\\" + m_settings.FamilyName + ".rfa";
			bool success = RevitUtils.saveDocumentAs(m_familyDocument, path, true);
			if (success)
			{
				Category category = m_familyDocument.OwnerFamily.FamilyCategory;
				// Category is read before Close, while the document is still open.
				m_categoryBrowserName = String.Format("{0}/{1} - {2}", category.Name, m_settings.FamilyName, m_settings.FamilyTypeName);

				m_familyDocument.Close();
				// Loads the saved file into the active project document, not into the document
				// passed to createFromXml.
				success = m_revitApp.ActiveUIDocument.Document.LoadFamily(path, out family);
			}

			return success && (family != null);
		}
		protected bool setFromExistingFamily(Document document, string familyName)
		{
			Family family = findFamily(document, familyName);
			if (family != null)
			{
				Category category = family.FamilyCategory;
				m_categoryBrowserName = String.Format("{0}/{1} - {2}", category.Name, m_settings.FamilyName, m_settings.FamilyTypeName);
			}

			return (family != null);
		}
		protected string familyTemplate()
		{
			return PlugIn.Instance.FamilyTemplateCache.getFullname(m_revitApp, m_settings.FamilyTemplateFilename);
		}


		/// <summary>
		/// Tries a 3D view, then a plan view, then any other view; each step creates a view when
		/// none exists and returns null if creation throws.
		/// </summary>
		private View getView()
		{
			View view = get3DView();
			if (view == null)
			{
				view = get2DView();
			}
			if (view == null)
			{
				view = getAnyView();
			}

			return view;
		}
		private View get3DView()
		{
			View3D view = null;

			List<Element> viewElems = new List<Element>();
			FilteredElementCollector collector = new FilteredElementCollector(m_familyDocument);
			FilteredElementCollector elemCollector = collector.OfClass(typeof(View3D));
			var query = from elem in elemCollector let viewElem = elem as View3D where viewElem != null && !viewElem.IsTemplate select elem;
			viewElems = query.ToList<Element>();

			if (viewElems.Count == 0)
			{
				try
				{
					// New 3D view is created with direction (0, 0, 1).
					view = (View3D)RevitUtils.create3DView(m_familyDocument, new XYZ(0, 0, 1));
				}
				catch (System.Exception)
				{
					view = null;
				}
			}
			else
			{
				view = (View3D)viewElems[0];
			}

			return view;
		}
		private View get2DView()
		{
			View view = null;

			List<Element> viewElems = new List<Element>();
			FilteredElementCollector collector = new FilteredElementCollector(m_familyDocument);
			FilteredElementCollector elemCollector = collector.OfClass(typeof(ViewPlan));
			var query = from elem in elemCollector let viewElem = elem as ViewPlan where viewElem != null && !viewElem.IsTemplate select elem;
			viewElems = query.ToList<Element>();

			if (viewElems.Count == 0)
			{
				try
				{
					view = RevitUtils.create2DView(m_familyDocument);
				}
				catch (System.Exception)
				{
					view = null;
				}
			}
			else
			{
				view = (ViewPlan)viewElems[0];
			}

			return view;
		}
		private View getAnyView()
		{
			View view = null;

			List<Element> docViews = new List<Element>();
			FilteredElementCollector collector = new FilteredElementCollector(m_familyDocument);
			FilteredElementCollector docViewCollector = collector.OfClass(typeof(View));
			var query = from elem in docViewCollector let viewElem = elem as View where viewElem != null && !viewElem.IsTemplate select elem;
			docViews = query.ToList<Element>();

			if (docViews.Count == 0)
			{
				try
				{
					view = RevitUtils.create2DView(m_familyDocument);
				}
				catch (System.Exception)
				{
					view = null;
				}
			}
			else
			{
				// Keeps overwriting, so the last non-sheet view wins; if all views are sheets the
				// result is null.
				for (int i = 0; i < docViews.Count; i++)
				{
					if (!typeof(ViewSheet).IsInstanceOfType(docViews[i]))
					{
						view = (View)docViews[i];
					}
				}
			}

			return view;
		}

		/// <summary>
		/// Deletes any old complete.xml, then writes progress.tmp holding only an empty Progress
		/// element.
		/// </summary>
		private void startCommunication()
		{
			deleteFile(s_completeFilename);

			string filepath = Path.Combine(m_communicationDirectory, s_progressFilename);
			XmlWriterSettings writerSettings = new System.Xml.XmlWriterSettings();
			writerSettings.Encoding = System.Text.Encoding.UTF8;
			writerSettings.Indent = true;
			writerSettings.IndentChars = "  ";
			writerSettings.NewLineOnAttributes = false;

			XmlWriter xmlWriter = System.Xml.XmlWriter.Create(filepath, writerSettings);
			xmlWriter.WriteStartElement("Progress");
			xmlWriter.WriteEndElement();
			xmlWriter.Flush();
			xmlWriter.Close();
		}
		/// <summary>
		/// complete.xml is written before progress.tmp is removed.
		/// </summary>
		private void endCommunication(bool success)
		{
			createCompleteFile(success);
			deleteFile(s_progressFilename);
		}
		private void deleteFile(string filename)
		{
			FileInfo fileInfo = new FileInfo(Path.Combine(m_communicationDirectory, filename));
			if (fileInfo.Exists)
			{
				fileInfo.Delete();
			}
		}
		private void createCompleteFile(bool success)
		{
			string filepath = Path.Combine(m_communicationDirectory, s_completeFilename);

			XmlWriterSettings writerSettings = new System.Xml.XmlWriterSettings();
			writerSettings.Encoding = System.Text.Encoding.UTF8;
			writerSettings.Indent = true;
			writerSettings.IndentChars = "  ";
			writerSettings.NewLineOnAttributes = false;

			XmlWriter xmlWriter = System.Xml.XmlWriter.Create(filepath, writerSettings);
			// Root element RevitImport with status "success" or "failed", followed by any remarks.
			xmlWriter.WriteStartElement("RevitImport");
			if (success)
			{
				xmlWriter.WriteAttributeString("status", "success");
			}
			else
			{
				xmlWriter.WriteAttributeString("status", "failed");
			}

			writeRemarks(xmlWriter, Remark.remarks());

			xmlWriter.WriteEndElement();
			xmlWriter.Flush();
			xmlWriter.Close();
		}
		private void writeRemarks(XmlWriter writer, List<Remark> remarks)
		{
			// The Remarks element is left out entirely when there are none.
			if (remarks.Count > 0)
			{
				writer.WriteStartElement("Remarks");
				foreach (Remark remark in remarks)
				{
					writer.WriteStartElement("Remark");
					writer.WriteAttributeString("level", remark.Level.ToString());
					writer.WriteAttributeString("id", remark.Id);
					writer.WriteAttributeString("message", remark.Message);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}
	}
}
