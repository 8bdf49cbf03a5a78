/*
 * Lazily builds one shared ILicenseValidator, choosing among three implementations by hashing the
 * current user name modulo 3. A lock around creation means concurrent GetInstance calls get the
 * same object.
 */
using System;

internal sealed class StrategySelector
{
	private StrategySelector()
	{
	}

	private static readonly object syncRoot = new object();

	private static ILicenseValidator instance = null;

	private static string GetUserName()
	{
		// Falls back to an empty string if reading the user name throws or yields null, so the
		// hasher always gets a non-null input.
		string text = string.Empty;
		try
		{
			text = Environment.UserName;
		}
		catch
		{
			Lantevex.QuataTor.Common.Utilities.Logging.Logger.Verbose(StringTable.sc(-715905887));
		}
		if (text == null)
		{
			return string.Empty;
		}
		return text;
	}

	private static ILicenseValidator CreateInstance()
	{
		object obj;
		System.Threading.Monitor.Enter(obj = StrategySelector.syncRoot);
		ILicenseValidator result;
		try
		{
			if (StrategySelector.instance == null)
			{
				// A given user name always maps to the same validator type.
				switch (StringHasher.iz(StrategySelector.GetUserName()) % 3)
				{
				case 0:
					StrategySelector.instance = new RegistrationValidator();
					break;
				case 1:
					StrategySelector.instance = new LicenseValidator();
					break;
				case 2:
					StrategySelector.instance = new LicenseKeyValidator();
					break;
				}
			}
			result = StrategySelector.instance;
		}
		finally
		{
			System.Threading.Monitor.Exit(obj);
		}
		return result;
	}

	public static ILicenseValidator GetInstance()
	{
		return StrategySelector.CreateInstance();
	}
}
