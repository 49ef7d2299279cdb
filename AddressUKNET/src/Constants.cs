/*
 * Static buffer sizes and an area count; they are not readonly, so any code can reassign them.
 */
namespace AddressUKNET
{
    class Constants
    {
        private Constants()
        {
        }

        public static int INPUTBUFSIZE = 2048*4;
        public static int INDEXBUFSIZE = 2048;

        public static int NUM_AREAS = 125;


    }
}
