using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Bentley.DgnPlatformNET;
using Bentley.Services.Core.PW;
using System.IO;


namespace PW_ZALLERA
{
    public partial class FrmAttach : Form
    {
        public FrmAttach()
        {
            InitializeComponent();
        }


        private void FrmAttach_Load(object sender, EventArgs e)
        {

            // Ny: 3.7.5 Inlagt saved searches för nuvarande projektet i Comboboxen
            string searchProjectString = ConfigurationManager.GetVariable("PWADM_SEARCH_PROJECT_ID");
            // PWADM_SEARCH_PROJECT_ID must hold an integer, or Parse throws and the form does not
            // load.
            int searchProjectId = Int32.Parse(searchProjectString);
            SavedSearches ss = Cache.GetSavedSearchesByProject(searchProjectId);

               for (int i = 0; i < ss.Count; i++)
               {
                   comboBox_SavedSearches.Items.Add(ss[i]);
               }

               // Om comboboxen inte är tom, se till att första raden är vald
               if (comboBox_SavedSearches.Items.Count > 0)
                   comboBox_SavedSearches.SelectedIndex = 0;
        }

        // När användaren ändrar i combobox'en SavedSearches ska listview:t
        // fyllas med resultatet från den sökningen. 
        private void comboBox_SavedSearches_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (comboBox_SavedSearches.SelectedIndex >= 0)
            {
                listBox_Documents.Items.Clear();
                

                // Execute blocks, so the placeholder marks the wait.
                listBox_Documents.Items.Add("Söker...");
                DgnHelper.ShowMessage(Bentley.DgnPlatformNET.OutputMessagePriority.Information, "Söker...", "");

                // Kör den sökning som användaren har valt i Combobox
                SavedSearch ss = (SavedSearch)comboBox_SavedSearches.SelectedItem;
                Documents documents = PWQuery.documents = ss.Execute();

                // Töm listbox:en med sökresultat
                listBox_Documents.Items.Clear();

                // Fyll den med treffar i sökningen
                for (int i = 0; i < documents.Count; i++)
	            {
                    listBox_Documents.Items.Add(documents[i].Name);
	            }
                DgnHelper.ShowMessage(OutputMessagePriority.Information, " ", "");
                
            }
        }

        private void button_Ok_Click(object sender, EventArgs e)
        {
            // PWQuery.documents holds the result of the search listed.
            if (PWQuery.documents != null)
                if (PWQuery.documents.Count > 0)
                {

                    string s = "";
                    // Fil sökväg
                    ArrayList arrayList = new ArrayList();
                    foreach (Document document in PWQuery.documents)
                    {
                        document.GetReadOnlyCopy();

                        string path = Path.GetDirectoryName(document.FileName);
                        if (!arrayList.Contains(path))
                        {
                            arrayList.Add(path);
                            // Each distinct folder ends with a backslash and a semicolon, e.g.
                            // "C:\a\;C:\b\;".
                            s = s + path + "\\" + ";";
                        }
                    }

                    // Resultat avaliseras i filnamn-söksökväg-konfigvariabel.
                    ConfigurationManager.DefineVariable("ZALLERA_DISCIPLIN_PWLIST", s);
                }
            // The form is disposed even when no variable was defined.
            this.Dispose();
        }
    }
}
