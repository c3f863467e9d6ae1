using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace SoldaNia.Model
{
    /// <summary>
    /// A section or a screen of the device settings tree
    /// </summary>
    class URSection : modelBase
    {
        #region Fields
        XmlElement _node = null;
        string _sectionName = string.Empty;
        string _sectionEnglishName = string.Empty;
        string _sectionID = string.Empty;
        bool _isScreen = false;
        bool _isExpanded = false;
        bool _isSelected = false;
        /// <summary>
        /// Starts true so every section shows before the first search.
        /// </summary>
        bool _hasSearchKeyword = true;
        bool _hasImportedSettings = false;
        ObservableCollection<URSection> _sections = new ObservableCollection<URSection>();
        ObservableCollection<URSetting> _settings = new ObservableCollection<URSetting>();
        ObservableCollection<URSetting> _settingsFlexEE = new ObservableCollection<URSetting>();
        #endregion

        #region Constructors
        /// <summary>
        /// Has no XML node, so the attribute flags read false and SaveToXmlNode writes nothing for
        /// this section.
        /// </summary>
        public URSection()
        {
        }

        /// <summary>
        /// Reads the section, its sections and its settings from the XML node
        /// </summary>
        public URSection(XmlElement node, string parentID)
        {
            _node = node;
            _sectionName = node.GetAttribute(URConst.XMLNode_ScreenName);
            _sectionEnglishName = node.GetAttribute(URConst.XMLNode_ScreenEnglishName);
            // No separator is added: a parent ID "SettingsA" and the English name "B" give
            // "SettingsAB". CompareDevices pairs the screens of the two devices by this ID.
            _sectionID = parentID + _sectionEnglishName;
            _isScreen = node.Name == URConst.XMLNode_ScreenNodeName;

            // OfType skips text, comment and whitespace nodes. Children keep document order, which
            // the k-th-occurrence pairing in CompareScreens and the FlexLogic entry positions
            // depend on.
            foreach (XmlElement child in node.ChildNodes.OfType<XmlElement>())
            {
                if (child.Name == URConst.XMLNode_SettingNodeName)
                    _settings.Add(new URSetting(child));
                else if (child.Name == URConst.XMLNode_SectionNodeName || child.Name == URConst.XMLNode_ScreenNodeName)
                    _sections.Add(new URSection(child, _sectionID));
            }

            // Must run after the settings are read. The grid list holds the same URSetting objects
            // as Settings; other screens keep an empty list.
            if (IsFlexlogicEditorScreen)
                _settingsFlexEE = new ObservableCollection<URSetting>(_settings);
        }
        #endregion

        #region Properties
        public string SectionName { get { return _sectionName; } }
        public string SectionEnglishName { get { return _sectionEnglishName; } }

        /// <summary>
        /// The English names from the top "Settings" section down to this one, joined
        /// </summary>
        public string SectionID { get { return _sectionID; } }

        public ObservableCollection<URSection> Sections { get { return _sections; } }
        public ObservableCollection<URSetting> Settings { get { return _settings; } }

        /// <summary>
        /// FlexLogic entries as the grids show them in the chosen compare mode
        /// </summary>
        public ObservableCollection<URSetting> SettingsFlexEE
        {
            get { return _settingsFlexEE; }
            set { _settingsFlexEE = value; OnPropertyChanged("SettingsFlexEE"); }
        }

        public bool IsScreen { get { return _isScreen; } }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        /// <summary>
        /// Check box of the source tree
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool HasSearchKeyword
        {
            get { return _hasSearchKeyword; }
            set { _hasSearchKeyword = value; OnPropertyChanged("HasSearchKeyword"); }
        }

        public bool HasImportedSettings
        {
            get { return _hasImportedSettings; }
            set { _hasImportedSettings = value; OnPropertyChanged("HasImportedSettings"); }
        }

        public bool IsFlexlogicEditorScreen
        {
            // Only the exact text "true" counts; a missing attribute, or a section without a node,
            // reads false.
            get { return GetNodeAttribute(URConst.XMLNode_IsFlexlogicEditorScreen) == "true"; }
        }

        public bool IsAllLogicalDevicesScreen
        {
            get { return GetNodeAttribute(URConst.XMLNode_IsAllLogicalDevicesScreen) == "true"; }
        }

        public bool IsRxGOOSEMessageScreen
        {
            // Any section whose English name begins with this text counts, whatever follows it.
            get { return _sectionEnglishName.StartsWith("RxGOOSE Messages"); }
        }

        /// <summary>
        /// This section and all sections below it
        /// </summary>
        public IEnumerable<URSection> AllSections
        {
            // Pre-order, built lazily on each enumeration: this section first, then each child's
            // subtree in child order. A "first" search over it finds the earliest section in tree
            // order.
            get { return new[] { this }.Concat(_sections.SelectMany(s => s.AllSections)); }
        }

        /// <summary>
        /// The settings of this section and of all sections below it
        /// </summary>
        public IEnumerable<URSetting> AllSettings
        {
            get { return AllSections.SelectMany(s => s.Settings); }
        }
        #endregion

        #region Methods
        string GetNodeAttribute(string name)
        {
            return _node == null ? string.Empty : _node.GetAttribute(name);
        }

        /// <summary>
        /// Expands or collapses this section and every section below it
        /// </summary>
        public void SetItemExpanded(bool isExpanded)
        {
            foreach (URSection section in AllSections)
                section.IsExpanded = isExpanded;
        }

        /// <summary>
        /// Undo the import of every setting in this section and below it
        /// </summary>
        public void RestoreAllSettings(ref uint numberOfSettingsRestored)
        {
            // The counter is added to, never reset, so callers start it at 0.
            foreach (URSetting setting in AllSettings)
            {
                if (setting.RestoreValue())
                    numberOfSettingsRestored++;
            }
            // Only this section and those below it are refreshed; sections above keep their flag
            // until their own UpdateImportStatus runs.
            UpdateImportStatus();
        }

        /// <summary>
        /// Sets HasImportedSettings from the settings below; returns it
        /// </summary>
        public bool UpdateImportStatus()
        {
            bool hasImported = _settings.Any(s => s.IsImported);
            // Uses |= rather than || so every child section is visited and gets its own flag set.
            foreach (URSection section in _sections)
                hasImported |= section.UpdateImportStatus();
            HasImportedSettings = hasImported;
            return hasImported;
        }

        /// <summary>
        /// Marks the settings that contain every word and the sections that hold one; returns HasSearchKeyword
        /// </summary>
        public bool ApplySearch(string[] words)
        {
            // With no words, every section counts as holding one. |= visits every setting and
            // child, so each flag is rewritten.
            bool hasKeyword = words.Length == 0;
            foreach (URSetting setting in _settings)
                hasKeyword |= setting.ApplySearch(words);
            foreach (URSection section in _sections)
                hasKeyword |= section.ApplySearch(words);
            HasSearchKeyword = hasKeyword;
            return hasKeyword;
        }

        /// <summary>
        /// Writes the values back to the XML nodes
        /// </summary>
        public void SaveToXmlNode(bool isMarkImported)
        {
            foreach (URSetting setting in _settings)
                setting.SaveToXmlNode(isMarkImported);
            foreach (URSection section in _sections)
                section.SaveToXmlNode(isMarkImported);

            // Children are always written first. The section's own mark is written only on
            // screens, and only with isMarkImported.
            if (!isMarkImported || !_isScreen || _node == null)
                return;
            // HasImportedSettings must be up to date, as set by UpdateImportStatus. The attribute
            // is removed, not set to "false", when nothing below is imported.
            if (_hasImportedSettings)
                _node.SetAttribute(URConst.XMLNode_HasImportedSettings, "true");
            else
                _node.RemoveAttribute(URConst.XMLNode_HasImportedSettings);
        }
        #endregion
    }
}
