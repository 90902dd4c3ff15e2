namespace Selbedex.AdvInstVSIntegration
{
    partial class AdvInstDebugPropertyControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.UwpAppsComboBox = new System.Windows.Forms.ComboBox();
            this.EnableDebugCheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.ArchitecturesComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // UwpAppsComboBox
            // 
            this.UwpAppsComboBox.DisplayMember = "ID";
            this.UwpAppsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.UwpAppsComboBox.Enabled = false;
            this.UwpAppsComboBox.FormattingEnabled = true;
            this.UwpAppsComboBox.Location = new System.Drawing.Point(150, 46);
            this.UwpAppsComboBox.Name = "UwpAppsComboBox";
            this.UwpAppsComboBox.Size = new System.Drawing.Size(400, 28);
            this.UwpAppsComboBox.TabIndex = 1;
            this.UwpAppsComboBox.SelectedIndexChanged += new System.EventHandler(this.UwpAppsComboBox_SelectedIndexChanged);
            // 
            // EnableDebugCheckBox
            // 
            this.EnableDebugCheckBox.Location = new System.Drawing.Point(10, 10);
            this.EnableDebugCheckBox.Name = "EnableDebugCheckBox";
            this.EnableDebugCheckBox.Size = new System.Drawing.Size(500, 30);
            this.EnableDebugCheckBox.TabIndex = 0;
            this.EnableDebugCheckBox.Text = "Enable Uwp Debug";
            this.EnableDebugCheckBox.CheckedChanged += new System.EventHandler(this.EnableDebugCheckBox_CheckedChanged);
            this.EnableDebugCheckBox.Click += new System.EventHandler(this.EnableDebugCheckBox_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 50);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(112, 20);
            this.label1.TabIndex = 2;
            this.label1.Text = "Application ID:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 91);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(90, 20);
            this.label2.TabIndex = 3;
            this.label2.Text = "Architecure";
            // 
            // ArchitecturesComboBox
            // 
            this.ArchitecturesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ArchitecturesComboBox.Enabled = false;
            this.ArchitecturesComboBox.FormattingEnabled = true;
            this.ArchitecturesComboBox.Location = new System.Drawing.Point(150, 91);
            this.ArchitecturesComboBox.Name = "ArchitecturesComboBox";
            this.ArchitecturesComboBox.Size = new System.Drawing.Size(400, 28);
            this.ArchitecturesComboBox.TabIndex = 4;
            this.ArchitecturesComboBox.SelectedIndexChanged += new System.EventHandler(this.ArchitecturesComboBox_SelectedIndexChanged);
            // 
            // AdvInstDebugPropertyControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ArchitecturesComboBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.EnableDebugCheckBox);
            this.Controls.Add(this.UwpAppsComboBox);
            this.Name = "AdvInstDebugPropertyControl";
            this.Size = new System.Drawing.Size(587, 150);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ComboBox UwpAppsComboBox;
        private System.Windows.Forms.CheckBox EnableDebugCheckBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox ArchitecturesComboBox;
    }
}
