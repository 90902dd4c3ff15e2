using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Selbedex.AdvInstVSIntegration
{
    partial class AdvInstGeneralPropertyControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.OutputPathTextBox = new System.Windows.Forms.TextBox();
            this.OutputPathLabel = new System.Windows.Forms.Label();
            this.OutputPathBrowseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // OutputPathTextBox
            //
            this.OutputPathTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this, "OutputPath", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));

            this.OutputPathTextBox.Location = new System.Drawing.Point(150, 47);
            this.OutputPathTextBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.OutputPathTextBox.Name = "OutputPathTextBox";
            this.OutputPathTextBox.Size = new System.Drawing.Size(400, 26);
            this.OutputPathTextBox.TabIndex = 1;
            //
            // OutputPathLabel
            //
            this.OutputPathLabel.AutoSize = true;
            this.OutputPathLabel.Location = new System.Drawing.Point(10, 50);
            this.OutputPathLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.OutputPathLabel.Name = "OutputPathLabel";
            this.OutputPathLabel.Size = new System.Drawing.Size(98, 20);
            this.OutputPathLabel.TabIndex = 0;
            this.OutputPathLabel.Text = "Output path:";
            //
            // OutputPathBrowseButton
            //
            this.OutputPathBrowseButton.Location = new System.Drawing.Point(561, 45);
            this.OutputPathBrowseButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.OutputPathBrowseButton.Name = "OutputPathBrowseButton";
            this.OutputPathBrowseButton.Size = new System.Drawing.Size(112, 30);
            this.OutputPathBrowseButton.TabIndex = 2;
            this.OutputPathBrowseButton.Text = "Browse...";
            this.OutputPathBrowseButton.UseVisualStyleBackColor = true;
            this.OutputPathBrowseButton.Click += new System.EventHandler(this.OnBrowseOutputPath);
            //
            // AdvInstGeneralPropertyControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.OutputPathBrowseButton);
            this.Controls.Add(this.OutputPathLabel);
            this.Controls.Add(this.OutputPathTextBox);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "AdvInstGeneralPropertyControl";
            this.Size = new System.Drawing.Size(695, 112);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox        OutputPathTextBox;
        private System.Windows.Forms.Label          OutputPathLabel;
        private System.Windows.Forms.Button         OutputPathBrowseButton;
    }
}
