/*
 * Exposes the dialog's checkbox and two numeric boxes as typed properties: a caller sets them,
 * shows the form, and reads them back once OK sets the dialog result.
 */
using System;
using System.Windows.Forms;
using ComponentFactory.Krypton.Toolkit;

namespace Lantevex.QuataTor.UI.SmartExtension.SmartResize
{
    public partial class SmartResizeShapeGroupSettingsForm : AutoSizeForm
    {
        public SmartResizeShapeGroupSettingsForm()
        {
            InitializeComponent();
        }

        public bool IsSmartResizeEnabled
        {
            get { return cbEnableSmartResize.Checked; }
            set { cbEnableSmartResize.Checked = value; }
        }

        /// <summary>
        /// Converts between the box's decimal value, which the designer caps at a maximum of 1000,
        /// and a float.
        /// </summary>
        public float MinWidth
        {
            get { return (float)Convert.ToDouble(numMinWidth.Value); }
            set { numMinWidth.Value = Convert.ToDecimal(value); }
        }

        public float MinHeight
        {
            get { return (float)Convert.ToDouble(numMinHeight.Value); }
            set { numMinHeight.Value = Convert.ToDecimal(value); }
        }

        private void NumericUpDown_Enter(object sender, EventArgs e)
        {
            KryptonNumericUpDown numericUpDown = sender as KryptonNumericUpDown;
            if (numericUpDown != null)
            {
                // Selects up to 99 characters from the start, which covers the whole number, so
                // typing replaces the old value.
                numericUpDown.Select(0, 99);
            }
        }
    }
}
