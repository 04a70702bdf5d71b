/*
 * A dialog whose OK and Cancel buttons set its DialogResult, with three radio buttons that write
 * the public paper_type field: 0 for custom, 1 for A3, 2 for A4. The handlers are wired in
 * InitializeComponent, and the constructor starts from the custom choice.
 */
using PaintDotNet;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace PaintDotNet
{
    public class NewFileDialog2 : Form
    {
        /// <summary>
        /// Written only by the constructor and the three CheckedChanged handlers.
        /// </summary>
        public int paper_type;
        private IContainer components;
        private Button okButton;
        private Button cancelButton;
        private GroupBox papertype_groupBox;
        private RadioButton custom_radioButton;
        private RadioButton a4_radioButton;
        private RadioButton a3_radioButton;

        public NewFileDialog2()
        {
            this.InitializeComponent();
            paper_type = 0;
            // Checking custom also fires its handler, which writes 0 again.
            custom_radioButton.Checked = true;
            this.Icon = Utility.ImageToIcon(PdnResources.GetImage("Icons.MenuFileNewIcon.png"), Utility.TransparentKey);
            // Replaces the title set in InitializeComponent with a resource string.
            this.Text = PdnResources.GetString("NewFileDialog.Text");
        }
        private void a3_radioButton_CheckedChanged(object sender, EventArgs e)
        {
            paper_type = 1;
        }

        private void a4_radioButton_CheckedChanged(object sender, EventArgs e)
        {
            paper_type = 2;
        }

        private void custom_radioButton_CheckedChanged(object sender, EventArgs e)
        {
            paper_type = 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.papertype_groupBox = new System.Windows.Forms.GroupBox();
            this.custom_radioButton = new System.Windows.Forms.RadioButton();
            this.a4_radioButton = new System.Windows.Forms.RadioButton();
            this.a3_radioButton = new System.Windows.Forms.RadioButton();
            this.papertype_groupBox.SuspendLayout();
            this.SuspendLayout();
            // okButton
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(105, 165);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "确定";
            this.okButton.UseVisualStyleBackColor = true;
            // cancelButton
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(186, 165);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "取消";
            this.cancelButton.UseVisualStyleBackColor = true;
            // papertype_groupBox
            this.papertype_groupBox.Controls.Add(this.custom_radioButton);
            this.papertype_groupBox.Controls.Add(this.a4_radioButton);
            this.papertype_groupBox.Controls.Add(this.a3_radioButton);
            this.papertype_groupBox.Location = new System.Drawing.Point(28, 43);
            this.papertype_groupBox.Name = "papertype_groupBox";
            this.papertype_groupBox.Size = new System.Drawing.Size(200, 100);
            this.papertype_groupBox.TabIndex = 2;
            this.papertype_groupBox.TabStop = false;
            this.papertype_groupBox.Text = "纸张大小";
            // custom_radioButton
            this.custom_radioButton.AutoSize = true;
            this.custom_radioButton.Location = new System.Drawing.Point(7, 67);
            this.custom_radioButton.Name = "custom_radioButton";
            this.custom_radioButton.Size = new System.Drawing.Size(59, 16);
            this.custom_radioButton.TabIndex = 2;
            this.custom_radioButton.TabStop = true;
            this.custom_radioButton.Text = "自定义";
            this.custom_radioButton.UseVisualStyleBackColor = true;
            this.custom_radioButton.CheckedChanged += new System.EventHandler(this.custom_radioButton_CheckedChanged);
            // a4_radioButton
            this.a4_radioButton.AutoSize = true;
            this.a4_radioButton.Location = new System.Drawing.Point(7, 44);
            this.a4_radioButton.Name = "a4_radioButton";
            this.a4_radioButton.Size = new System.Drawing.Size(35, 16);
            this.a4_radioButton.TabIndex = 1;
            this.a4_radioButton.TabStop = true;
            this.a4_radioButton.Text = "A4";
            this.a4_radioButton.UseVisualStyleBackColor = true;
            this.a4_radioButton.CheckedChanged += new System.EventHandler(this.a4_radioButton_CheckedChanged);
            // a3_radioButton
            this.a3_radioButton.AutoSize = true;
            this.a3_radioButton.Location = new System.Drawing.Point(7, 21);
            this.a3_radioButton.Name = "a3_radioButton";
            this.a3_radioButton.Size = new System.Drawing.Size(35, 16);
            this.a3_radioButton.TabIndex = 0;
            this.a3_radioButton.TabStop = true;
            this.a3_radioButton.Text = "A3";
            this.a3_radioButton.UseVisualStyleBackColor = true;
            this.a3_radioButton.CheckedChanged += new System.EventHandler(this.a3_radioButton_CheckedChanged);
            // NewFileDialog2
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(273, 196);
            this.Controls.Add(this.papertype_groupBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Name = "NewFileDialog2";
            this.Text = "新建";
            this.papertype_groupBox.ResumeLayout(false);
            this.papertype_groupBox.PerformLayout();
            this.ResumeLayout(false);

        }

    }
}
