/// <summary>
/// Validates license keys by comparing the character at position 18 with a checksum of the first 18
/// characters, derives CRC bytes from a padded and normalized key text, and decodes key bytes into
/// license details through LicenseKeyCodec2.
/// </summary>
internal sealed class KeyCodec : KeyParser {
	protected override byte[] Decrypt(byte[] data, string key) {
		return data;
	}

	protected override bool CheckSpecialCharacter(string licenseKey) {
		// Keys shorter than 19 characters throw here or on the next line.
		var checksum = Checksum.yk(licenseKey.Substring(0, 18));
		var expected = StringTable.ni(-456610112).IndexOf(licenseKey[18]);
		return checksum == expected;
	}

	protected override AppLicenseDetails CreateFromBytes(byte[] keyBytes) {
		var codec = new LicenseKeyCodec2();
		return codec.DecodeLicense(keyBytes);
	}

	protected override byte[] GetCRC(string keyText) {
		// A ushort is concatenated as decimal digits, so a 10-character key appends "42".
		keyText = StringTable.ni(-456610247) + InsertPadding(keyText) + (ushort)(keyText.Length % 95 + 32);
		keyText = KeyNormalizer.xu(keyText);
		keyText += Checksum.yn(keyText);
		var result = Checksum.yr(keyText);
		return result;
	}

	protected override string InsertPadding(string text) {
		var builder = new System.Text.StringBuilder();
		for (int index = 0; index < text.Length; index++) {
			builder.Append(text[index]);
			var current = text[index];
			// At index 1, 'A' gives (65+1)%26+97 = 111, so the three digits "111" are appended
			// rather than a letter.
			if (index % 3 == 1 && current >= 32 && current <= 126) {
				builder.Append((ushort)((current + index) % 26 + 97));
			}
		}

		return builder.ToString();
	}
}
