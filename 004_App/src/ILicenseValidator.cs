/*
 * Contract for a license checker: validating a user name and key, reporting licensed, expired and
 * error states, and raising change notifications.
 */
using System;

internal interface ILicenseValidator
{
    bool IsLicensed();
    bool ValidateKey(string userName, string licenseKey);
    bool IsExpired();
    void SubscribeLicenseChanged(EventHandler handler);
    void UnsubscribeLicenseChanged(EventHandler handler);
    LicenseStatus LicenseState { get; }
    ActivationKey ActivationKey { get; }
    bool LaunchSubscriptionManager();
    bool HasGeneralDataAccessException();
    bool HasLicenseKeyServiceException();
}
