/*
 * Activates the full version from a licence name and code, hands back the resulting details, and
 * reports changes of activation through IsActivatedChanged.
 */
using System;

namespace Lantevex.QuataTor.Common.Model.Licensing
{
    public interface IAppLicenseManager
    {
        event EventHandler IsActivatedChanged;

        bool IsActivated { get; }

        IAppLicenseDetails LicenseDetails { get; }

        bool ActivateFullVersion(string licenseName, string licenseCode, out IAppLicenseDetails licenseDetails);

        void Deactivate();
    }
}
