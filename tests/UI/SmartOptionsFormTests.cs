/*
 * Checks that radio buttons added to one group of the smart options form act as a single choice.
 */
using Lantevex.QuataTor.SmartExtension.Interface.Controls;
using Lantevex.QuataTor.UI.SmartExtension.SmartOptions;
using Xunit;

namespace Lantevex.QuataTor.Tests.UI
{
    [Collection("UI")]
    public class SmartOptionsFormTests
    {
        [Fact]
        public void RadioButtonsOfAGroupAreOneChoice()
        {
            using (var form = new SmartOptionsForm())
            {
                IRadioButtonGroup group = form.Proxy.AddRadioButtonGroup();
                IRadioButton first = group.AddRadioButton("a"), second = group.AddRadioButton("b");
                int changes = 0;
                first.CheckedChanged += (s, e) => changes++;

                // Checking the second button clears the first, so the first button's handler runs
                // twice: once when checked and once when cleared.
                first.Checked = true;
                second.Checked = true;

                Assert.False(first.Checked);
                Assert.Equal(2, changes);
            }
        }
    }
}
