using System.Windows.Forms;
using WinFormsParallaxEditor.Shared;

namespace WinFormsParallaxEditor.UI.Tabs
{
    /// <summary>The Effects view of the EntryAnim tab.</summary>
    public static class AnimShaderTabUI
    {
        /// <summary>
        /// The names are the ones the editor maps to shader effects. "None" comes first, because
        /// loading selects item 0 for a missing or unknown name.
        /// </summary>
        public static DoubleBufferedPanel CreateShaderSettingsUI(out CustomFlatComboBox effectDropdown)
        {
            var row = UIComponents.CreateLabelDropdownRow("Entry effect:", out ComboBox dropdown, new[] { "None", "Glitch", "ChromaticTV" }, 0);
            // CreateLabelDropdownRow builds a CustomFlatComboBox and hands it out as a ComboBox.
            effectDropdown = (CustomFlatComboBox)dropdown;
            return row;
        }
    }
}
