namespace Lantevex.QuataTor.Common.Model.Licensing
{
    // The fields of a licence key (LicenseKeyCodec): edition 2 bits, version 4 bits (ordered), type 2 bits, issuer 3 bits.
    public enum LicensedEdition
    {
        Standard
    }

    public enum LicensedVersion
    {
        v10,
        v20
    }

    public enum LicenseType
    {
        Normal
    }

    public enum LicenseIssuer
    {
        Program
    }
}
