/*
 * Keeps Revit-readable copies of the bundled .rft family templates in a configuration folder for
 * each Revit version. A file is copied only when its copy is missing, and the whole cache is
 * emptied when its stored plug-in version differs from the running one. Copying opens the template
 * as a family document and saves it under the cache path, so each cached file is saved by the
 * running Revit.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.IO;

namespace SyveVex
{
	public class FamilyTemplateCache
	{
		private string m_sourcePath;
		private string m_destinationPath;

		public FamilyTemplateCache(ControlledApplication application)
		{
			string versionNumber = application.VersionNumber;
			m_sourcePath			= Path.Combine(PlugIn.assemblyPath(),			"Resources");
			m_destinationPath = Path.Combine(PlugIn.Instance.configurationPath(), versionNumber);
			m_destinationPath = Path.Combine( m_destinationPath, "Resources");
		}

		/// <summary>
		/// Returns the cache path even when the source template is missing and nothing could be
		/// copied.
		/// </summary>
		public string getFullname(UIApplication application, string filename)
		{
			updateCache(application, filename);
			return Path.Combine(m_destinationPath, filename);
		}

		/// <summary>
		/// Caches each .rft in the source folder and returns their cache paths.
		/// </summary>
		public string[] collectTemplateFilenames(UIApplication application)
		{
			string[] filepaths = Directory.GetFiles(m_sourcePath, "*.rft");
			string[] filenames = new string[filepaths.Length];

			for (int i = 0; i < filepaths.Length; ++i)
			{
				FileInfo fileInfo = new FileInfo(filepaths[i]);
				filenames[i] = getFullname(application, fileInfo.Name);
			}

			return filenames;
		}

		private void checkCacheVersion()
		{
			string plugInVersionNumber = PlugIn.Instance.getVersion();
			string cacheInfoFile = Path.Combine(m_destinationPath, "CacheInfo.txt");
			if (Directory.Exists(m_destinationPath))
			{
				// A cache folder without CacheInfo.txt is treated as stale and emptied.
				bool deleteContents = true;
				if (File.Exists(cacheInfoFile))
				{
					string versionNumber = File.ReadAllText(cacheInfoFile);
					deleteContents = (plugInVersionNumber != versionNumber);
				}

				if (deleteContents)
				{
					string[] filepaths = Directory.GetFiles(m_destinationPath);
					foreach (string filepath in filepaths)
					{
						// Deletes files only, CacheInfo.txt included, so it is rewritten below
						// with the current version.
						File.Delete(filepath);
					}
				}
			}

			if (!File.Exists(cacheInfoFile))
			{
				if (!Directory.Exists(m_destinationPath))
				{
					Directory.CreateDirectory(m_destinationPath);
				}

				File.WriteAllText(cacheInfoFile, plugInVersionNumber);
			}
		}
		private void updateCache(UIApplication application, string filename)
		{
			checkCacheVersion();

			string destinationFile = Path.Combine(m_destinationPath, filename);
			if (!File.Exists(destinationFile))
			{
				string sourceFile = Path.Combine(m_sourcePath, filename);
				copyAndUpgradeFile(application, sourceFile, destinationFile);
			}
		}
		private void copyAndUpgradeFile(UIApplication application, string sourceFile, string destinationFile)
		{
			if (File.Exists(sourceFile))
			{
				if (!Directory.Exists(m_destinationPath))
				{
					Directory.CreateDirectory(m_destinationPath);
				}

				Document document = application.Application.NewFamilyDocument(sourceFile);
				if (null != document)
				{
					document.SaveAs(destinationFile);
					document.Close(false);
				}
			}
		}
	}
}
