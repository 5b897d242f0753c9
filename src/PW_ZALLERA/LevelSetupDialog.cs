/*
 * Dialog that lists level setup documents and applies the one the user picks. On load it collects
 * documents from the default project and then from the current project, reading numbered slots 1
 * to 23 from ProjectWiseConfig and stopping at the first null. Either button looks the selected
 * name up again in the same order and makes sure a local copy is present and current. It then
 * turns the document's attachment path into a configuration-variable expression, expands it, runs
 * the CmdApplyLevels VBA macro with the result, and closes. ListViewColumnSorter, in the same
 * file, orders ListView items by one column, numerically when both values parse as decimals.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET.WinForms;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET;
using Bentley.GeometryNET;
using Bentley.Services.Core.PW;
using PWlib = Bentley.Services.Core.PW;

namespace PW_ZALLERA
{
	/// <summary>
	/// Summary description for LevelSetupDialog.
	/// </summary>
	class LevelSetupDialog : Adapter
	{	    

        #region member declarations

        /// <summary>
        /// Runs singelViewButtonClick.
        /// </summary>
        private System.Windows.Forms.Button _singelViewButton;
        /// <summary>
        /// Runs allViewButtonClick.
        /// </summary>
        private System.Windows.Forms.Button _allViewsButton;
        /// <summary>
        /// Filled with document text in LevelSetupDialogLoad. Its selected text is matched against
        /// Document.Name in both click handlers.
        /// </summary>
        private System.Windows.Forms.ListBox _lvlSetupFilesListBox;
        private System.Windows.Forms.CheckBox _checkBoxOnlyFilesByFilter;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region constructors

        /// <summary>
        /// Builds the controls only. The list is filled later, in the Load handler.
        /// </summary>
        public LevelSetupDialog()
		{
			//
			// Required for Windows Form Designer support
			//			
			this.InitializeComponent();			
		}

		// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			// Only an explicit Dispose releases the designer container. The finalizer path skips
			// managed objects.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #endregion
        
        #region Windows Form Designer generated code

        /// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LevelSetupDialog));
            this._singelViewButton = new System.Windows.Forms.Button();
            this._allViewsButton = new System.Windows.Forms.Button();
            this._lvlSetupFilesListBox = new System.Windows.Forms.ListBox();
            this._checkBoxOnlyFilesByFilter = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // _singelViewButton
            // 
            this._singelViewButton.Location = new System.Drawing.Point(192, 335);
            this._singelViewButton.Margin = new System.Windows.Forms.Padding(4);
            this._singelViewButton.Name = "_singelViewButton";
            this._singelViewButton.Size = new System.Drawing.Size(100, 28);
            this._singelViewButton.TabIndex = 17;
            this._singelViewButton.Text = "View";
            this._singelViewButton.UseVisualStyleBackColor = true;
            this._singelViewButton.Click += new System.EventHandler(this.singelViewButtonClick);
            // 
            // _allViewsButton
            // 
            this._allViewsButton.Location = new System.Drawing.Point(30, 335);
            this._allViewsButton.Margin = new System.Windows.Forms.Padding(4);
            this._allViewsButton.Name = "_allViewsButton";
            this._allViewsButton.Size = new System.Drawing.Size(100, 28);
            this._allViewsButton.TabIndex = 18;
            this._allViewsButton.Text = "All Views";
            this._allViewsButton.UseVisualStyleBackColor = true;
            this._allViewsButton.Click += new System.EventHandler(this.allViewButtonClick);
            // 
            // _lvlSetupFilesListBox
            // 
            this._lvlSetupFilesListBox.FormattingEnabled = true;
            this._lvlSetupFilesListBox.ItemHeight = 16;
            this._lvlSetupFilesListBox.Location = new System.Drawing.Point(30, 29);
            this._lvlSetupFilesListBox.Name = "_lvlSetupFilesListBox";
            this._lvlSetupFilesListBox.Size = new System.Drawing.Size(262, 260);
            this._lvlSetupFilesListBox.TabIndex = 19;
            // 
            // _checkBoxOnlyFilesByFilter
            // 
            this._checkBoxOnlyFilesByFilter.AutoSize = true;
            this._checkBoxOnlyFilesByFilter.Location = new System.Drawing.Point(30, 295);
            this._checkBoxOnlyFilesByFilter.Name = "_checkBoxOnlyFilesByFilter";
            this._checkBoxOnlyFilesByFilter.Size = new System.Drawing.Size(189, 21);
            this._checkBoxOnlyFilesByFilter.TabIndex = 20;
            this._checkBoxOnlyFilesByFilter.Text = "Only files that match filter";
            this._checkBoxOnlyFilesByFilter.UseVisualStyleBackColor = true;
            // 
            // LevelSetupDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(321, 383);
            this.Controls.Add(this._checkBoxOnlyFilesByFilter);
            this.Controls.Add(this._lvlSetupFilesListBox);
            this.Controls.Add(this._allViewsButton);
            this.Controls.Add(this._singelViewButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LevelSetupDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Standard Level Setup";
            this.Load += new System.EventHandler(this.LevelSetupDialogLoad);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        #endregion
        
        #region events

        /// <summary>
        /// Fills the list from the default project slots and then the current project slots,
        /// appending both and removing no duplicates. The document cache is cleared before the
        /// lookups.
        /// </summary>
        private void LevelSetupDialogLoad(object sender, EventArgs e)
        {
            //Rensa cache
            Cache.Clear();

            PWlib.Document document;
            int i = 0;

            // Slots run from 1 to 23. A null slot ends the scan, while an empty name skips only
            // that slot. For example, if slot 3 is null, slots 4 to 23 are never read.
            for (i = 1; i < 24; i++)
            {
                //Get Level Setup xml
                document = ProjectWiseConfig.LevelSetupFilesInDefaultProject(i);
                if (document == null)
                {
                    break;
                }

                if (document.Name == "")
                {
                    continue;
                }

                // The listed text is document.ToString(), and an empty result is left out.
                if (!(document.ToString() == System.String.Empty))
                {
                    this._lvlSetupFilesListBox.Items.Add(document.ToString());
                }

            }

            //Ifall det är "familjemedlemmar" i ProjecWisewFolder
            for (i = 1; i < 24; i++)
            {
                //Get Level Setup xml
                document = ProjectWiseConfig.LevelSetupFilesInCurrentProject(i);
                if (document == null)
                {
                    break;
                }

                if (document.Name == "")
                {
                    continue;
                }

                if (!(document.ToString() == System.String.Empty))
                {
                    this._lvlSetupFilesListBox.Items.Add(document.ToString());                    
                }

            }

        }
        /// <summary>
        /// Applies the selected level setup. With nothing selected it shows a prompt and returns.
        /// If no slot matches the selected name, nothing runs and the dialog stays open.
        /// </summary>
        private void singelViewButtonClick(object sender, EventArgs e)
        {
            if (this._lvlSetupFilesListBox.SelectedIndex == -1)
            {
                MessageBox.Show("Please select a Level Setup file in the list!");
                return;
            }

            int i;
            PWlib.Document document;
            bool changeLevelSetup = false;
            string Path = String.Empty;

            // The default project is searched first, and the first slot whose Name equals the
            // selected text wins.
            for (i = 1; i < 24; i++)
            {
                //Get Level Setup xml
                document = ProjectWiseConfig.LevelSetupFilesInDefaultProject(i);
                if (document == null)
                {
                    break;
                }

                if (document.Name == "")
                {
                    continue;
                }

                if (document.Name == this._lvlSetupFilesListBox.SelectedItem.ToString())
                {
                    // A copy is fetched when the local file is missing or no longer up to date, so
                    // the file exists locally before the macro reads it.
                    if (!(System.IO.File.Exists(document.FileName)))
                    {
                        document.GetReadOnlyCopy();
                    }
                    else
                    {
                        if (!(document.IsLocalCopyUpToDate()))
                        {
                            document.GetReadOnlyCopy();

                        }

                    }
                    // The attachment path is kept rather than the local file name; it is turned
                    // into a configuration expression below.
                    Path = document.AttachmentPath;
                    changeLevelSetup = true;
                    break;
                }

            }

            // The current project is only searched when the default project had no match.
            if (!changeLevelSetup)
            {
                //Ifall det är "familjemedlemmar" i ProjecWisewFolder
                for (i = 1; i < 24; i++)
                {
                    //Get Level Setup xml
                    document = ProjectWiseConfig.LevelSetupFilesInCurrentProject(i);
                    if (document == null)
                    {
                        break;
                    }

                    if (document.Name == "")
                    {
                        continue;
                    }

                    if (document.Name == this._lvlSetupFilesListBox.SelectedItem.ToString())
                    {
                        if (!(System.IO.File.Exists(document.FileName)))
                        {
                            document.GetReadOnlyCopy();
                        }
                        else
                        {
                            if (!(document.IsLocalCopyUpToDate()))
                            {
                                document.GetReadOnlyCopy();

                            }

                        }
                        Path = document.AttachmentPath;
                        changeLevelSetup = true;
                        break;
                    }

                }
            }

            if (changeLevelSetup)
            {
                // Every colon becomes ")" after a "$(" prefix, so a path with one colon such as
                // "ABC:levels.xml" becomes "$(ABC)levels.xml", which GetCfgVariable then expands.
                string environmentString = "$(" + Path.Replace(":", ")");

                //expand environmental variable to file name
                environmentString = DgnHelper.GetCfgVariable(environmentString, true);
                // The expanded path is passed as the argument of the CmdApplyLevels VBA macro, and
                // the dialog closes after the key-in is issued.
                DgnHelper.RunKeyinCommand("vba run CmdApplyLevels " + environmentString);
                this.Close();
                return;
            }

        }
        /// <summary>
        /// Runs the same lookup, copy refresh, path conversion and CmdApplyLevels key-in as
        /// singelViewButtonClick. Nothing in this handler passes a view choice to the macro.
        /// </summary>
        private void allViewButtonClick(object sender, EventArgs e)
        {
            if (this._lvlSetupFilesListBox.SelectedIndex == -1)
            {
                MessageBox.Show("Please select a Level Setup file in the list!");
                return;
            }

            int i;
            PWlib.Document document;
            bool changeLevelSetup = false;
            string Path = String.Empty;

            for (i = 1; i < 24; i++)
            {
                //Get Level Setup xml
                document = ProjectWiseConfig.LevelSetupFilesInDefaultProject(i);
                if (document == null)
                {
                    break;
                }

                if (document.Name == "")
                {
                    continue;
                }

                if (document.Name == this._lvlSetupFilesListBox.SelectedItem.ToString())
                {
                    if (!(System.IO.File.Exists(document.FileName)))
                    {
                        document.GetReadOnlyCopy();
                    }
                    else
                    {
                        if (!(document.IsLocalCopyUpToDate()))
                        {
                            document.GetReadOnlyCopy();

                        }

                    }
                    Path = document.AttachmentPath;
                    changeLevelSetup = true;
                    break;
                }

            }

            // Same fallback to the current project slots when the default project had no match.
            if (!changeLevelSetup)
            {
                //Ifall det är "familjemedlemmar" i ProjecWisewFolder
                for (i = 1; i < 24; i++)
                {
                    //Get Level Setup xml
                    document = ProjectWiseConfig.LevelSetupFilesInCurrentProject(i);
                    if (document == null)
                    {
                        break;
                    }

                    if (document.Name == "")
                    {
                        continue;
                    }
                    if (document.Name == this._lvlSetupFilesListBox.SelectedItem.ToString())
                    {
                        if (!(System.IO.File.Exists(document.FileName)))
                        {
                            document.GetReadOnlyCopy();
                        }
                        else
                        {
                            if (!(document.IsLocalCopyUpToDate()))
                            {
                                document.GetReadOnlyCopy();

                            }

                        }
                        Path = document.AttachmentPath;
                        changeLevelSetup = true;
                        break;
                    }

                }
            }

            if (changeLevelSetup)
            {
                // Same "$(" and colon conversion as in singelViewButtonClick before expansion.
                string environmentString = "$(" + Path.Replace(":", ")");

                //expand environmental variable to file name
                environmentString = DgnHelper.GetCfgVariable(environmentString, true);
                DgnHelper.RunKeyinCommand("vba run CmdApplyLevels " + environmentString);
                this.Close();
                return;
            }

        }
        #endregion

    }

    /// <summary>
    /// IComparer for ListViewItem objects keyed on one sub-item column. With Order left at None,
    /// every pair compares equal, so a sort leaves the order undefined rather than reordered by
    /// value.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        /// <summary>
        /// Specifies the column to be sorted
        /// </summary>
        private int ColumnToSort;
        /// <summary>
        /// Specifies the order in which to sort (i.e. 'Ascending').
        /// </summary>
        private SortOrder OrderOfSort;
        /// <summary>
        /// Case insensitive comparer object
        /// </summary>
        private CaseInsensitiveComparer ObjectCompare;

        /// <summary>
        /// Class constructor.  Initializes various elements
        /// </summary>
        public ListViewColumnSorter()
        {
            // Initialize the column to '0'
            ColumnToSort = 0;

            // Initialize the sort order to 'none'
            OrderOfSort = SortOrder.None;

            // Initialize the CaseInsensitiveComparer object
            ObjectCompare = new CaseInsensitiveComparer();
        }

        /// <summary>
        /// This method is inherited from the IComparer interface.  It compares the two objects passed using a case insensitive comparison.
        /// </summary>
        /// <param name="x">First object to be compared</param>
        /// <param name="y">Second object to be compared</param>
        /// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
        public int Compare(object x, object y)
        {
            // The casts below throw if either object is not a ListViewItem, and
            // SubItems[ColumnToSort] throws if an item has fewer columns.
            int compareResult;
            ListViewItem listviewX, listviewY;

            // Cast the objects to be compared to ListViewItem objects
            listviewX = (ListViewItem)x;
            listviewY = (ListViewItem)y;

            // The numeric path needs both texts to parse as decimals. For example, "9" against
            // "10" gives -1 here, whereas a text comparison would place "10" first.
            decimal xD;
            if (Decimal.TryParse(listviewX.SubItems[ColumnToSort].Text, out xD))
            {
                decimal yD;
                if (Decimal.TryParse(listviewY.SubItems[ColumnToSort].Text, out yD))
                {
                    // Compare the two items
                    compareResult = Decimal.Compare(xD, yD);
                }
                else
                {
                    // Reached when only x parses, so mixed values such as "10" against "abc" fall
                    // back to the case-insensitive text comparison.
                    compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);
                }
            }
            else
            {
                // Compare the two items
                compareResult = ObjectCompare.Compare(listviewX.SubItems[ColumnToSort].Text, listviewY.SubItems[ColumnToSort].Text);
            }

            // Calculate correct return value based on object comparison
            if (OrderOfSort == SortOrder.Ascending)
            {
                // Ascending sort is selected, return normal result of compare operation
                return compareResult;
            }
            else if (OrderOfSort == SortOrder.Descending)
            {
                // Descending sort is selected, return negative result of compare operation
                return (-compareResult);
            }
            else
            {
                // Return '0' to indicate they are equal
                return 0;
            }
        }

        /// <summary>
        /// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
        /// </summary>
        public int SortColumn
        {
            // The column is not range-checked here; an out-of-range value only fails when Compare
            // indexes SubItems.
            set
            {
                ColumnToSort = value;
            }
            get
            {
                return ColumnToSort;
            }
        }

        /// <summary>
        /// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
        /// </summary>
        public SortOrder Order
        {
            // Setting None makes Compare return 0 for every pair.
            set
            {
                OrderOfSort = value;
            }
            get
            {
                return OrderOfSort;
            }
        }

    }
}
