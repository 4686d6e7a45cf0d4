/*
 * Imports the fine-detail DWG into the given view of the family document. Only when the import
 * succeeds and rotation is on, it rotates the imported element by the stored angle in radians
 * about a coordinate axis through the origin, with the Z axis as the fallback for any other
 * setting.
 */
using Autodesk.Revit.DB;

using View = Autodesk.Revit.DB.View;

namespace SyveVex
{
	internal partial class FamilyCreator
	{
		protected bool importDWG(View view)
		{
			ElementId elementId;
			bool success = m_familyDocument.Import(m_settings.getDwgFilename(Settings.Detailing.Fine), new DWGImportOptions(), view, out elementId);

			AppSettings appSettings = PlugIn.Instance.AppSettings;
			if (success && appSettings.EnableRotation)
			{
				XYZ direction = new XYZ(0, 0, 1);
				if (appSettings.Rotation == AppSettings.RotationType.XAxis)
				{
					direction = new XYZ(1, 0, 0);
				}
				else if (appSettings.Rotation == AppSettings.RotationType.YAxis)
				{
					direction = new XYZ(0, 1, 0);
				}
				Line axis = Line.CreateBound(new XYZ(0, 0, 0), direction);
				ElementTransformUtils.RotateElement(m_familyDocument, elementId, axis, appSettings.RotationAngle);
			}

			return success;
		}
	}
}
