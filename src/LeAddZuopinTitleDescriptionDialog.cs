/*
 * Collects a title, a description and a category subfolder for a piece of work before upload, in a
 * fixed-size form where Accept returns DialogResult.OK and Cancel returns DialogResult.Cancel.
 * Callers may prefill the text through the setters and may call DisableZuopinCategoryEdit to show
 * a fixed folder in place of the combo box. After the dialog closes, they read the values back
 * through the getters. The Load handler and both TextChanged handlers share one rule for the
 * Accept button.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PaintDotNet 
{
    public class LeAddZuopinTitleDescriptionDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label leZuopinTitleLabel;
        private System.Windows.Forms.Label leZuopinDescriptionLabel;
        private System.Windows.Forms.TextBox leZuopinTitleTextBox;
        private System.Windows.Forms.TextBox leZuopinDescriptionTextBox;
        private System.Windows.Forms.Button buttonAccept;
        private System.Windows.Forms.Button buttonCancle;
        private System.Windows.Forms.Label leZuopinCategoryLabel;
        private System.Windows.Forms.ComboBox leZuopinCategoryComboBox;
        private System.Windows.Forms.Label leZuopinCategoryLabelComments;

        public LeAddZuopinTitleDescriptionDialog()
        {
            InitializeComponent();
        }

        private void LeAddZuopinTitleDescriptionDialog_Load(object sender, System.EventArgs e)
        {
            // Upload needs both a title and a description. The text handlers keep the button
            // enabled only while both are non-empty.
            if (leZuopinTitleTextBox.Text.Length <= 0||
                leZuopinDescriptionTextBox.Text.Length <= 0)
            {
                buttonAccept.Enabled = false;
            }
        }

        public string GetZuopinTitle()
        {
            return leZuopinTitleTextBox.Text;
        }

        public void SetZuopinTitle(string lhTitle)
        {
            // A null argument leaves the current text as it is. A changed value raises
            // TextChanged, which re-checks the Accept button.
            if (lhTitle != null)
            {
                this.leZuopinTitleTextBox.Text = lhTitle;
            }
        }

        private void leZuopinTitleTextBox_TextChanged(object sender, System.EventArgs e)
        {
            // Both handlers test the same condition, so the button state is right whichever box
            // was edited last.
            buttonAccept.Enabled = leZuopinTitleTextBox.Text.Length > 0 &&
                leZuopinDescriptionTextBox.Text.Length > 0;
        }

        public string GetZuopinDescription()
        {
            return leZuopinDescriptionTextBox.Text;
        }

        public void SetZuopinDescription(string lhDescription)
        {
            if (lhDescription != null)
            {
                this.leZuopinDescriptionTextBox.Text = lhDescription;
            }
        }

        private void leZuopinDescriptionTextBox_TextChanged(object sender, System.EventArgs e)
        {
            buttonAccept.Enabled = leZuopinTitleTextBox.Text.Length > 0 &&
                leZuopinDescriptionTextBox.Text.Length > 0;
        }

        public void DisableZuopinCategoryEdit(string currentHuaFileDir)
        {
            // Null leaves the category controls visible and editable.
            if (currentHuaFileDir == null)
            {
                return;
            }
            leZuopinCategoryLabel.Text = "该作品的分类子目录： /";
            // An empty folder is shown as the root marker instead of a bare "/".
            if (currentHuaFileDir.Equals(string.Empty))
            {
                leZuopinCategoryLabel.Text +=" <根目录下>";
            }else
            {
                leZuopinCategoryLabel.Text +=currentHuaFileDir;
            }
            // Hiding only affects display; GetZuopinCategorDir still reads the combo box Text.
            leZuopinCategoryComboBox.Hide();
            leZuopinCategoryLabelComments.Hide();
        }

        /// <summary>
        /// Returns a relative subfolder path that always ends in '/', or null when the text is
        /// empty, longer than 100 characters, starts with '&lt;', '.' or a separator, or has a ".."
        /// step. For example, "人物\风景" becomes "人物/风景/".
        /// </summary>
        public string GetZuopinCategorDir()
        {
            if (leZuopinCategoryComboBox.Text.Length > 100)
            {
                return null;
            }
            // Checked before the Text[0] reads below, which would throw on an empty string.
            if (leZuopinCategoryComboBox.Text.Length == 0)
            {
                return null;
            }
            // The initial placeholder text and the "<...>" item both begin with '<', so an
            // untouched or "<...>" choice yields null.
            if (leZuopinCategoryComboBox.Text[0] == '<' ||
                leZuopinCategoryComboBox.Text[0] == '.')
            {
                return null;
            }
            string categoryDir = leZuopinCategoryComboBox.Text.Replace('\\', '/');
            // Appending '/' lets a trailing ".." step match too: "a/.." becomes "a/../" and is
            // rejected. A leading ".." was already caught by the '.' test.
            if (categoryDir.StartsWith("/") || (categoryDir + "/").Contains("/../"))
            {
                return null;
            }
            if(categoryDir.EndsWith("/"))
            {
                return categoryDir;
            }
            return categoryDir + '/';
        }

        private void leZuopinCategoryComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
   
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The title is capped at 256 characters by MaxLength, and no limit is set here for the
        /// description. The combo box keeps the default DropDown style, so users can type any path
        /// as well as pick a listed one.
        /// </summary>
        private void InitializeComponent()
        {
            this.leZuopinTitleLabel = new System.Windows.Forms.Label();
            this.leZuopinDescriptionLabel = new System.Windows.Forms.Label();
            this.leZuopinTitleTextBox = new System.Windows.Forms.TextBox();
            this.leZuopinDescriptionTextBox = new System.Windows.Forms.TextBox();
            this.buttonAccept = new System.Windows.Forms.Button();
            this.buttonCancle = new System.Windows.Forms.Button();
            this.leZuopinCategoryLabel = new System.Windows.Forms.Label();
            this.leZuopinCategoryComboBox = new System.Windows.Forms.ComboBox();
            this.leZuopinCategoryLabelComments = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // leZuopinTitleLabel
            // 
            this.leZuopinTitleLabel.AutoSize = true;
            this.leZuopinTitleLabel.CausesValidation = false;
            this.leZuopinTitleLabel.Location = new System.Drawing.Point(12, 21);
            this.leZuopinTitleLabel.Name = "leZuopinTitleLabel";
            this.leZuopinTitleLabel.Size = new System.Drawing.Size(67, 13);
            this.leZuopinTitleLabel.TabIndex = 0;
            this.leZuopinTitleLabel.Text = "作品标题：";
            // 
            // leZuopinDescriptionLabel
            // 
            this.leZuopinDescriptionLabel.AutoSize = true;
            this.leZuopinDescriptionLabel.Location = new System.Drawing.Point(12, 80);
            this.leZuopinDescriptionLabel.Name = "leZuopinDescriptionLabel";
            this.leZuopinDescriptionLabel.Size = new System.Drawing.Size(91, 13);
            this.leZuopinDescriptionLabel.TabIndex = 2;
            this.leZuopinDescriptionLabel.Text = "作品说明文字：";
            // 
            // leZuopinTitleTextBox
            // 
            this.leZuopinTitleTextBox.Location = new System.Drawing.Point(15, 42);
            this.leZuopinTitleTextBox.MaxLength = 256;
            this.leZuopinTitleTextBox.Name = "leZuopinTitleTextBox";
            this.leZuopinTitleTextBox.Size = new System.Drawing.Size(256, 20);
            this.leZuopinTitleTextBox.TabIndex = 1;
            this.leZuopinTitleTextBox.WordWrap = false;
            this.leZuopinTitleTextBox.TextChanged += new System.EventHandler(this.leZuopinTitleTextBox_TextChanged);
            // 
            // leZuopinDescriptionTextBox
            // 
            this.leZuopinDescriptionTextBox.Location = new System.Drawing.Point(15, 99);
            this.leZuopinDescriptionTextBox.Multiline = true;
            this.leZuopinDescriptionTextBox.Name = "leZuopinDescriptionTextBox";
            this.leZuopinDescriptionTextBox.Size = new System.Drawing.Size(256, 107);
            this.leZuopinDescriptionTextBox.TabIndex = 3;
            this.leZuopinDescriptionTextBox.TextChanged += new System.EventHandler(this.leZuopinDescriptionTextBox_TextChanged);
            // 
            // buttonAccept
            // 
            this.buttonAccept.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonAccept.Location = new System.Drawing.Point(196, 304);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new System.Drawing.Size(75, 23);
            this.buttonAccept.TabIndex = 4;
            this.buttonAccept.Text = "上传作品";
            this.buttonAccept.UseVisualStyleBackColor = true;
            // 
            // buttonCancle
            // 
            this.buttonCancle.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancle.Location = new System.Drawing.Point(108, 304);
            this.buttonCancle.Name = "buttonCancle";
            this.buttonCancle.Size = new System.Drawing.Size(75, 23);
            this.buttonCancle.TabIndex = 5;
            this.buttonCancle.Text = "取消上传";
            this.buttonCancle.UseVisualStyleBackColor = true;
            // 
            // leZuopinCategoryLabel
            // 
            this.leZuopinCategoryLabel.AutoSize = true;
            this.leZuopinCategoryLabel.Location = new System.Drawing.Point(12, 225);
            this.leZuopinCategoryLabel.Name = "leZuopinCategoryLabel";
            this.leZuopinCategoryLabel.Size = new System.Drawing.Size(259, 13);
            this.leZuopinCategoryLabel.TabIndex = 6;
            this.leZuopinCategoryLabel.Text = "设置作品类别，作为作品上传后所在的子目录：";
            // 
            // leZuopinCategoryComboBox
            // 
            this.leZuopinCategoryComboBox.FormattingEnabled = true;
            this.leZuopinCategoryComboBox.Items.AddRange(new object[] {
            "随笔",
            "构图",
            "素描",
            "水彩",
            "油画",
            "人物",
            "风景",
            "物品",
            "部件",
            "字画",
            "书法",
            "<...>"});
            this.leZuopinCategoryComboBox.Location = new System.Drawing.Point(15, 262);
            this.leZuopinCategoryComboBox.Name = "leZuopinCategoryComboBox";
            this.leZuopinCategoryComboBox.Size = new System.Drawing.Size(256, 21);
            this.leZuopinCategoryComboBox.TabIndex = 8;
            this.leZuopinCategoryComboBox.Text = "<选择或填写作品的类别>";
            this.leZuopinCategoryComboBox.SelectedIndexChanged += new System.EventHandler(this.leZuopinCategoryComboBox_SelectedIndexChanged);
            // 
            // leZuopinCategoryLabelComments
            // 
            this.leZuopinCategoryLabelComments.AutoSize = true;
            this.leZuopinCategoryLabelComments.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F); 
            this.leZuopinCategoryLabelComments.Location = new System.Drawing.Point(13, 242);
            this.leZuopinCategoryLabelComments.Name = "leZuopinCategoryLabelComments";
            this.leZuopinCategoryLabelComments.Size = new System.Drawing.Size(240, 13);
            this.leZuopinCategoryLabelComments.TabIndex = 9;
            this.leZuopinCategoryLabelComments.Text = "(多级子目录可用 / 字符分割，总长度在100字节以内)";
            // 
            // LeAddZuopinTitleDescriptionDialog
            // 
            this.AcceptButton = this.buttonAccept;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.CancelButton = this.buttonCancle;
            this.ClientSize = new System.Drawing.Size(292, 343);
            this.Controls.Add(this.leZuopinCategoryLabelComments);
            this.Controls.Add(this.leZuopinCategoryComboBox);
            this.Controls.Add(this.leZuopinCategoryLabel);
            this.Controls.Add(this.buttonCancle);
            this.Controls.Add(this.buttonAccept);
            this.Controls.Add(this.leZuopinDescriptionTextBox);
            this.Controls.Add(this.leZuopinTitleTextBox);
            this.Controls.Add(this.leZuopinDescriptionLabel);
            this.Controls.Add(this.leZuopinTitleLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LeAddZuopinTitleDescriptionDialog";
            this.Text = "为你的作品添加标题和说明";
            this.Load += new System.EventHandler(this.LeAddZuopinTitleDescriptionDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
