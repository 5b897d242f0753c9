/*
 * Copies values between Windows Forms controls and a UserSettingsManager, in either direction,
 * keyed by setting name and optional section. The methods that fill a control from settings also
 * store the control's current state when a combo-box or check-box key is missing, which seeds a
 * default. The methods that write back from combo boxes and check boxes only update keys that
 * already exist. None of these methods saves the file; callers must call the manager's Save.
 */
using System.Windows.Forms;
using System.Xml.Linq;

namespace SettingsManager
{
    public class UserInterface
    {
        private UserSettingsManager mgr_;

        private bool VerifyComboValue(ComboBox cbo, string value)
        {
            // FindString matches the first item that starts with the value, ignoring case, so Met
            // can select Metric; with no match the selection is left unchanged and an error
            // message is shown.
            int index = cbo.FindString(value);
            bool found = (index != -1);

            if (found)
            {
                cbo.SelectedIndex = index;
            }

            if (!found)
            {
                string msg = "User preference '" + value + "' does not exist for ComboBox '" + cbo.Name + "'";
                Bentley.MstnPlatformNET.MessageCenter.Instance.ShowErrorMessage(msg, msg, false);
            }

            return found;
        }

        public UserInterface(UserSettingsManager mgr)
        {
            mgr_ = mgr;
        }

        public bool SynchTextBoxFromSettings(string key, TextBox txt, string sectionName = null)
        {
            // A null or empty section name makes FindSection return the root element, so the key
            // is looked up at the top level.
            XElement section = mgr_.FindSection(sectionName);
            bool found = mgr_.KeyExists(key, section);

            if (found)
            {
                txt.Text = mgr_.GetValue(key, section);
            }

            return found;
        }

        public bool SynchSettingsFromTextBox(string key, TextBox txt, string sectionName = null)
        {
            XElement section = mgr_.FindSection(sectionName);
            // The text box's text is written whether or not the key existed, creating the entry
            // when needed.
            bool success = mgr_.SetKeyValue(key, txt.Text, section);
            return success;
        }

        public bool SynchComboBoxFromSettings(string key, ComboBox cbo, TextBox txt = null, string sectionName = null)
        {
            XElement section = mgr_.FindSection(sectionName);
            bool found = mgr_.KeyExists(key, section);

            if (found)
            {
                string value = mgr_.GetValue(key, section);
                VerifyComboValue(cbo, value);
                // The optional text box gets the stored value even when no combo item matched it.
                if (txt != null )   txt.Text =  mgr_.GetValue(key, section);
            }
            else
            {
                // A missing key is created from the combo's current text, yet the method still
                // returns false because its result reports whether the key existed beforehand.
                mgr_.SetKeyValue(key, cbo.Text, section);
            }

            return found;
        }

        public bool SynchSettingsFromComboBox(string key, ComboBox cbo, string sectionName = null)
        {
            bool found = false;
            // An empty name means the root; otherwise the section is created if missing, though a
            // missing key is still not added.
            XElement section = string.IsNullOrEmpty(sectionName) ? mgr_.Root : mgr_.FindOrCreateSection(sectionName);

            if (section != null)
            {
                found = mgr_.KeyExists(key, section);
                if (found)
                {
                    mgr_.SetKeyValue(key, cbo.Text, section);
                }
            }

            return found;
        }

        public bool SynchCheckBoxFromSettings(string key, CheckBox chk, string sectionName)
        {
            bool success = false;
            XElement section = mgr_.FindOrCreateSection(sectionName);

            if (section != null)
            {
                success = mgr_.KeyExists(key, section);
                if (success)
                {
                    // A stored value that does not parse as a Boolean reads as false.
                    chk.Checked = mgr_.GetBooleanValue(key, section);
                }
                else
                {
                    // Stored as True or False through bool.ToString, which GetBooleanValue parses
                    // back.
                    mgr_.SetKeyValue(key, chk.Checked, section);
                }
            }

            return success;
        }

        public bool SynchSettingsFromCheckBox(string key, CheckBox chk, string sectionName)
        {
            bool success = false;
            XElement section = mgr_.FindOrCreateSection(sectionName);

            if (section != null)
            {
                success = mgr_.KeyExists(key, section);
                if (success)
                {
                    // Only existing keys are updated here, so a key must first be seeded, for
                    // example by SynchCheckBoxFromSettings.
                    mgr_.SetKeyValue(key, chk.Checked, section);
                }
            }

            return success;
        }
    }
}
