/*
 * Constant texts for the contextual ribbon tabs and the About dialog. The Resources class here has
 * the same name as the one in the Properties namespace, so a file that imports both namespaces
 * must qualify which one it means.
 */
namespace Lantevex.QuataTor.App.Localization
{
    /// <summary>Texts of the contextual ribbon tabs.</summary>
    internal static class QuataTorStrings
    {
        internal const string TabTitle = "QuataTor";
        internal const string SharedGroup = "Shared";
        internal const string ModificationGroup = "Modify";
        internal const string ModificationGroup_InsertButton = "Insert(Entry)";
        internal const string ModificationGroup_DeleteButton = "Delete(Entry)";
        internal const string ModificationGroup_RemoveButton = "Remove(Sync)";
        internal const string UnknownName = "Entries";
    }

    /// <summary>Texts of the About dialog.</summary>
    internal static class Resources
    {
        /// <summary>
        /// The texts holding {0} are composite format strings, and a literal brace in them would
        /// have to be doubled.
        /// </summary>
        internal const string AboutDialog_TimeLeftFormatString = "Version {0}";
        internal const string InvalidKeyDescription = "Not activated";
        internal const string KeyDetailsFormatString = "Licence: {0}";
        internal const string SubscriptionYears = "{0} years";
        internal const string TrialLicenseFormat = "Trial ({0})";
        /// <summary>
        /// These five texts end with a space, so several can be joined into one paragraph without
        /// adding separators.
        /// </summary>
        internal const string LicenseNeverExpires = "The licence never expires. ";
        internal const string LicenseExpirationUnknown = "The expiry date is unknown. ";
        internal const string ExpirationDateAppend = "The licence expires in {0}. ";
        internal const string LicenseTypeSubscription = "Subscription. ";
        internal const string LicenseTypePerpetual = "Perpetual licence. ";
        /// <summary>
        /// Formatting this returns its argument unchanged.
        /// </summary>
        internal const string VersionsStatus = "{0}";
        internal const string ProductNotActivated = "The product is not activated.";
        internal const string FailedToSetClipboardText = "The text could not be copied to the clipboard.";
        internal const string SubscriptionManager_Started = "The subscription manager has been started.";
        internal const string SubscriptionManager_Unable_To_Start = "The subscription manager could not be started.";
    }
}
