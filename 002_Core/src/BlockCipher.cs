using System;

internal static class BlockCipher
{
    public static byte[] XorBuffer(byte[] data, byte key)
    {
        // The buffer is changed in place, and the returned array is the same object that was
        // passed in.
        for (int _i = 0; _i < data.Length; _i++)
            data[_i] ^= key;
        return data;
    }

    public static byte[] Encrypt(byte[] data, FlaggedEquatableBase fingerPrint)
    {
        LicenseKeyProvider encryptor = new LicenseKeyProvider();
        encryptor.Configure(true, fingerPrint);

        //  Get the Block Size of the algorithm.
        int blockSize = encryptor.GetBlockSize();

        //  Create a MemoryStream to accept the encrypted bytes.
        var msEncrypt = new System.IO.MemoryStream();
        try
        {
            //  Read through the source data in blocksize chunks.
            for (int _i = 0; _i < data.Length; _i += blockSize)
            {
                //  Determine the number of bytes to read.
                int bytesRemain = Math.Min(blockSize, data.Length - _i);
                //  Transform the bytes of this chunk.
                byte[] dataIn = encryptor.TransformBytes(data, _i, bytesRemain);
                // The transformed length is taken from the result, not from bytesRemain, so output
                // chunks may differ in size from input chunks.
                msEncrypt.Write(dataIn, 0, dataIn.Length);
            }
            return msEncrypt.ToArray();
        }
        finally
        {
            msEncrypt.Dispose();
        }
    }

    public static byte[] Decrypt(byte[] data, SizePair licenseSet)
    {
        LicenseKeyProvider encryptor = new LicenseKeyProvider();
        encryptor.Configure(false, licenseSet);

        //  Get the Block Size of the algorithm.
        int blockSize = encryptor.GetBlockSize();

        // This call happens only on the decrypt path, after configuration and before any block is
        // transformed.
        encryptor.__nfd3d82880f9f3edebb929596();

        //  Create a MemoryStream to accept the decrypted bytes.
        var msEncrypt = new System.IO.MemoryStream();
        try
        {
            //  Read through the source data in blocksize chunks.
            for (int _i = 0; _i < data.Length; _i += blockSize)
            {
                //  Determine the number of bytes to read.
                int bytesRemain = Math.Min(blockSize, data.Length - _i);
                //  Transform the bytes of this chunk.
                byte[] dataIn = encryptor.TransformBytes(data, _i, bytesRemain);
                // Chunks are written in input order, so the output follows the same block sequence
                // as the input.
                msEncrypt.Write(dataIn, 0, dataIn.Length);
            }
            return msEncrypt.ToArray();
        }
        finally
        {
            msEncrypt.Dispose();
        }
    }
}
