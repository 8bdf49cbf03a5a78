/*
 * Transforms data in place and returns the same array. Each byte is XORed with key[1], with 3 plus
 * the previous input byte, and with one byte from a 32-bit state. The state is seeded from key[0],
 * key[2] and the length, and stepped every second byte, with the low byte used on even positions
 * and the next byte on odd ones. It reads key[0] through key[2].
 */
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591
[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
internal static class StreamCipher
{
    public static byte[] Apply(byte[] key, byte[] data)
    {
        byte key_1 = key[1];
        int len = data.Length;

        uint dynamic_key_0 = key[0] | (uint)key[2] << 8;

        byte dynamic_key_1 = (byte)(len + 11 ^ key_1 + 7);
        uint dynamic_key_2 = dynamic_key_0 + ((uint)dynamic_key_1 << 3);
        ushort dynamic_key_3 = 0;

        for (int i = 0; i < len; i++)
        {
            // Change stream cipher key in every time cycle
            if ((i & 1) == 0)
            {
                dynamic_key_2 = dynamic_key_2 * 214013 + 2531011;
                dynamic_key_3 = (ushort)(dynamic_key_2 >> 16);
            }

            byte dynamic_key_4 = (byte)dynamic_key_3;
            dynamic_key_3 = (ushort)(dynamic_key_3 >> 8);

            byte temp = data[i];

            data[i] = (byte)(temp ^ key_1 ^ (dynamic_key_1 + 3) ^ dynamic_key_4);
            dynamic_key_1 = temp;
        }

        return data;
    }
}
#pragma warning restore 1591
