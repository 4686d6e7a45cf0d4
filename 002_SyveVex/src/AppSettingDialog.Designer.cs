namespace SyveVex
{
    partial class AppSettingDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.cbEnableRotation = new System.Windows.Forms.CheckBox();
            this.rbXAxis = new System.Windows.Forms.RadioButton();
            this.rbYAxis = new System.Windows.Forms.RadioButton();
            this.rbZAxis = new System.Windows.Forms.RadioButton();
            this.lblAngle = new System.Windows.Forms.Label();
            this.nudAngle = new System.Windows.Forms.NumericUpDown();
            this.lblTemplate = new System.Windows.Forms.Label();
            this.cbTemplate = new System.Windows.Forms.ComboBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudAngle)).BeginInit();
            this.SuspendLayout();
            // 
            // cbEnableRotation
            // 
            this.cbEnableRotation.Location = new System.Drawing.Point(12, 12);
            this.cbEnableRotation.Name = "cbEnableRotation";
            this.cbEnableRotation.Size = new System.Drawing.Size(300, 20);
            this.cbEnableRotation.Text = "Rotate the imported drawing";
            // 
            // rbXAxis
            // 
            this.rbXAxis.Location = new System.Drawing.Point(30, 38);
            this.rbXAxis.Name = "rbXAxis";
            this.rbXAxis.Size = new System.Drawing.Size(80, 20);
            this.rbXAxis.Text = "X axis";
            // 
            // rbYAxis
            // 
            this.rbYAxis.Location = new System.Drawing.Point(116, 38);
            this.rbYAxis.Name = "rbYAxis";
            this.rbYAxis.Size = new System.Drawing.Size(80, 20);
            this.rbYAxis.Text = "Y axis";
            // 
            // rbZAxis
            // 
            this.rbZAxis.Location = new System.Drawing.Point(202, 38);
            this.rbZAxis.Name = "rbZAxis";
            this.rbZAxis.Size = new System.Drawing.Size(80, 20);
            this.rbZAxis.Text = "Z axis";
            // 
            // lblAngle
            // 
            this.lblAngle.Location = new System.Drawing.Point(30, 66);
            this.lblAngle.Name = "lblAngle";
            this.lblAngle.Size = new System.Drawing.Size(120, 20);
            this.lblAngle.Text = "Angle (degrees):";
            // 
            // nudAngle
            // 
            this.nudAngle.DecimalPlaces = 1;
            this.nudAngle.Location = new System.Drawing.Point(156, 64);
            this.nudAngle.Maximum = new decimal(new int[] { 360, 0, 0, 0 });
            this.nudAngle.Name = "nudAngle";
            this.nudAngle.Size = new System.Drawing.Size(80, 20);
            // 
            // lblTemplate
            // 
            this.lblTemplate.Location = new System.Drawing.Point(12, 100);
            this.lblTemplate.Name = "lblTemplate";
            this.lblTemplate.Size = new System.Drawing.Size(120, 20);
            this.lblTemplate.Text = "Family template:";
            // 
            // cbTemplate
            // 
            this.cbTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTemplate.Location = new System.Drawing.Point(138, 98);
            this.cbTemplate.Name = "cbTemplate";
            this.cbTemplate.Size = new System.Drawing.Size(174, 21);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(156, 136);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(237, 136);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "Cancel";
            // 
            // AppSettingDialog
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(324, 171);
            this.Controls.Add(this.cbEnableRotation);
            this.Controls.Add(this.rbXAxis);
            this.Controls.Add(this.rbYAxis);
            this.Controls.Add(this.rbZAxis);
            this.Controls.Add(this.lblAngle);
            this.Controls.Add(this.nudAngle);
            this.Controls.Add(this.lblTemplate);
            this.Controls.Add(this.cbTemplate);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AppSettingDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.AppSettingDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nudAngle)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.CheckBox cbEnableRotation;
        private System.Windows.Forms.RadioButton rbXAxis;
        private System.Windows.Forms.RadioButton rbYAxis;
        private System.Windows.Forms.RadioButton rbZAxis;
        private System.Windows.Forms.Label lblAngle;
        private System.Windows.Forms.NumericUpDown nudAngle;
        private System.Windows.Forms.Label lblTemplate;
        private System.Windows.Forms.ComboBox cbTemplate;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
