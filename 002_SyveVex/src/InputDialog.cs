/*
 * A small modal prompt laid out entirely in its constructor. Callers set the title, prompt and
 * initial value through the properties, show it with ShowDialog and read Value after OK.
 */
using System.Windows.Forms;

namespace SyveVex
{
    public class InputDialog : Form
    {
        private Label lblPrompt;
        private TextBox ebValue;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// The dialog's title.
        /// </summary>
        public new string Name
        {
            // This hides Control.Name instead of overriding it, so code holding the dialog as a
            // Form or Control reads the control's name rather than the title.
            get { return Text; }
            set { Text = value; }
        }

        public string Prompt
        {
            get { return lblPrompt.Text; }
            set { lblPrompt.Text = value; }
        }

        public string Value
        {
            get { return ebValue.Text; }
            set { ebValue.Text = value; }
        }

        public InputDialog()
        {
            lblPrompt = new Label { Name = "lblPrompt", Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(300, 20) };
            ebValue = new TextBox { Name = "ebValue", Location = new System.Drawing.Point(12, 36), Size = new System.Drawing.Size(300, 20) };
            // The buttons' DialogResult closes a modal dialog with that result, and AcceptButton
            // and CancelButton below let Enter and Escape do the same.
            btnOK = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(156, 68) };
            btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(237, 68) };
            Controls.AddRange(new Control[] { lblPrompt, ebValue, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(324, 103);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
        }
    }
}
