/*
 * Compares byte arrays and returns -1, 0 or 1 at the first differing byte. memcmp compares a
 * counted run starting at a separate offset in each array. bitcmp compares only the leading nBits
 * from index 0, masking the last partial byte. Bytes compare as unsigned values.
 */
namespace AddressUKNET
{
    class ByteOps
    {
        private ByteOps()
        {
        }

        /**
        Reimplementation of memcmp(3c).  See also, though, various optimised
        versions of memcmp(), e.g. with string instructions on the x86.
    */

        public static int memcmp(byte[] arr1,int nOffset1, byte[] arr2, int nOffset2, int cbComp)
        {
            // A cbComp of zero or less skips the loop and returns 0.
            for (int a = 0; a < cbComp; a++)
            {
                if (arr1[a+nOffset1] < arr2[a+nOffset2])
                {
                    return (-1);
                }
                if (arr1[a+nOffset1] > arr2[a+nOffset2])
                {
                    return (1);
                }
            }

            return (0);

        }
        /* memcmp */

        public static int bitcmp(byte[] arr1, byte[] arr2, int nBits) 
        {

            // Entry k keeps the top k bits of a byte. For example, nBits = 11 gives nBytes = 1 and
            // nBitsmod8 = 3, so mask 0xE0 compares only the top three bits of index 1.
            byte[] bytes = new byte[] { 0, 0x80, 0xC0, 0xE0, 0xF0, 0xF8, 0xFC, 0xFE }; 

            int n;
            int nBytes,
                nBitsmod8;


            if (nBits == 0)
            {
                return (0);
            }

            nBytes = nBits >> 3;

            /* count how many full bytes */
            for (n = 0; n < nBytes; n++)
            {
                if (arr1[n] < arr2[n])
                    return (-1);
                if (arr1[n] > arr2[n])
                    return (1);
            }

            /* count how many spare bits */
            nBitsmod8 = nBits - (nBytes << 3);

            // When nBits is a multiple of 8, returning here means index nBytes is never read.
            if (nBitsmod8 == 0)
                return (0);

            if ((arr1[nBytes] & bytes[nBitsmod8]) < (arr2[nBytes] & bytes[nBitsmod8]))
                return (-1);
            if ((arr1[nBytes] & bytes[nBitsmod8]) > (arr2[nBytes] & bytes[nBitsmod8]))
                return (1);

            return (0);
        }
    }
}
