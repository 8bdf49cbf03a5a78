/// <summary>
/// Scrambles byte buffers in place using a key.
/// </summary>
internal static class ByteScrambler
{
    /// <summary>
    /// Scrambles the given data with the given key.
    /// </summary>
    /// <param name="key">Key bytes; at least three are used.</param>
    /// <param name="data">Data to scramble; modified in place.</param>
    /// <returns>The scrambled data.</returns>
    public static byte[] Scramble(byte[] key, byte[] data)
    {
        // The key must hold at least three bytes; a shorter key throws IndexOutOfRangeException.
        byte seed = key[1];
        int length = data.Length;
        // The buffer length feeds the starting state, so the same bytes give different output at
        // different lengths.
        byte previous = (byte)((length + 11) ^ (seed + 7));
        uint state = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
        ushort random = 0;

        for (int i = 0; i < length; i++)
        {
            if ((i & 1) == 0)
            {
                // One step of this linear congruential generator serves two bytes: the low byte of
                // the high 16 bits masks the even index and the next byte the odd one.
                state = state * 214013u + 2531011u;
                random = (ushort)(state >> 16);
            }

            byte mask = (byte)random;
            random >>= 8;

            byte current = data[i];
            data[i] = (byte)(current ^ seed ^ (previous + 3) ^ mask);
            // Each byte's mask uses the previous original byte, so output depends on all earlier
            // input bytes.
            previous = current;
        }

        return data;
    }
}
