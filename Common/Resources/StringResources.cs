namespace Lantevex.QuataTor.Common.Resources
{
    /// <summary>Named texts (not hidden strings): each says what its name says.</summary>
    public static class StringResources
    {
        public static string KryptonCheckBoxWrapper_KryptonCheckBoxWrapper_kryptonCheckBox_should_not_be_null_ => "kryptonCheckBox should not be null.";

        public static string KryptonCheckBoxWrapper_OnCheckedChanged_An_error_occurred_in_one_or_more_UI_plugins_ => "An error occurred in one or more UI plugins.";
    }
}
