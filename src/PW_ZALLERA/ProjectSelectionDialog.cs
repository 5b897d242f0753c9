/*
 * Shows ProjectWise projects as a tree and exposes the last selected node's Project through the
 * Project property, which stays null if nothing is selected; OK closes with DialogResult.OK. The
 * tree loads lazily. Load adds each top-level project together with its direct children. Expanding
 * a node fills in the children of each child, so one level below what is visible is always present
 * and expand markers can appear.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Bentley.Services.Core.PW;

// ReSharper disable once CheckNamespace
namespace PW_ZALLERA
{
    public class ProjectSelectionDialog : Form
    {
        private System.ComponentModel.IContainer components = null;
        private TreeView treeView1;
        private Button _okButton;

        public ProjectSelectionDialog()
        {
            InitializeComponent();
        }
        public Project Project { get; set; }

        private void ProjectSelectionDialogLoad(object sender, EventArgs e)
        {
            var projects = Projects.FromTopLevel();

            foreach (var project in projects)
                AddProjectToTree(project, null);
        }


        /// <summary>
        /// A null existingNode means a new root node. Otherwise the given node is filled in, unless
        /// it already has direct children, which stops a second expand from adding duplicates.
        /// </summary>
        private void AddProjectToTree(Project project, TreeNode existingNode)
        {
            TreeNode node;
            if (existingNode == null)
            {
                node = new TreeNode(project.Name) { Tag = project };
                treeView1.Nodes.Add(node);
            }
            else
            {
                node = existingNode;
                if (node.GetNodeCount(false) > 0)
                {
                    return;
                }
            }

            var nodes = from childProject in project.ChildProjects
                        select new TreeNode(childProject.Name) { Tag = childProject };

            foreach (var childNode in nodes)
                node.Nodes.Add(childNode);
        }

        private void TreeView1AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The Tag holds the Project stored when the node was created.
            Project = (Project)e.Node.Tag;
        }

        private void TreeView1AfterExpand(object sender, TreeViewEventArgs e)
        {
            foreach (TreeNode node in e.Node.Nodes)
            {
                AddProjectToTree((Project)node.Tag, node);
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            treeView1 = new System.Windows.Forms.TreeView();
            _okButton = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // treeView1
            // 
            treeView1.Location = new System.Drawing.Point(12, 12);
            treeView1.Name = "treeView1";
            treeView1.Size = new System.Drawing.Size(396, 279);
            treeView1.TabIndex = 0;
            treeView1.AfterExpand += TreeView1AfterExpand;
            treeView1.AfterSelect += TreeView1AfterSelect;
            // 
            // _okButton
            // 
            _okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            _okButton.Location = new System.Drawing.Point(173, 297);
            _okButton.Name = "_okButton";
            _okButton.Size = new System.Drawing.Size(75, 23);
            _okButton.TabIndex = 1;
            _okButton.Text = "Ok";
            _okButton.UseVisualStyleBackColor = true;
            // 
            // ProjectSelectionDialog
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(420, 332);
            Controls.Add(_okButton);
            Controls.Add(treeView1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            Name = "ProjectSelectionDialog";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Select Project";
            Load += ProjectSelectionDialogLoad;
            ResumeLayout(false);
        }

        #endregion
    }
}
