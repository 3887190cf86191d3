internal sealed class Evrivik_SPL_ASM_mApHashTable
{
    /// <summary>
    /// This method computes a hash for a given string.
    /// </summary>
    /// <param name="s">string to hash</param>
    /// <returns>hash of the string, as an unsigned value</returns>
    static internal uint ComputeStringHash(string s)
    {
        uint h = default(uint);

        // A null string hashes to zero, the same value an empty string never gets.
        if (s != null)
        {
            // This is 32-bit FNV-1a: xor each UTF-16 code unit, then multiply, wrapping on
            // overflow.
            h = 2166136261u;
            for (int i = 0; i < s.Length; i++)
            {
                h = (((uint)s[i] ^ h) * 16777619u);
            }
        }

        return h;
    }
}
