/*
 * Linear congruential generator on 24 bits. stdRandomize sets the state, and each stdRnd call
 * advances it and returns it scaled into [0, 1), so equal seeds always repeat the same sequence.
 */
namespace AddressUKNET
{
    /// <summary>
    /// Simple repeatable pseudo random number generator
    /// </summary>
    internal class CRandom
    {
        private uint lLast;

        public CRandom()
        {
        }

        public void stdRandomize(uint lSeed)
        {
            lLast = lSeed;
        }

        public double stdRnd()
        {
            lLast = (lLast * 1140671485u + 12820163u) & 16777215u;
            return lLast / 16777216.0;
        }
    }
}
