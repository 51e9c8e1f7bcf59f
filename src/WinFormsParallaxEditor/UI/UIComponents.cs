/*
 * Builds the rows of a dark-themed WinForms property panel as static factory methods. Each method
 * returns a new double-buffered panel docked to the top, and hands the inner controls back through
 * out parameters so the caller can read values and wire events. Most rows use a table with a label
 * or checkbox on the left and one or more inputs on the right. Rounded inputs sit inside
 * containers from CreateInputRoundedContainer, and a Resize handler re-centers each box.
 * ValidateTextbox recolors such a box and its container to show an error, a warning or the normal
 * state. Several checkbox rows enable or disable their paired input from the checkbox's
 * CheckedChanged event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WinFormsParallaxEditor.Shared;

namespace WinFormsParallaxEditor.UI
{
    /// <summary>
    /// Holds no fields, so all state lives in the returned controls. Every call creates fresh
    /// controls, and the caller must add the returned panel to a parent before it shows.
    /// </summary>
    public static class UIComponents
    {
        /// <summary>
        /// Picks one check by priority: empty text when acceptEmpty is set, then floatValidator,
        /// then stringValidator. A stringValidator is ignored whenever a floatValidator is also
        /// given, and with neither validator any text passes. It returns false only when the text
        /// fails to parse as a float on the float path, or when stringValidator rejects it. Example
        /// with floatValidator x =&gt; x &gt; 0: text " -2 " trims to "-2" and parses to -2. The
        /// validator returns false, so the result is true with amber colors. Text "abc" fails to
        /// parse, so the result is false with red colors.
        /// </summary>
        public static bool ValidateTextbox(CustomRoundedTextBox box, RoundedPanelDoubleBuffered container, Func<string, bool> stringValidator = null, Func<float, bool> floatValidator = null, bool acceptEmpty = false)
        {
            // Trimming lets surrounding spaces pass both the emptiness test and the float parse,
            // so " 5 " behaves like "5".
            var trimmedText = box.Text.Trim();
            var valid = true;
            // Separates a value that parsed but is out of range from a hard failure; only the
            // colors differ.
            bool useWarningInsteadOfFalse = false;
            // Checked before the validators, so whitespace-only text is accepted instead of
            // reaching float.TryParse, which would fail on it and paint the field red.
            if (acceptEmpty && string.IsNullOrEmpty(trimmedText))
            {
                valid = true;
            }
            else if (floatValidator != null)
            {
                // float.TryParse without a format provider uses the current culture, so whether
                // "1,5" or "1.5" parses depends on the machine's settings.
                if (float.TryParse(trimmedText, out float floatParsed))
                {
                    valid = floatValidator(floatParsed);
                    // A rejected but parseable number is turned back into a valid result with the
                    // warning flag set, so the method still returns true for it.
                    if (!valid)
                    {
                        useWarningInsteadOfFalse = true;
                        valid = true;
                    }
                }
                else
                {
                    valid = false;
                }
            }
            else if (stringValidator != null)
            {
                valid = stringValidator(trimmedText);
            }

            // At most one branch runs, because the warning flag is only set when valid has been
            // forced back to true. Both the container and the borderless box are painted so the
            // whole input area changes color.
            if (!valid)
            {
                container.BackColor = Color.FromArgb(155, 0, 0);
                box.BackColor = Color.FromArgb(155, 0, 0);
            }
            else if(useWarningInsteadOfFalse)
            {
                container.BackColor = Color.FromArgb(160, 120, 0);
                box.BackColor = Color.FromArgb(160, 120, 0);
            }
            else
            {
                // Restores UIConstants.InputBackground, the same color CreateInputRoundedContainer
                // gives new containers, so fixing the text clears an earlier red or amber state.
                container.BackColor = UIConstants.InputBackground;
                box.BackColor = UIConstants.InputBackground;
            }
            return valid;
        }
        /// <summary>
        /// Header row 35 px tall with 10 px padding above and below, which leaves 15 px for the
        /// label that fills it.
        /// </summary>
        public static DoubleBufferedPanel CreateSectionLabel(string text)
        {
            var panel = new DoubleBufferedPanel
            {
                Dock = DockStyle.Top,
                Height = 35,
                Padding = new Padding(0, 10, 0, 10)
            };

            // ToUpperInvariant keeps the header text the same on every culture, since
            // current-culture casing can map letters differently.
            var label = new Label
            {
                Text = text.ToUpperInvariant(),
                Font = new Font("Arial", 10, FontStyle.Bold),
                ForeColor = Color.DimGray,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Fill
            };

            panel.Controls.Add(label);
            return panel;
        }
        /// <summary>
        /// Label and plain TextBox split 40/60. The box has no rounded container, so this row gives
        /// nothing to pass to ValidateTextbox.
        /// </summary>
        public static DoubleBufferedPanel CreateLabeledInput(string labelText, out TextBox textBox, string defaultValue = "0", string unit = "")
        {
            var panel = new DoubleBufferedPanel { Height = 30, Dock = DockStyle.Top };
            var table = new DoubleBufferedTableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));

            var label = new Label
            {
                Text = labelText,
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Fill,
                Font = new Font("Arial", 9, FontStyle.Regular),
                ForeColor = Color.White
            };
            // Dock Fill stretches the box to the whole right cell, so its final size comes from
            // the column, not from Width.
            var localTextBox = new TextBox { Text = defaultValue, Width = 50, Dock = DockStyle.Fill };
            table.Controls.Add(label, 0, 0);
            table.Controls.Add(localTextBox, 1, 0);
            panel.Controls.Add(table);
            textBox = localTextBox;
            return panel;
        }
        /// <summary>
        /// Columns are a fixed 115 px label, an 85% input and a 0% trailing column. Percent columns
        /// share what the absolute columns leave, so 85 out of a total of 85 gives the input all of
        /// the remaining width. The container is returned so callers can pass it with the box to
        /// ValidateTextbox.
        /// </summary>
        public static DoubleBufferedPanel CreateLabeledSingleInputRow(string labelText, out CustomRoundedTextBox textBox, out RoundedPanelDoubleBuffered inputContainer, string defaultValue = "0")
        {
            var panel = new DoubleBufferedPanel { Height = 28, Dock = DockStyle.Top };

            var table = new DoubleBufferedTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 1
            };
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            // The 115 px first column also appears in the double, triple, checkbox-double and
            // button rows, which keeps their labels and inputs aligned when stacked.
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 115));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 85));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 0));

            var label = new Label
            {
                Text = labelText,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font("Arial", 9, FontStyle.Regular),
                ForeColor = Color.White
            };

            var tb = new CustomRoundedTextBox
            {
                Text = defaultValue,
                TextAlign = HorizontalAlignment.Center,
                BorderStyle = BorderStyle.None,
            };

            textBox = tb;

            // Each call returns a new container, so every input gets its own frame to recolor.
            var container = CreateInputRoundedContainer();
            container.Controls.Add(tb);

            // The box is not docked, so it would stay at its initial position without this
            // handler. Example: a container 100 px wide holding an 80 px box gives Left = (100 -
            // 80) / 2 = 10. Integer division rounds an odd leftover down.
            container.Resize += (s, e) =>
            {
                tb.Left = (container.Width - tb.Width) / 2;
                tb.Top = (container.Height - tb.Height) / 2;
            };

            table.Controls.Add(label, 0, 0);
            table.Controls.Add(container, 1, 0);

            panel.Controls.Add(table);
            inputContainer = container;
            return panel;
        }
        /// <summary>
        /// The checkbox toggles whether the rounded box is enabled. The container is not returned,
        /// so only the box and checkbox reach the caller.
        /// </summary>
        public static DoubleBufferedPanel CreateCheckboxLabeledInput(string checkboxText, out CheckBox checkBox, out TextBox textBox, string defaultValue = "0", bool defaultChecked = true)
        {
            var panel = new DoubleBufferedPanel
            {
                Height = 30,
                Dock = DockStyle.Top,
                Margin = new Padding(0)
            };

            var table = new DoubleBufferedTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1
            };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            var checkBoxControl = new CheckBox
            {
                Text = checkboxText,
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Checked = defaultChecked,
                Font = new Font("Arial", 9, FontStyle.Regular),
                ForeColor = Color.White,
                Margin = new Padding(6, 0, 0, 0)
            };

            var tb = new CustomRoundedTextBox
            {
                Text = defaultValue,
                TextAlign = HorizontalAlignment.Center,
                BorderStyle = BorderStyle.None,
                Enabled = defaultChecked,
                Width = 60,
                Height = 20
            };

            textBox = tb;

            var container = CreateInputRoundedContainer();
            container.Height = 26;
            container.Padding = new Padding(2);
            container.Controls.Add(tb);

            container.Resize += (s, e) =>
            {
                tb.Left = (container.Width - tb.Width) / 2;
                tb.Top = (container.Height - tb.Height) / 2;
            };

            // Only changes to the checkbox after creation raise this event. The starting state is
            // set by the two initializers above.
            checkBoxControl.CheckedChanged += (s, e) =>
            {
                tb.Enabled = checkBoxControl.Checked;
            };

            table.Controls.Add(checkBoxControl, 0, 0);
            table.Controls.Add(container, 1, 0);

            panel.Controls.Add(table);
            checkBox = checkBoxControl;
            return panel;
        }
        /// <summary>
        /// leftControl is a CheckBox when isCheckbox is set and a Label otherwise, so callers must
        /// cast it to the matching type.
        /// </summary>
        public static DoubleBufferedPanel CreateProportionalInputRow(string labelText, out Control leftControl, out TextBox resultTextBox, bool isCheckbox = false, string defaultValue = "0", bool checkboxDefault = true)
        {
            var panel = new DoubleBufferedPanel { Height = 30, Dock = DockStyle.Top };
            var table = new DoubleBufferedTableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));

            // A label row always gets an enabled box. A checkbox row follows checkboxDefault:
            // isCheckbox true with checkboxDefault false gives !true || false = false.
            var localTextBox = new TextBox { Text = defaultValue, Dock = DockStyle.Fill, Enabled = !isCheckbox || checkboxDefault };

            Control control;

            if (isCheckbox)
            {
                var checkBox = new CheckBox
                {
                    Text = labelText,
                    AutoSize = true,
                    Dock = DockStyle.Fill,
                    Checked = checkboxDefault
                };
                // Keeps the box's Enabled state equal to the checkbox after each toggle.
                checkBox.CheckedChanged += (s, e) => localTextBox.Enabled = checkBox.Checked;
                control = checkBox;
            }
            else
            {
                control = new Label
                {
                    Text = labelText,
                    TextAlign = ContentAlignment.MiddleLeft,
                    Dock = DockStyle.Fill,
                    Font = new Font("Arial", 9, FontStyle.Regular),
                    ForeColor = Color.White
                };
            }

            table.Controls.Add(control, 0, 0);
            table.Controls.Add(localTextBox, 1, 0);
            panel.Controls.Add(table);
            leftControl = control;
            resultTextBox = localTextBox;
            return panel;
        }
        /// <summary>
        /// The combo box is created as a CustomFlatComboBox but returned as a ComboBox. With null
        /// or empty items nothing is added and no item is selected.
        /// </summary>
        public static DoubleBufferedPanel CreateLabelDropdownRow(string labelText, out ComboBox resultComboBox, string[] dropdownItems = null, int defaultSelectedIndex = 0, bool v = false)
        {
            var panel = new DoubleBufferedPanel { Height = 30, Dock = DockStyle.Top };
            var table = new DoubleBufferedTableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));

            var label = new Label
            {
                Text = labelText,
                AutoSize = true,
                Dock = DockStyle.Fill,
                Font = new Font("Arial", 9, FontStyle.Regular),
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft
            };

            resultComboBox = new CustomFlatComboBox
            {
                Dock = DockStyle.Fill,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            if (dropdownItems != null && dropdownItems.Length > 0)
            {
                resultComboBox.Items.AddRange(dropdownItems);
                // Math.Min clamps a default that is too large. With 3 items and default 5, index 2
                // is selected. Values below -1 are not clamped, and ComboBox rejects them with an
                // exception.
                resultComboBox.SelectedIndex = Math.Min(defaultSelectedIndex, dropdownItems.Length - 1);
            }

            table.Controls.Add(label, 0, 0);
            table.Controls.Add(resultComboBox, 1, 0);
            panel.Controls.Add(table);
            return panel;
        }
        /// <summary>
        /// Same layout as the label dropdown row, but a checkbox replaces the label and enables the
        /// combo box. The 12 px left table padding indents the row.
        /// </summary>
        public static DoubleBufferedPanel CreateCheckboxDropdownRow(string checkboxText, out CheckBox resultCheckBox, out ComboBox resultComboBox, string[] dropdownItems = null, int defaultSelectedIndex = 0, bool checkboxDefault = true)
        {
            var panel = new DoubleBufferedPanel { Height = 30, Dock = DockStyle.Top };
            var table = new DoubleBufferedTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                Padding = new Padding(12, 0, 0, 0),
                Margin = new Padding(0)
            };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));

            var checkBoxControl = new CheckBox
            {
                Text = checkboxText,
                AutoSize = true,
                Anchor = AnchorStyles.Left,
                Checked = checkboxDefault,
                Font = new Font("Arial", 9, FontStyle.Regular),
                ForeColor = Color.White,
                Margin = new Padding(0)
            };

            // A standard ComboBox styled inline with a dark flat look, unlike the custom combo
            // boxes used by the other dropdown rows.
            var comboBoxControl = new ComboBox
            {
                Dock = DockStyle.Fill,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Enabled = checkboxDefault,
                Font = new Font("Segoe UI", 9, FontStyle.Regular),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(30, 30, 30),
                FlatStyle = FlatStyle.Flat,
            };

            if (dropdownItems != null && dropdownItems.Length > 0)
            {
                comboBoxControl.Items.AddRange(dropdownItems);
                // Same clamp as the label dropdown row. For example, default 10 with 4 items
                // selects index 3.
                comboBoxControl.SelectedIndex = Math.Min(defaultSelectedIndex, dropdownItems.Length - 1);
            }

            checkBoxControl.CheckedChanged += (s, e) =>
            {
                comboBoxControl.Enabled = checkBoxControl.Checked;
            };

            table.Controls.Add(checkBoxControl, 0, 0);
            table.Controls.Add(comboBoxControl, 1, 0);
            panel.Controls.Add(table);
            resultCheckBox = checkBoxControl;
            resultComboBox = comboBoxControl;
            return panel;
        }
        /// <summary>
        /// Like CreateCheckboxDropdownRow, but it returns the CustomFlatComboBox with its concrete
        /// type. The checkbox also fills its cell instead of being left-anchored.
        /// </summary>
        public static DoubleBufferedPanel CreateCheckboxDropdownRowOverride(string checkboxText, out CheckBox resultCheckBox, out CustomFlatComboBox resultComboBox, string[] dropdownItems = null, int defaultSelectedIndex = 0, bool checkboxDefault = true)
        {
            var panel = new DoubleBufferedPanel { Height = 30, Dock = DockStyle.Top, Margin= new Padding(18, 0, 0, 0) };
            var table = new DoubleBufferedTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                Padding = new Padding(3, 0, 0, 0)
            };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));

            var checkBoxControl = new CheckBox
            {
                Text = checkboxText,
                AutoSize = true,
                Dock = DockStyle.Fill,
                Checked = checkboxDefault,
                Font = new Font("Arial", 9, FontStyle.Regular),
                ForeColor = Color.White
            };

            // Begins with Enabled equal to checkboxDefault so the combo box and checkbox agree
            // before any toggle.
            var comboBoxControl = new CustomFlatComboBox
            {
                Dock = DockStyle.Fill,
                DropDownStyle = ComboBoxStyle.DropDownList,
                Enabled = checkboxDefault,
                Font = new Font("Segoe UI", 9, FontStyle.Regular),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(30, 30, 30),
                FlatStyle = FlatStyle.Flat
            };

            if (dropdownItems != null && dropdownItems.Length > 0)
            {
                comboBoxControl.Items.AddRange(dropdownItems);
                comboBoxControl.SelectedIndex = Math.Min(defaultSelectedIndex, dropdownItems.Length - 1);
            }

            // The checkbox then enables or disables the combo box on each change.
            checkBoxControl.CheckedChanged += (s, e) =>
            {
                comboBoxControl.Enabled = checkBoxControl.Checked;
            };

            table.Controls.Add(checkBoxControl, 0, 0);
            table.Controls.Add(comboBoxControl, 1, 0);
            panel.Controls.Add(table);
            resultCheckBox = checkBoxControl;
            resultComboBox = comboBoxControl;
            return panel;
        }
        /// <summary>
        /// A single checkbox with 5 px padding at each side and no linked input. The caller reads
        /// or handles its state directly.
        /// </summary>
        public static DoubleBufferedPanel CreateCheckboxRow(string checkboxText, out CheckBox resultCheckBox, bool defaultChecked = true)
        {
            var panel = new DoubleBufferedPanel { Height = 30, Dock = DockStyle.Top, Padding = new Padding(5, 0, 5, 0) };

            var checkBoxControl = new CheckBox
            {
                Text = checkboxText,
                AutoSize = true,
                Dock = DockStyle.Fill,
                Checked = defaultChecked,
                Font = new Font("Arial", 9, FontStyle.Regular),
                ForeColor = Color.White
            };

            panel.Controls.Add(checkBoxControl);
            resultCheckBox = checkBoxControl;
            return panel;
        }
        /// <summary>
        /// Places a label, a slider and a value label at fixed positions instead of using a table.
        /// The label spans 5–105 px, the slider 110–250 px and the value 250–285 px, so the panel
        /// needs about 285 px of width. The value label is not updated here, so the caller must
        /// update it when the slider moves.
        /// </summary>
        public static DoubleBufferedPanel CreateLabeledSlider(string labelText, int min, int max, int defaultValue, out TrackBar slider, out Label valueLabel)
        {
            var panel = new DoubleBufferedPanel { Height = 50, Dock = DockStyle.Top, Padding = new Padding(5, 5, 5, 0) };

            var label = new Label
            {
                Text = labelText,
                Width = 120,
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font("Arial", 9, FontStyle.Regular),
                ForeColor = Color.White
            };

            // The initializer sets Minimum and Maximum before Value, so defaultValue is checked
            // against the new range. A TrackBar throws if Value lies outside Minimum..Maximum.
            slider = new TrackBar
            {
                Minimum = min,
                Maximum = max,
                Value = defaultValue,
                TickFrequency = 10,
                SmallChange = 1,
                LargeChange = 5,
                Width = 120
            };

            valueLabel = new Label
            {
                Text = defaultValue.ToString(),
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Arial", 11, FontStyle.Regular),
                ForeColor = Color.White
            };

            // The "000" format pads to three digits, so 7 shows as "007", 42 as "042", and 150
            // stays "150", which keeps the text width steady as values change.
            valueLabel.Text = defaultValue.ToString("000");

            label.Location = new Point(5, 10);
            label.Size = new Size(100, 20);

            slider.Location = new Point(110, 5);
            slider.Size = new Size(140, 30);

            valueLabel.Location = new Point(250, 5);
            valueLabel.Size = new Size(35, 25);

            panel.Controls.Add(valueLabel);
            panel.Controls.Add(slider);
            panel.Controls.Add(label);

            // DoubleBuffered is a protected property, so it is set through reflection. The
            // null-conditional call skips the set if the property lookup returns nothing.
            panel.GetType().GetProperty("DoubleBuffered",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                ?.SetValue(panel, true);

            return panel;
        }
        /// <summary>
        /// A 3×3 grid puts the button in the middle cell. Columns are 15/70/15 percent, and rows
        /// are 10 px fixed, fill, and 10 px fixed. With the panel's 50 px height, the button is 50
        /// - 10 - 10 = 30 px tall and 70% of the width.
        /// </summary>
        public static DoubleBufferedPanel CreateCenteredRoundedButtonRow(string buttonText, out RoundedButton resultButton, DockStyle dock = DockStyle.Top)
        {
            var panel = new DoubleBufferedPanel
            {
                Dock = dock,
                Height = 50,
                BackColor = Color.Transparent
            };

            var table = new DoubleBufferedTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 3,
                RowCount = 3
            };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15));

            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 10));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 10));

            var button = new RoundedButton
            {
                Text = buttonText,
                Dock = DockStyle.Fill,
                BackColor = UIConstants.ButtonBackground,
                ForeColor = UIConstants.TextPrimary,
                FlatStyle = FlatStyle.Flat,
                CornerRadius = 7,
                Margin = new Padding(0)
            };

            button.FlatAppearance.BorderSize = 0;
            // Moves focus to the button's parent whenever the button receives it. Together with
            // TabStop false, keyboard navigation and clicks leave no focus on the button itself.
            button.GotFocus += (s, e) => button.Parent?.Focus();
            button.TabStop = false;

            table.Controls.Add(button, 1, 1);
            panel.Controls.Add(table);

            resultButton = button;
            return panel;
        }
        /// <summary>
        /// Eight columns: a 115 px label, then three pairs of a 15 px axis letter and a 20% box,
        /// then a 0% trailing column. The three equal percentages split what the 160 px of fixed
        /// columns leave. For example, a 460 px table leaves 300 px, so each box gets 100 px. The
        /// containers are not returned, so only the boxes reach the caller.
        /// </summary>
        public static DoubleBufferedPanel CreateLabeledTripleInputRow(string labelText, out CustomRoundedTextBox textBoxX, out CustomRoundedTextBox textBoxY, out CustomRoundedTextBox textBoxZ, string defaultValueX = "0", string defaultValueY = "0", string defaultValueZ = "0")
        {
            var panel = new DoubleBufferedPanel { Height = 28, Dock = DockStyle.Top};

            var table = new DoubleBufferedTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 8,
                RowCount = 1
            };
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 115));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 15));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 15));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 15));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 0));

            var label = new Label
            {
                Text = labelText,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font("Arial", 9, FontStyle.Regular),
                ForeColor = Color.White
            };

            // The left margin of 6 and bottom margin of 2 shift the axis letter inside its 15 px
            // column.
            var labelX = new Label
            {
                Text = "X",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Arial", 7, FontStyle.Bold),
                ForeColor = Color.White,
                Margin = new Padding(6,0,0,2)
            };
            var labelY = new Label
            {
                Text = "Y",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Arial", 7, FontStyle.Bold),
                ForeColor = Color.White,
                Margin = new Padding(6, 0, 0, 2)
            };
            var labelZ = new Label
            {
                Text = "Z",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Arial", 7, FontStyle.Bold),
                ForeColor = Color.White,
                Margin = new Padding(6, 0, 0, 2)
            };

            var tbX = new CustomRoundedTextBox
            {
                Text = defaultValueX,
                TextAlign = HorizontalAlignment.Center,
                BorderStyle = BorderStyle.None,
            };

            textBoxX = tbX;

            // Each axis gets its own container and Resize handler. The handler refers only to its
            // own box, so axes do not move each other.
            var containerX = CreateInputRoundedContainer();
            containerX.Controls.Add(tbX);

            containerX.Resize += (s, e) =>
            {
                tbX.Left = (containerX.Width - tbX.Width) / 2;
                tbX.Top = (containerX.Height - tbX.Height) / 2;
            };

            var tbY = new CustomRoundedTextBox
            {
                Text = defaultValueY,
                TextAlign = HorizontalAlignment.Center,
                BorderStyle = BorderStyle.None,
            };

            textBoxY = tbY;

            var containerY = CreateInputRoundedContainer();
            containerY.Controls.Add(tbY);

            containerY.Resize += (s, e) =>
            {
                tbY.Left = (containerY.Width - tbY.Width) / 2;
                tbY.Top = (containerY.Height - tbY.Height) / 2;
            };

            var tbZ = new CustomRoundedTextBox
            {
                Text = defaultValueZ,
                TextAlign = HorizontalAlignment.Center,
                BorderStyle = BorderStyle.None,
            };

            textBoxZ = tbZ;

            var containerZ = CreateInputRoundedContainer();
            containerZ.Controls.Add(tbZ);

            containerZ.Resize += (s, e) =>
            {
                tbZ.Left = (containerZ.Width - tbZ.Width) / 2;
                tbZ.Top = (containerZ.Height - tbZ.Height) / 2;
            };

            table.Controls.Add(label, 0, 0);
            table.Controls.Add(labelX, 1, 0);
            table.Controls.Add(containerX, 2, 0);
            table.Controls.Add(labelY, 3, 0);
            table.Controls.Add(containerY, 4, 0);
            table.Controls.Add(labelZ, 5, 0);
            table.Controls.Add(containerZ, 6, 0);

            panel.Controls.Add(table);
            return panel;
        }
        /// <summary>
        /// Six columns: a 115 px label, then two pairs of a 15 px axis letter and a 45% box, then a
        /// 0% trailing column. The boxes split what is left after 145 px. For example, a 345 px
        /// table gives each box 100 px. Both containers are returned so each axis can be passed to
        /// ValidateTextbox on its own.
        /// </summary>
        public static DoubleBufferedPanel CreateLabeledDoubleInputRow(
           string labelText,
           out CustomRoundedTextBox textBoxX,
           out CustomRoundedTextBox textBoxY,
           out RoundedPanelDoubleBuffered inputContainerX,
           out RoundedPanelDoubleBuffered inputContainerY,
           string defaultValueX = "0",
           string defaultValueY = "0")
        {
            var panel = new DoubleBufferedPanel { Height = 28, Dock = DockStyle.Top };

            var table = new DoubleBufferedTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 6,
                RowCount = 1
            };
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 115));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 15));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 15));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 0));

            var label = new Label
            {
                Text = labelText,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font("Arial", 9, FontStyle.Regular),
                ForeColor = Color.White
            };

            var labelX = new Label
            {
                Text = "X",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Arial", 7, FontStyle.Bold),
                ForeColor = Color.White,
                Margin = new Padding(6, 0, 0, 2)
            };
            var tbX = new CustomRoundedTextBox
            {
                Text = defaultValueX,
                TextAlign = HorizontalAlignment.Center,
                BorderStyle = BorderStyle.None,
            };
            textBoxX = tbX;
            var containerX = CreateInputRoundedContainer();
            containerX.Controls.Add(tbX);
            // Same centering as in the single-input row, applied to the X box.
            containerX.Resize += (s, e) =>
            {
                tbX.Left = (containerX.Width - tbX.Width) / 2;
                tbX.Top = (containerX.Height - tbX.Height) / 2;
            };

            var labelY = new Label
            {
                Text = "Y",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Arial", 7, FontStyle.Bold),
                ForeColor = Color.White,
                Margin = new Padding(6, 0, 0, 2)
            };
            var tbY = new CustomRoundedTextBox
            {
                Text = defaultValueY,
                TextAlign = HorizontalAlignment.Center,
                BorderStyle = BorderStyle.None,
            };

            textBoxY = tbY;
            var containerY = CreateInputRoundedContainer();
            containerY.Controls.Add(tbY);

            // Same centering applied to the Y box.
            containerY.Resize += (s, e) =>
            {
                tbY.Left = (containerY.Width - tbY.Width) / 2;
                tbY.Top = (containerY.Height - tbY.Height) / 2;
            };

            table.Controls.Add(label, 0, 0);
            table.Controls.Add(labelX, 1, 0);
            table.Controls.Add(containerX, 2, 0);
            table.Controls.Add(labelY, 3, 0);
            table.Controls.Add(containerY, 4, 0);

            panel.Controls.Add(table);
            inputContainerX = containerX;
            inputContainerY = containerY;
            return panel;
        }
        /// <summary>
        /// Same grid as CreateLabeledDoubleInputRow with a checkbox in the first column. The
        /// checkbox is not linked to the boxes here, so the caller decides what checking it does.
        /// </summary>
        public static DoubleBufferedPanel CreateCheckboxDoubleInputRow(
            string checkboxText,
            out CheckBox mainCheckBox,
            out CustomRoundedTextBox textBoxX,
            out CustomRoundedTextBox textBoxY,
            out RoundedPanelDoubleBuffered inputContainerX,
            out RoundedPanelDoubleBuffered inputContainerY,
            string defaultValueX = "0",
            string defaultValueY = "0")
        {

            var panel = new DoubleBufferedPanel { Height = 28, Dock = DockStyle.Top };

            var table = new DoubleBufferedTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 6,
                RowCount = 1
            };
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 115));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 15));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 15));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 0));

            // AutoSize is false and the checkbox is docked to fill, so the checkbox occupies the
            // whole 115 px column. It starts unchecked because no default is applied.
            var checkBox = new CheckBox
            {
                Text = checkboxText,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font("Arial", 9, FontStyle.Regular),
                ForeColor = Color.White,
                AutoSize = false,
            };

            mainCheckBox = checkBox;

            var labelX = new Label
            {
                Text = "X",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Arial", 7, FontStyle.Bold),
                ForeColor = Color.White,
                Margin = new Padding(6, 0, 0, 2)
            };

            var tbX = new CustomRoundedTextBox
            {
                Text = defaultValueX,
                TextAlign = HorizontalAlignment.Center,
                BorderStyle = BorderStyle.None,
            };

            textBoxX = tbX;
            var containerX = CreateInputRoundedContainer();
            containerX.Controls.Add(tbX);

            containerX.Resize += (s, e) =>
            {
                tbX.Left = (containerX.Width - tbX.Width) / 2;
                tbX.Top = (containerX.Height - tbX.Height) / 2;
            };

            var labelY = new Label
            {
                Text = "Y",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Arial", 7, FontStyle.Bold),
                ForeColor = Color.White,
                Margin = new Padding(6, 0, 0, 2)
            };

            var tbY = new CustomRoundedTextBox
            {
                Text = defaultValueY,
                TextAlign = HorizontalAlignment.Center,
                BorderStyle = BorderStyle.None
            };

            textBoxY = tbY;
            var containerY = CreateInputRoundedContainer();
            containerY.Controls.Add(tbY);

            containerY.Resize += (s, e) =>
            {
                tbY.Left = (containerY.Width - tbY.Width) / 2;
                tbY.Top = (containerY.Height - tbY.Height) / 2;
            };

            table.Controls.Add(checkBox, 0, 0);
            table.Controls.Add(labelX, 1, 0);
            table.Controls.Add(containerX, 2, 0);
            table.Controls.Add(labelY, 3, 0);
            table.Controls.Add(containerY, 4, 0);

            panel.Controls.Add(table);
            inputContainerX = containerX;
            inputContainerY = containerY;
            return panel;
        }
        /// <summary>
        /// Four columns: a 115 px label, a main button filling the rest, a 24 px delete column and
        /// a 0% trailing column. The delete button starts hidden, so the caller must set Visible to
        /// show it. Both containers are returned so the caller can recolor them.
        /// </summary>
        public static DoubleBufferedPanel CreateLabeledButtonRow(string labelText, string buttonText, out Button mainButton, out Button deleteButton, out RoundedPanelDoubleBuffered mainButtonContainer, out RoundedPanelDoubleBuffered deleteButtonContainer)
        {
            var panel = new DoubleBufferedPanel { Height = 28, Dock = DockStyle.Top };

            var table = new DoubleBufferedTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 4,
                RowCount = 1
            };

            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 115));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 24));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 0));

            var label = new Label
            {
                Text = labelText,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font("Arial", 9, FontStyle.Regular),
                ForeColor = Color.White
            };

            var localMainButton = new Button
            {
                Text = buttonText,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Arial", 7, FontStyle.Regular),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(40, 40, 40),
                Height = 12,
                Dock = DockStyle.Fill,
                Margin = new Padding(0)
            };
            localMainButton.FlatAppearance.BorderSize = 0;

            mainButton = localMainButton;

            var localMainContainer = CreateInputRoundedContainer();
            localMainContainer.Controls.Add(localMainButton);

            localMainContainer.Resize += (s, e) =>
            {
                localMainButton.Left = (localMainContainer.Width - localMainButton.Width) / 2;
                localMainButton.Top = (localMainContainer.Height - localMainButton.Height) / 2;
            };
            mainButtonContainer = localMainContainer;
            // Starts hidden with no tab stop, and shows a hand cursor when visible.
            var localDeleteButton = new Button
            {
                Text = "X",
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 8, FontStyle.Bold),
                ForeColor = Color.Red,
                BackColor = Color.Transparent,
                Dock = DockStyle.Fill,
                Margin = new Padding(0),
                Visible = false,
                TabStop = false,
                Cursor = Cursors.Hand
            };
            localDeleteButton.FlatAppearance.BorderSize = 0;
            // Transparent hover and pressed colors keep the flat button from drawing a highlight
            // box behind the "X".
            localDeleteButton.FlatAppearance.MouseOverBackColor = Color.Transparent;
            localDeleteButton.FlatAppearance.MouseDownBackColor = Color.Transparent;

            deleteButton = localDeleteButton;

            var localDeleteButtonContainer = CreateInputRoundedContainer();
            // Padding is removed so the X can use the whole container. The container is 24 - 5 =
            // 19 px wide because the factory's margin takes 5 px on the left.
            localDeleteButtonContainer.Padding = new Padding(0);
            localDeleteButtonContainer.Controls.Add(localDeleteButton);
            deleteButtonContainer = localDeleteButtonContainer;

            table.Controls.Add(label, 0, 0);
            table.Controls.Add(localMainContainer, 1, 0);

            table.Controls.Add(localDeleteButtonContainer, 2, 0);

            panel.Controls.Add(table);
            return panel;
        }
        /// <summary>
        /// Shared frame for inputs. Its BackColor is the normal color that ValidateTextbox
        /// restores, and its margin is 5 px left, top and bottom with 0 on the right. In a 28 px
        /// row this leaves 28 - 5 - 5 = 18 px of height. Every call returns a new instance, so
        /// containers are never shared between inputs.
        /// </summary>
        public static RoundedPanelDoubleBuffered CreateInputRoundedContainer()
        {
            return new RoundedPanelDoubleBuffered
            {
                Dock = DockStyle.Fill,
                BackColor = UIConstants.InputBackground,
                CustomBorderRadius = 3,
                Margin = new Padding(5,5,0,5)
            };
        }
    }
}
