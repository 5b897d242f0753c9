namespace PW_ZALLERA
{
    partial class FrmAttach
    {
        private System.Windows.Forms.ComboBox comboBox_SavedSearches;
        private System.Windows.Forms.ListBox listBox_Documents;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button button_Ok;

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.comboBox_SavedSearches = new System.Windows.Forms.ComboBox();
            this.listBox_Documents = new System.Windows.Forms.ListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.button_Ok = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBox_SavedSearches
            // 
            this.comboBox_SavedSearches.FormattingEnabled = true;
            this.comboBox_SavedSearches.Location = new System.Drawing.Point(135, 19);
            this.comboBox_SavedSearches.Name = "comboBox_SavedSearches";
            this.comboBox_SavedSearches.Size = new System.Drawing.Size(267, 21);
            this.comboBox_SavedSearches.TabIndex = 0;
            this.comboBox_SavedSearches.SelectedIndexChanged += new System.EventHandler(this.comboBox_SavedSearches_SelectedIndexChanged);
            // 
            // listBox_Documents
            // 
            this.listBox_Documents.FormattingEnabled = true;
            this.listBox_Documents.Location = new System.Drawing.Point(135, 19);
            this.listBox_Documents.Name = "listBox_Documents";
            this.listBox_Documents.Size = new System.Drawing.Size(263, 173);
            this.listBox_Documents.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.comboBox_SavedSearches);
            this.groupBox1.Location = new System.Drawing.Point(15, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(408, 63);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Sparade sökningar";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(82, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Välj en sökning:";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.listBox_Documents);
            this.groupBox2.Location = new System.Drawing.Point(15, 193);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(407, 211);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Dokument";
            // 
            // groupBox3
            // 
            this.groupBox3.Location = new System.Drawing.Point(15, 85);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(407, 88);
            this.groupBox3.TabIndex = 4;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Område";
            // 
            // button_Ok
            // 
            this.button_Ok.Location = new System.Drawing.Point(283, 417);
            this.button_Ok.Name = "button_Ok";
            this.button_Ok.Size = new System.Drawing.Size(128, 36);
            this.button_Ok.TabIndex = 5;
            this.button_Ok.Text = "Ok";
            this.button_Ok.UseVisualStyleBackColor = true;
            this.button_Ok.Click += new System.EventHandler(this.button_Ok_Click);
            // 
            // FrmAttach
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(435, 465);
            this.Controls.Add(this.button_Ok);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "FrmAttach";
            this.Text = "FrmAttach";
            this.Load += new System.EventHandler(this.FrmAttach_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
