/*
 * Encrypts or decrypts one 64-bit block in place with the Tiny Encryption Algorithm: v holds the
 * two 32-bit halves and k holds four key words. decrypt undoes encrypt under the same key by
 * running the 32 rounds in reverse.
 */
namespace Galdetor.Communication.CANopen
{
    public static class CANopenTEA
    {
        public static void encrypt(uint[] v, uint[] k)
        {
            uint y = v[0];
            uint z = v[1];
            uint sum = 0;
            uint i; /* set up */
            uint delta = 0x9e3779b9; /* a key schedule constant */
            uint n = k[0];
            uint m = k[1];
            uint p = k[2];
            uint q = k[3]; /* cache key */
            for (i = 0; i < 32; i++)
            { /* basic cycle start */
                sum += delta;
                // Since + binds tighter than ^, this XORs ((z<<4)+n), (z+sum) and ((z>>5)+m); uint
                // arithmetic wraps silently.
                y += (z << 4) + n ^ z + sum ^ (z >> 5) + m;
                z += (y << 4) + p ^ y + sum ^ (y >> 5) + q;
            } /* end cycle */
            v[0] = y;
            v[1] = z;
        }
        public static void decrypt(uint[] v, uint[] k)
        {
            uint y = v[0];
            uint z = v[1];
            // This is the sum that encryption ends with: delta times 32, wrapped to 32 bits
            // (0xC6EF3720).
            uint sum = 3337565984;
            uint i; /* set up */
            uint delta = 0x9e3779b9; /* a key schedule constant */
            uint va = k[0];
            uint m = k[1];
            uint p = k[2];
            uint q = k[3]; /* cache key */
            for (i = 0; i < 32; i++)
            { /* basic cycle start */
                // z is undone before y because encryption updated y first.
                z -= (y << 4) + p ^ y + sum ^ (y >> 5) + q;
                y -= (z << 4) + va ^ z + sum ^ (z >> 5) + m;
                sum -= delta;
            }
            v[0] = y;
            v[1] = z;
        }
    }
}
