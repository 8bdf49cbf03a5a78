using System;

// Stand-in for the decoder of the second key format (PLAN.md §5.2). Its layout is not part of the project, so it
// refuses every key with the ArgumentException KeyParser catches; it never makes a licence.
internal sealed class LicenseKeyCodec2 : LicenseKeyCodec
{
	public override AppLicenseDetails DecodeLicense(byte[] bytes)
	{
		throw new ArgumentException("Not a valid license.");
	}
}
