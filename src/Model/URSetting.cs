/*
 * Holds one setting as read from its XML node, plus the state the import workflow adds to it: the
 * compared partner, the import mark with the value to restore, and the validation result.
 * ImportValue saves the original value on the first import only, RestoreValue brings it back, and
 * ValidateImportedValue judges the imported value by the setting's type. SaveToXmlNode writes the
 * value back into the same node the constructor read. IsDifferent, IsImported and
 * IsImportedValueValid also notify RowBrush, so the grid colour follows them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Xml;

namespace SoldaNia.Model
{
    /// <summary>
    /// One setting of a device screen, read from a "Setting" node of the device settings file
    /// </summary>
    class URSetting : modelBase
    {
        #region Fields
        /// <summary>
        /// The node the constructor read; it stays null for a setting made by the parameterless
        /// constructor, and SaveToXmlNode then writes nothing.
        /// </summary>
        XmlElement _node = null;
        string _settingName = string.Empty;
        string _value = string.Empty;
        /// <summary>
        /// Operand of a FlexLogic entry; it is 0 where the attribute is missing or is not a uint,
        /// because TryParse writes 0 when it fails.
        /// </summary>
        uint _flexValue = 0;
        UR_SETTING_TYPE _settingType = UR_SETTING_TYPE.Unknown;
        /// <summary>
        /// -1 stands for no enum list. The constructor sets it back after a failed parse because
        /// TryParse would leave 0, which would then look up enum list 0.
        /// </summary>
        int _enumFormatIndex = -1;
        /// <summary>
        /// The limits are kept as text; ValidateImportedValue parses them and ignores a limit that
        /// does not parse.
        /// </summary>
        string _minValue = string.Empty;
        string _maxValue = string.Empty;
        string _unit = string.Empty;
        bool _isReadonly = false;

        bool _isSelected = false;
        bool _isDifferent = false;
        URSetting _comparedSetting = null;
        /// <summary>
        /// Import state: _originalValue and _originalFlexValue mean something only while
        /// _isImported is true.
        /// </summary>
        bool _isImported = false;
        string _originalValue = string.Empty;
        uint _originalFlexValue = 0;
        URSetting _importedFromSetting = null;
        /// <summary>
        /// Starts true so a setting that was never imported is coloured and saved as valid.
        /// </summary>
        bool _isImportedValueValid = true;
        string _errorMsg = string.Empty;
        /// <summary>
        /// Starts true so every setting counts as matching before any search is run.
        /// </summary>
        bool _hasSearchKeyword = true;
        #endregion

        #region Constructors
        /// <summary>
        /// A setting with no node; the view model uses it for the blank rows of the FlexLogic
        /// grids, and its values stay empty.
        /// </summary>
        public URSetting()
        {
        }

        /// <summary>
        /// Reads the setting from its XML node
        /// </summary>
        public URSetting(XmlElement node)
        {
            _node = node;
            _settingName = node.GetAttribute(URConst.XMLNode_Setting_labelID);
            _value = node.GetAttribute(URConst.XMLNode_Setting_value);
            // When the parse fails, TryParse writes the enum's default value over the Unknown
            // initial value.
            Enum.TryParse(node.GetAttribute(URConst.XMLNode_Setting_Type), out _settingType);
            uint.TryParse(node.GetAttribute(URConst.XMLNode_Setting_FlexValue), out _flexValue);
            if (!int.TryParse(node.GetAttribute(URConst.XMLNode_Setting_EnumFormatIndex), out _enumFormatIndex))
                _enumFormatIndex = -1;
            _minValue = node.GetAttribute(URConst.XMLNode_Setting_MinValue);
            _maxValue = node.GetAttribute(URConst.XMLNode_Setting_MaxValue);
            _unit = node.GetAttribute(URConst.XMLNode_Setting_Unit);
            // Only the exact text "true" marks the setting read-only; "True" or "1" do not.
            _isReadonly = node.GetAttribute(URConst.XMLNode_Setting_IsReadonly) == "true";
        }
        #endregion

        #region Properties
        public string SettingName { get { return _settingName; } }

        public string Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged("Value"); }
        }

        /// <summary>
        /// The operand of a FlexLogic entry; URConst.FLEXLOGIC_END_OF_LIST ends the list
        /// </summary>
        public uint FlexValue
        {
            get { return _flexValue; }
            set { _flexValue = value; OnPropertyChanged("FlexValue"); }
        }

        public UR_SETTING_TYPE SettingType { get { return _settingType; } }
        public int EnumFormatIndex { get { return _enumFormatIndex; } }
        public string MinValue { get { return _minValue; } }
        public string MaxValue { get { return _maxValue; } }
        public string Unit { get { return _unit; } }
        public bool IsReadonly { get { return _isReadonly; } }

        /// <summary>
        /// The view model's equation splitting stops at the first entry for which this is true.
        /// </summary>
        public bool IsEndOfFlexList
        {
            get { return _flexValue == URConst.FLEXLOGIC_END_OF_LIST; }
        }

        /// <summary>
        /// Checked in the source grid for import
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        public bool IsDifferent
        {
            get { return _isDifferent; }
            set { _isDifferent = value; OnPropertyChanged("IsDifferent"); OnPropertyChanged("RowBrush"); }
        }

        /// <summary>
        /// The setting of the other device that this one was compared with
        /// </summary>
        public URSetting ComparedSetting
        {
            get { return _comparedSetting; }
            set { _comparedSetting = value; OnPropertyChanged("ComparedSetting"); }
        }

        public bool IsImported
        {
            get { return _isImported; }
            set { _isImported = value; OnPropertyChanged("IsImported"); OnPropertyChanged("RowBrush"); }
        }

        public string OriginalValue
        {
            get { return _originalValue; }
            set { _originalValue = value; OnPropertyChanged("OriginalValue"); }
        }

        public URSetting ImportedFromSetting
        {
            get { return _importedFromSetting; }
            set { _importedFromSetting = value; OnPropertyChanged("ImportedFromSetting"); }
        }

        public bool IsImportedValueValid
        {
            get { return _isImportedValueValid; }
            set { _isImportedValueValid = value; OnPropertyChanged("IsImportedValueValid"); OnPropertyChanged("RowBrush"); }
        }

        public string ErrorMsg
        {
            get { return _errorMsg; }
            set { _errorMsg = value; OnPropertyChanged("ErrorMsg"); }
        }

        public bool HasSearchKeyword
        {
            get { return _hasSearchKeyword; }
            set { _hasSearchKeyword = value; OnPropertyChanged("HasSearchKeyword"); }
        }

        /// <summary>
        /// Row colour of the setting grids
        /// </summary>
        public SolidColorBrush RowBrush
        {
            // Checked in order of priority: an invalid import beats a valid import, which beats a
            // plain difference. For example, a setting that is imported, valid and different gets
            // ImportedSettingBrush.
            get
            {
                if (IsImported && !IsImportedValueValid)
                    return StyleResManager.GetResourceColor("InvalidSettingBrush");
                if (IsImported)
                    return StyleResManager.GetResourceColor("ImportedSettingBrush");
                if (IsDifferent)
                    return StyleResManager.GetResourceColor("DifferentSettingBrush");
                return StyleResManager.GetResourceColor("NormalSettingBrush");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets a new value as an imported one, keeping the original value for undo
        /// </summary>
        public void ImportValue(string value, uint flexValue, URSetting fromSetting)
        {
            // Only the first import saves the original. Importing A and then B onto a setting
            // loaded as X keeps OriginalValue X, so RestoreValue goes back to X and not to A.
            if (!IsImported)
            {
                OriginalValue = Value;
                _originalFlexValue = FlexValue;
            }
            Value = value;
            FlexValue = flexValue;
            // fromSetting may be null; the view model passes null for the END entries it adds
            // after a delete.
            ImportedFromSetting = fromSetting;
            IsImported = true;
        }

        /// <summary>
        /// Undo the import: the original value comes back
        /// </summary>
        public bool RestoreValue()
        {
            // Returns false for a setting that is not imported, so callers that count restores,
            // such as RestoreAllSettings, count only real undos.
            if (!IsImported) return false;

            Value = OriginalValue;
            FlexValue = _originalFlexValue;
            ImportedFromSetting = null;
            IsImported = false;
            // The validation marks are cleared, since a value that is not imported is not checked.
            IsImportedValueValid = true;
            ErrorMsg = string.Empty;
            return true;
        }

        /// <summary>
        /// Checks an imported value against the setting's type; sets IsImportedValueValid and ErrorMsg
        /// </summary>
        public void ValidateImportedValue(Dictionary<int, List<string>> enumLists)
        {
            // A setting that is not imported ends with an empty message and counts as valid, so
            // running this on every setting also clears errors left from an earlier run.
            string errorMsg = string.Empty;
            if (IsImported)
            {
                switch (SettingType)
                {
                    case UR_SETTING_TYPE.Number:
                        double number, min, max;
                        // Parsed with the invariant culture and NumberStyles.Float, so "1.5" reads
                        // as one and a half on any machine locale, and "1,5" fails. A limit that
                        // is empty or not a number is skipped: with MinValue "0" and an empty
                        // MaxValue, "-1" fails but "1e9" passes.
                        if (!double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                            errorMsg = string.Format("Value {0} is not a number", Value);
                        else if ((double.TryParse(MinValue, NumberStyles.Float, CultureInfo.InvariantCulture, out min) && number < min)
                            || (double.TryParse(MaxValue, NumberStyles.Float, CultureInfo.InvariantCulture, out max) && number > max))
                            errorMsg = string.Format("Value {0} is out of range {1} to {2}", Value, MinValue, MaxValue);
                        break;
                    case UR_SETTING_TYPE.Enum:
                        List<string> items;
                        // Fails both when there is no list for EnumFormatIndex (for example -1)
                        // and when the value is not an item of the list; the match is
                        // case-sensitive.
                        if (!enumLists.TryGetValue(EnumFormatIndex, out items) || !items.Contains(Value))
                            errorMsg = string.Format("Value {0} is not one of the target device's choices", Value);
                        break;
                    case UR_SETTING_TYPE.LogicalDevice:
                        // Only the length in characters is checked here; types other than these
                        // three are not checked and pass.
                        if (Value.Length > URConst.MaxIEDNameLogicalDeviceNameLength)
                            errorMsg = string.Format("Logical device name {0} is longer than {1} characters", Value, URConst.MaxIEDNameLogicalDeviceNameLength);
                        break;
                }
            }
            // Written on every call, so the grid's error text and colour follow the latest check.
            ErrorMsg = errorMsg;
            IsImportedValueValid = errorMsg == string.Empty;
        }

        /// <summary>
        /// Marks the setting where its name or value contains every word
        /// </summary>
        public bool ApplySearch(string[] words)
        {
            // Every word must appear somewhere in the name or the value, in any case. With no
            // words, All returns true, so an empty search marks every setting.
            string text = SettingName + " " + Value;
            HasSearchKeyword = words.All(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0);
            return HasSearchKeyword;
        }

        /// <summary>
        /// Writes the value (and with isMarkImported the import marks) back to the XML node
        /// </summary>
        public void SaveToXmlNode(bool isMarkImported)
        {
            // Blank rows have no node and are not written.
            if (_node == null) return;

            _node.SetAttribute(URConst.XMLNode_Setting_value, Value);
            // The operand attribute is written only for Flex settings, so other nodes get no new
            // attribute.
            if (SettingType == UR_SETTING_TYPE.Flex)
                _node.SetAttribute(URConst.XMLNode_Setting_FlexValue, FlexValue.ToString());

            // With isMarkImported false, the import marks already in the node are neither added
            // nor removed.
            if (isMarkImported && IsImported)
            {
                _node.SetAttribute(URConst.XMLNode_Setting_IsImported, "true");
                _node.SetAttribute(URConst.XMLNode_Setting_IsImportedValueValid, IsImportedValueValid ? "true" : "false");
                _node.SetAttribute(URConst.XMLNode_Setting_OriginalValue, OriginalValue);
            }
            else if (isMarkImported)
            {
                // Removing them clears marks left by an earlier marked save on a setting whose
                // import has since been undone.
                _node.RemoveAttribute(URConst.XMLNode_Setting_IsImported);
                _node.RemoveAttribute(URConst.XMLNode_Setting_IsImportedValueValid);
                _node.RemoveAttribute(URConst.XMLNode_Setting_OriginalValue);
            }
        }
        #endregion
    }
}
