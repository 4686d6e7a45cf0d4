/*
 * Load copies the shared settings into the controls and fills the template list, and the OK click
 * copies the controls back. Only btnOK_Click writes the settings, so Cancel or closing the form
 * leaves them untouched. The buttons' DialogResult values close the form when it is shown with
 * ShowDialog.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Windows.Forms;

namespace SyveVex
{
    /// <summary>
    /// Edits PlugIn.Instance.AppSettings: the rotation of imported drawings (the angle is shown in
    /// degrees, AppSettings keeps radians) and the family template; OK writes the choices back.
    /// </summary>
    public partial class AppSettingDialog : Form
    {
        private UIApplication m_revitApp;

        public AppSettingDialog(UIApplication revitApp)
        {
            m_revitApp = revitApp;
            InitializeComponent();
        }

        private void AppSettingDialog_Load(object sender, EventArgs e)
        {
            AppSettings appSettings = PlugIn.Instance.AppSettings;
            Text = PlugIn.Instance.Translations.get("BCL.ApplicationName");
            cbEnableRotation.Checked = appSettings.EnableRotation;
            rbXAxis.Checked = appSettings.Rotation == AppSettings.RotationType.XAxis;
            rbYAxis.Checked = appSettings.Rotation == AppSettings.RotationType.YAxis;
            rbZAxis.Checked = appSettings.Rotation == AppSettings.RotationType.ZAxis;
            // Rounded to one place to match the spinner's DecimalPlaces, so PI/2 shows as 90.0. A
            // stored angle outside the spinner's 0 to 360 range makes this assignment throw.
            nudAngle.Value = (decimal)Math.Round(appSettings.RotationAngle * 180.0 / Math.PI, 1);

            foreach (string filename in PlugIn.Instance.FamilyTemplateCache.collectTemplateFilenames(m_revitApp))
            {
                // Each template is opened as a family document only to read its category for the
                // list entry, then closed without saving.
                Document template = m_revitApp.Application.NewFamilyDocument(filename);
                RevitTemplateListItem item = new RevitTemplateListItem(filename, template.OwnerFamily.FamilyCategory.Name);
                template.Close(false);
                cbTemplate.Items.Add(item);
                // Matched by bare file name because that is the form OK stores; with no match,
                // nothing is selected.
                if (Path.GetFileNameWithoutExtension(filename) == appSettings.TemplateFilename)
                {
                    cbTemplate.SelectedItem = item;
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            AppSettings appSettings = PlugIn.Instance.AppSettings;
            appSettings.EnableRotation = cbEnableRotation.Checked;
            // With no radio button checked, the Z axis is stored.
            if (rbXAxis.Checked)
            {
                appSettings.Rotation = AppSettings.RotationType.XAxis;
            }
            else if (rbYAxis.Checked)
            {
                appSettings.Rotation = AppSettings.RotationType.YAxis;
            }
            else
            {
                appSettings.Rotation = AppSettings.RotationType.ZAxis;
            }
            // Degrees back to radians, e.g. 45.0 becomes about 0.7854.
            appSettings.RotationAngle = (double)nudAngle.Value * Math.PI / 180.0;

            RevitTemplateListItem item = cbTemplate.SelectedItem as RevitTemplateListItem;
            // With the list empty or nothing selected, the stored template name is kept.
            if (item != null)
            {
                appSettings.TemplateFilename = Path.GetFileNameWithoutExtension(item.Filename);
            }
        }
    }
}
