/*
 * A confirmation dialog that shows the documents in DocumentList and lets the user untick the ones
 * to drop. On load, every document becomes a checked row and the rows are sorted. Select All and
 * Deselect All set every checkbox at once. OK removes each unchecked document from DocumentList,
 * then closes with OK, so the caller reads the trimmed list from the same object. Cancel closes
 * without changing the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Bentley.Services.Core.PW;


namespace PW_ZALLERA
{
    public class AttachmentPreviewDialog : Form
    {
        #region member variables
        private ListViewColumnSorter lvwColumnSorter;
        private Button _cancelButton;
        private Button _okButton;
        private Button _selectAllButton;
        private Button _deSelectAllButton;
        private ListView _documentListView;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private IContainer components = null;
        #endregion

        #region properties
        /// <summary>
        /// Must be set before the form loads, because the load handler enumerates it. OK edits this
        /// list in place rather than building a new one.
        /// </summary>
        public List<Document> DocumentList { get; set; }
        #endregion

        #region constructors
        public AttachmentPreviewDialog()
        {
            InitializeComponent();
        }
        #endregion

        #region main-public
        #endregion

        #region main-private
        private void AttachmentPreviewDialogLoad(object sender, EventArgs e)
        {
            // The sorter is created here rather than in the constructor, so column clicks rely on
            // load having run first.
            this.lvwColumnSorter = new ListViewColumnSorter();
            this._documentListView.ListViewItemSorter = this.lvwColumnSorter;

            foreach(Document doc in DocumentList)
            {
                ListViewItem item = new ListViewItem(doc.Name);
                _documentListView.Items.Add(item);
                item.SubItems.Add(doc.DocVersion);
                item.SubItems.Add(doc.DocDescr);
                // Rows start checked, so pressing OK without changes keeps every document.
                item.Checked = true;
            }
            this._documentListView.Sort();
        }

        private void SelectAllClick(object sender, EventArgs e)
        {
            foreach(ListViewItem item in _documentListView.Items)
            {
                item.Checked = true;
            }
        }

        private void DeSelectAllClick(object sender, EventArgs e)
        {
            foreach(ListViewItem item in _documentListView.Items)
            {
                item.Checked = false;
            }
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            foreach(ListViewItem item in _documentListView.Items)
            {
                // Rows are matched back to documents by their Name, Version and Description text.
                // If two documents share all three, each unchecked row removes one of them.
                if(!item.Checked)
                {
                    foreach(Document doc in DocumentList)
                    {
                        if(doc.Name == item.SubItems[0].Text && doc.DocVersion == item.SubItems[1].Text && doc.DocDescr == item.SubItems[2].Text)
                        {
                            DocumentList.Remove(doc);
                            // The break is required, because continuing the foreach after Remove
                            // would make the List enumerator throw.
                            break;
                        }
                    }
                }
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Clicking a new column sorts it ascending. Clicking the same column again flips the
        /// order. For example, clicking Version twice gives column 1 ascending, then descending.
        /// </summary>
        private void _documentListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Determine if the clicked column is already the column that is 
            // being sorted.
            if (e.Column == this.lvwColumnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (this.lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    this.lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    this.lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                this.lvwColumnSorter.SortColumn = e.Column;
                this.lvwColumnSorter.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            this._documentListView.Sort();
        }
        #endregion

        #region utility
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Cancel button's DialogResult closes the form without any handler, so DocumentList
        /// stays unchanged.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AttachmentPreviewDialog));
            this._cancelButton = new Button();
            this._okButton = new Button();
            this._selectAllButton = new Button();
            this._deSelectAllButton = new Button();
            this._documentListView = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.SuspendLayout();
            //
            // _cancelButton
            //
            this._cancelButton.Anchor = AnchorStyles.Bottom;
            this._cancelButton.DialogResult = DialogResult.Cancel;
            this._cancelButton.Location = new Point(205, 380);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new Size(75, 23);
            this._cancelButton.TabIndex = 0;
            this._cancelButton.Text = "Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            //
            // _okButton
            //
            this._okButton.Anchor = AnchorStyles.Bottom;
            this._okButton.Location = new Point(124, 380);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new Size(75, 23);
            this._okButton.TabIndex = 1;
            this._okButton.Text = "Ok";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new EventHandler(this.OkButtonClick);
            //
            // _selectAllButton
            //
            this._selectAllButton.Location = new Point(10, 6);
            this._selectAllButton.Margin = new Padding(2);
            this._selectAllButton.Name = "_selectAllButton";
            this._selectAllButton.Size = new Size(91, 21);
            this._selectAllButton.TabIndex = 2;
            this._selectAllButton.Text = "Select All";
            this._selectAllButton.TextAlign = ContentAlignment.TopCenter;
            this._selectAllButton.UseVisualStyleBackColor = true;
            this._selectAllButton.Click += new EventHandler(this.SelectAllClick);
            //
            // _deSelectAllButton
            //
            this._deSelectAllButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this._deSelectAllButton.Location = new Point(10, 379);
            this._deSelectAllButton.Margin = new Padding(2);
            this._deSelectAllButton.Name = "_deSelectAllButton";
            this._deSelectAllButton.Size = new Size(91, 21);
            this._deSelectAllButton.TabIndex = 4;
            this._deSelectAllButton.Text = "Deselect All";
            this._deSelectAllButton.TextAlign = ContentAlignment.TopCenter;
            this._deSelectAllButton.UseVisualStyleBackColor = true;
            this._deSelectAllButton.Click += new EventHandler(this.DeSelectAllClick);
            //
            // _documentListView
            //
            this._documentListView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._documentListView.CheckBoxes = true;
            this._documentListView.Columns.AddRange(new ColumnHeader[] { this.columnHeader1, this.columnHeader2, this.columnHeader3 });
            this._documentListView.FullRowSelect = true;
            this._documentListView.GridLines = true;
            this._documentListView.Location = new Point(10, 32);
            this._documentListView.MultiSelect = false;
            this._documentListView.Name = "_documentListView";
            this._documentListView.Size = new Size(384, 342);
            this._documentListView.TabIndex = 3;
            this._documentListView.UseCompatibleStateImageBehavior = false;
            this._documentListView.View = View.Details;
            this._documentListView.ColumnClick += new ColumnClickEventHandler(this._documentListView_ColumnClick);
            //
            // columnHeader1
            //
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 151;
            //
            // columnHeader2
            //
            this.columnHeader2.Text = "Version";
            this.columnHeader2.Width = 106;
            //
            // columnHeader3
            //
            this.columnHeader3.Text = "Description";
            this.columnHeader3.Width = 123;
            //
            // AttachmentPreviewDialog
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(405, 415);
            this.Controls.Add(this._documentListView);
            this.Controls.Add(this._deSelectAllButton);
            this.Controls.Add(this._selectAllButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MinimumSize = new Size(421, 454);
            this.Name = "AttachmentPreviewDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Confirm Attachments";
            this.Load += new EventHandler(this.AttachmentPreviewDialogLoad);
            this.ResumeLayout(false);
        }
        #endregion

        #region event-handlers
        #endregion
    }
}
