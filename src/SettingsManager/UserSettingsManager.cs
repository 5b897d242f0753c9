/*
 * Keeps per-application settings in an XML file under the user preferences folder, loaded at
 * construction or created in memory when the file is absent. Settings are data elements with key
 * and value attributes placed inside named sections below a settings root element. Finding and
 * creating sections goes through SectionUtils, which is built on that root. Reads and writes
 * change only the in-memory document, and nothing reaches disk until Save runs. Typed getters
 * parse stored strings and fall back to a default, and the UserInterface helper reuses these
 * methods to bind form controls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET;
using Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET.Elements;

namespace SettingsManager
{
    public class UserSettingsManager
    {
        /////////////////////////////////////////////////////////////////////////////////////////////
        // Private constants
        /////////////////////////////////////////////////////////////////////////////////////////////

        private const string DefaultDataName = "data";
        /// <summary>
        /// Name of the root element: MakeDom creates it and Root looks it up by this name.
        /// </summary>
        private const string DefaultSettingsName = "settings";
        /// <summary>
        /// Attribute names that every data element carries for its key and its value.
        /// </summary>
        private const string DefaultKeyName = "key";
        private const string DefaultValueName = "value";


        /////////////////////////////////////////////////////////////////////////////////////////////
        // Private data members
        /////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// XML document object model.
        /// </summary>
        private XDocument dom_;

        /// <summary>
        /// File containing the settings data.
        /// </summary>
        private string xmlFile_;

        /// <summary>
        /// XML section utility functions.
        /// </summary>
        private SectionUtils utilities_;

        /// <summary>
        /// Access helper to synchronise UI elements.
        /// </summary>
        private UserInterface ui_;


        /////////////////////////////////////////////////////////////////////////////////////////////
        // Public properties
        /////////////////////////////////////////////////////////////////////////////////////////////

        public XDocument DOM { get { return dom_; } }
        public UserInterface UI { get { return ui_; } }
        public string FileName { get { return xmlFile_; } }


        /////////////////////////////////////////////////////////////////////////////////////////////
        // Private methods
        /////////////////////////////////////////////////////////////////////////////////////////////

        private string ComposeSettingsFileName(string appName)
        {
            // Get user settings path
            string settingsPath = Session.ExpandEmbeddedVariables("$(_USTN_HOMEPREFS)");
            // Expands the preferences folder variable and appends the application name, e.g. Tool
            // becomes Tool.settings inside that folder.
            return Path.Combine(settingsPath, appName + ".settings");
        }

        private string ComposeSettingsFileName()
        {
            return "C:/Users/CONNECT/AppData/Local/Bentley/MicroStation/10.0.0/prefs/pretend.settings";
        }

        private XDocument MakeDom(string appName)
        {
            // The new document holds three comments followed by an empty root; the root must be
            // named settings because Root finds it by that name.
            XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
            XElement root = new XElement(DefaultSettingsName);
            XComment appComment = new XComment(" Settings maintained by application " + appName + " ");
            XComment conceptComment = new XComment(" Settings file concept developed by Example Software Ltd ");
            // Stamps the creation date in year, abbreviated month name and day order.
            XComment createdComment = new XComment(" Created on " + System.DateTime.Now.ToString("yyyy MMM dd  "));

            doc.Add(conceptComment);
            doc.Add(appComment);
            doc.Add(createdComment);
            doc.Add(root);

            return doc;
        }

        public bool Save()
        {
            bool saved = false;
            if (dom_ == null)
            {
                throw new ArgumentNullException("dom_", "Create XML DOM before attempting to save");
            }

            // Writes the whole in-memory document to the settings path, replacing any file there;
            // file-system errors from XDocument.Save are not caught and reach the caller.
            dom_.Save(xmlFile_);
            saved = true;

            return saved;
        }

        public bool Load()
        {
            // When the file is missing nothing changes and false is returned, leaving the caller
            // to decide whether to build a new document; malformed XML makes XDocument.Load throw.
            bool loaded = File.Exists(xmlFile_);

            if (loaded)
            {
                string msg = "Found settings file '" + xmlFile_ + "'";
                MessageCenter.Instance.ShowMessage(MessageType.Debug, msg, msg, MessageAlert.None);
                dom_ = XDocument.Load(xmlFile_);
                utilities_ = new SectionUtils(Root);
            }

            return loaded;
        }

        public UserSettingsManager(string appName)
        {
            xmlFile_ = ComposeSettingsFileName(appName);

            string msg = "System.Configuration.Configuration path '" + xmlFile_ + "'";
            MessageCenter.Instance.ShowMessage(MessageType.Debug, msg, msg, MessageAlert.None);

            if (Load())
            {
                msg = "Found settings file '" + xmlFile_ + "'";
                MessageCenter.Instance.ShowMessage(MessageType.Debug, msg, msg, MessageAlert.None);
            }
            else
            {
                msg = "Settings file '" + xmlFile_ + "' does not exist; new file will be created";
                MessageCenter.Instance.ShowMessage(MessageType.Debug, msg, msg, MessageAlert.None);
                // Only an in-memory document is made here; the file itself appears on the first
                // Save.
                dom_ = MakeDom(appName);
            }

            // SectionUtils is given the root element; Load gives it the new root whenever it replaces dom_.
            utilities_ = new SectionUtils(Root);
            // The UI helper receives this manager, so it works on the same document and sections.
            ui_ = new UserInterface(this);
        }


        /////////////////////////////////////////////////////////////////////////////////////////////
        // Public methods
        /////////////////////////////////////////////////////////////////////////////////////////////

        public bool SetKeyValue(string key, int value, XElement section, string dataName = DefaultDataName)
        {
            // Stored as text, so 5 becomes 5 and true becomes True; both parse back through the
            // typed getters.
            return SetKeyValue(key, value.ToString(), section, dataName);
        }

        public bool SetKeyValue(string key, bool value, XElement section, string dataName = DefaultDataName)
        {
            return SetKeyValue(key, value.ToString(), section, dataName);
        }

        public bool SetKeyValue(string key, string value, XElement section, string dataName = DefaultDataName)
        {
            bool success = false;
            // Any exception, such as from a null section or a matching element with no value
            // attribute, is caught and leaves success false.
            try
            {
                // A pair found anywhere below the section, nested ones included, has its value
                // overwritten; otherwise a new data element is appended directly to the section.
                XElement pair = FindKeyValuePair(key, section, dataName);
                if (pair == null)
                {
                    pair = new XElement(dataName);
                    pair.Add(new XAttribute(DefaultKeyName, key));
                    pair.Add(new XAttribute(DefaultValueName, value));
                    section.Add(pair);
                    success = true;
                }
                else
                {
                    pair.Attribute(DefaultValueName).Value = value;
                    success = true;
                }
            }
            catch (Exception)
            {
            }

            return success;
        }

        public bool SetKeyValue(string key, string value, string sectionName, XElement parent = null)
        {
            bool success = false;
            // The section is only looked up, never created; when none is found nothing is written
            // and false is returned.
            XElement section = utilities_.Section(sectionName, parent);

            if (section != null)
            {
                success = SetKeyValue(key, value, section, DefaultDataName);
            }

            return success;
        }

        public XElement CreateSection(string sectionName, XElement parent = null)
        {
            System.Diagnostics.Debug.Assert(!string.IsNullOrEmpty(sectionName),
                    "Empty section name passed to UserSettingsManager.CreateSection()");
            // The assert only fires in debug builds, so release builds pass an empty name straight
            // on to SectionUtils.
            return utilities_.CreateSection(sectionName, parent);
        }

        public XElement FindSection(string sectionName, XElement parent = null)
        {
            // If user passes null then the caller wants to work at the root level of the XML file
            if (string.IsNullOrEmpty(sectionName))
                return Root;
            else
            {
                System.Diagnostics.Debug.Assert(!string.IsNullOrEmpty(sectionName),
                    "Empty section name passed to UserSettingsManager.FindSection()");
                return utilities_.Section(sectionName, parent);
            }
        }

        public XElement FindOrCreateSection(string sectionName, XElement parent = null)
        {
            System.Diagnostics.Debug.Assert(!string.IsNullOrEmpty(sectionName),
                    "Empty section name passed to UserSettingsManager.FindOrCreateSection()");
            // Creation happens only when the lookup returns null, so repeated calls with the same
            // name reuse one section.
            XElement section = utilities_.Section(sectionName, parent);

            if (section == null)
            {
                section = utilities_.CreateSection(sectionName, parent);
            }

            return section;
        }

        public XElement Root
        {
            get 
            {
                // XDocument.Element returns null when the document's top element is not named
                // settings, as can happen with a file loaded from disk.
                return dom_.Element(DefaultSettingsName);
            }
        }

        private XElement FindKeyValuePair(string key, string sectionName, string dataName = DefaultDataName, XElement parent = null)
        {
            XElement section = utilities_.Section(sectionName, parent);
            return FindKeyValuePair(key, section, dataName);
        }

        private XElement FindKeyValuePair(string key, XElement section, string dataName = DefaultDataName)
        {
            // Searches all descendants, not only direct children, and compares keys ordinally
            // ignoring case, so Units matches UNITS; elements with no key attribute are skipped,
            // and when several match the first in document order wins.
            IEnumerable<XElement> descendants = from value in section.Descendants(dataName)
                                                where key.Equals(value.Attribute(DefaultKeyName)?.Value, StringComparison.OrdinalIgnoreCase)
                                                select value;

            return descendants.Count() == 0 ? null : descendants.First();
        }

        public string GetValue(string key, XElement section, string dataName = DefaultDataName)
        {
            XElement pair = FindKeyValuePair(key, section, dataName);

            if (pair != null)
            {
                // A missing pair and a pair without a value attribute both give an empty string,
                // so an empty result cannot tell a stored empty value from a missing key;
                // KeyExists settles that.
                return (string)pair.Attribute(DefaultValueName) ?? string.Empty;
            }

            return string.Empty;
        }

        public string GetValue(string key, string sectionName, string dataName = DefaultDataName, XElement parent = null)
        {
            XElement section = utilities_.Section(sectionName, parent);

            // A section that cannot be found also gives an empty string, the same as a missing
            // key.
            if (section != null)
            {
                return GetValue(key, section, dataName);
            }

            return string.Empty;
        }

        public int GetIntValue(string key, XElement section, string dataName = DefaultDataName, int defaultValue = 0)
        {
            XElement pair = FindKeyValuePair(key, section, dataName);

            if (pair != null)
            {
                int result = defaultValue;
                // Text that is not a whole Int32, e.g. 12a or 3000000000, gives defaultValue
                // rather than the 0 that TryParse leaves in result.
                if (Int32.TryParse((string)pair.Attribute(DefaultValueName), out result))
                {
                    return result;
                }
            }

            return defaultValue;
        }

        public int GetIntValue(string key, string sectionName, string dataName = DefaultDataName, XElement parent = null, int defaultValue = 0)
        {
            XElement section = utilities_.Section(sectionName, parent);

            // A section that cannot be found gives defaultValue.
            if (section != null)
            {
                return GetIntValue(key, section, dataName, defaultValue);
            }

            return defaultValue;
        }

        public bool GetBooleanValue(string key, XElement section, string dataName = DefaultDataName, bool defaultValue = false)
        {
            XElement pair = FindKeyValuePair(key, section, dataName);

            if (pair != null)
            {
                bool result = defaultValue;
                // Boolean.TryParse accepts true or false in any letter case, with surrounding
                // spaces; anything else, e.g. 1 or yes, gives defaultValue.
                if (Boolean.TryParse((string)pair.Attribute(DefaultValueName), out result))
                {
                    return result;
                }
            }

            return defaultValue;
        }

        public bool GetBooleanValue(string key, string sectionName, string dataName = DefaultDataName, XElement parent = null, bool defaultValue = false)
        {
            XElement section = utilities_.Section(sectionName, parent);

            if (section != null)
            {
                return GetBooleanValue(key, section, dataName, defaultValue);
            }

            return defaultValue;
        }

        public bool KeyExists(string key, XElement section, string dataName = DefaultDataName)
        {
            System.Diagnostics.Debug.Assert(section != null, "NULL section passed to SettingsManager.KeyExists '{key}'");
            // Existence uses the same search as the getters, so the same case-insensitive matching
            // at any depth applies.
            XElement pair = FindKeyValuePair(key, section, dataName);
            return (pair != null);
        }

        public bool KeyExists(string key, string sectionName, string dataName = DefaultDataName, XElement parent = null)
        {
            XElement section = utilities_.Section(sectionName, parent);
            // A section that cannot be found counts as the key not existing, and no section is
            // created.
            return section != null && KeyExists(key, section, dataName);
        }
    }
}
