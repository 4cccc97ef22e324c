/*
 * Computes an MD5 digest. HashCore buffers input into a 64-byte block and runs Transform on each
 * full block, HashFinal pads the tail and writes the state out as bytes, and Initialize resets
 * everything so the same object can hash again. The two static tables hold the rotation counts and
 * additive constants that Transform uses at each step.
 */
using System;
using System.Security.Cryptography;

/// <summary>
/// Computes the MD5 hash (RFC 1321) in managed code, keeping its four-word state in <see cref="ABCDStruct"/>.
/// </summary>
public class MD5Managed : HashAlgorithm
{
    private static readonly int[] Shifts = { 7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21 };
    private static readonly uint[] Sines = new uint[64];

    private ABCDStruct abcd;
    private readonly byte[] block = new byte[64];
    private int blockLength;
    private long totalLength;

    static MD5Managed()
    {
        for (int i = 0; i < Sines.Length; i++)
        {
            // Each constant is the integer part of |sin(i+1)| times 2^32, which fits in a uint.
            Sines[i] = (uint)Math.Floor(Math.Abs(Math.Sin(i + 1)) * 4294967296.0);
        }
    }

    /// <summary>
    /// Creates a new MD5 hash algorithm.
    /// </summary>
    public MD5Managed()
    {
        HashSizeValue = 128;
        Initialize();
    }

    /// <summary>
    /// Resets the state to the initial values of RFC 1321.
    /// </summary>
    public override void Initialize()
    {
        abcd.A = 0x67452301;
        abcd.B = 0xefcdab89;
        abcd.C = 0x98badcfe;
        abcd.D = 0x10325476;
        blockLength = 0;
        totalLength = 0;
    }

    /// <summary>
    /// Feeds the data into the hash, one 64 byte block at a time.
    /// </summary>
    protected override void HashCore(byte[] array, int ibStart, int cbSize)
    {
        totalLength += cbSize;
        while (cbSize > 0)
        {
            // Copies only what fits in the block. For example, with 100 bytes fed and 20 already
            // buffered, 44 bytes fill the block and are transformed, and the remaining 56 stay
            // buffered.
            int count = Math.Min(block.Length - blockLength, cbSize);
            Buffer.BlockCopy(array, ibStart, block, blockLength, count);
            blockLength += count;
            ibStart += count;
            cbSize -= count;
            if (blockLength == block.Length)
            {
                Transform();
                blockLength = 0;
            }
        }
    }

    /// <summary>
    /// Pads the message with its length in bits and returns the 16 byte digest.
    /// </summary>
    protected override byte[] HashFinal()
    {
        // Read before the padding goes through HashCore, because HashCore adds the padding's
        // length to totalLength.
        long bits = totalLength * 8;
        // Pads so the message ends on a multiple of 64 with room for 8 length bytes. With 10 bytes
        // buffered, 54 are added (reaching 64); with 60 buffered, 68 are added (reaching 128).
        byte[] padding = new byte[(blockLength < 56 ? 64 : 128) - blockLength];
        padding[0] = 0x80;
        for (int i = 0; i < 8; i++)
        {
            // The bit count fills the last 8 bytes, low byte first.
            padding[padding.Length - 8 + i] = (byte)(bits >> (8 * i));
        }
        HashCore(padding, 0, padding.Length);

        uint[] words = { abcd.A, abcd.B, abcd.C, abcd.D };
        byte[] hash = new byte[16];
        for (int i = 0; i < hash.Length; i++)
        {
            // Writes each state word low byte first, starting with A; for example, hash[5] is the
            // second-lowest byte of B.
            hash[i] = (byte)(words[i / 4] >> (8 * (i % 4)));
        }
        return hash;
    }

    private void Transform()
    {
        uint[] x = new uint[16];
        for (int i = 0; i < x.Length; i++)
        {
            x[i] = (uint)(block[i * 4] | block[i * 4 + 1] << 8 | block[i * 4 + 2] << 16 | block[i * 4 + 3] << 24);
        }

        uint a = abcd.A, b = abcd.B, c = abcd.C, d = abcd.D;
        for (int i = 0; i < 64; i++)
        {
            uint f;
            int g;
            if (i < 16)
            {
                f = (b & c) | (~b & d);
                g = i;
            }
            else if (i < 32)
            {
                f = (d & b) | (~d & c);
                g = (5 * i + 1) % 16;
            }
            else if (i < 48)
            {
                f = b ^ c ^ d;
                g = (3 * i + 5) % 16;
            }
            else
            {
                f = c ^ (b | ~d);
                g = (7 * i) % 16;
            }
            uint sum = a + f + Sines[i] + x[g];
            // Rotation counts repeat every 4 steps within each group of 16; for example, step 18
            // uses Shifts[4 + 2].
            int shift = Shifts[(i / 16) * 4 + i % 4];
            a = d;
            d = c;
            c = b;
            // Rotates sum left by shift and adds the result to b, while the other three words each
            // move down one place.
            b += (sum << shift) | (sum >> (32 - shift));
        }

        abcd.A += a;
        abcd.B += b;
        abcd.C += c;
        abcd.D += d;
    }
}
