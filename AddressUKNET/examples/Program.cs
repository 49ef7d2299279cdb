using System;
using AddressUKNET;

// Looks up the postcode given on the command line and converts its grid reference to WGS84.
class Program
{
    static int Main(string[] args)
    {
        Address objAdr = new Address();
        string sPostcode = "";
        if (args.Length < 1 || !objAdr.FormatPostcode(args[0], ref sPostcode))
        {
            Console.WriteLine("Usage: Example.exe POSTCODE");
            return 1;
        }
        int nEasting = 0, nNorthing = 0, nYear = 0, nQuarter = 0;
        string sPC = "";
        objAdr.GetGridReference(sPostcode, ref nEasting, ref nNorthing, ref sPC);
        if (nEasting == 0)
        {
            Console.WriteLine("Unknown postcode " + sPostcode);
            return 2;
        }
        objAdr.GetDateStamp(ref nYear, ref nQuarter);
        Console.WriteLine("{0}: easting {1}, northing {2} (data {3} quarter {4})", sPC, nEasting, nNorthing, nYear, nQuarter);

        // Northern Ireland's BT postcodes are on the Irish grid
        double dLongitude = 0, dLatitude = 0;
        objAdr.GeoRefConvert(sPC.StartsWith("BT") ? 2 : 1, nEasting, nNorthing, 5, ref dLongitude, ref dLatitude);
        Console.WriteLine("WGS84: longitude {0:F6}, latitude {1:F6}", dLongitude, dLatitude);
        Console.WriteLine("What3Words: " + objAdr.GetWhat3Words(dLongitude, dLatitude));
        return 0;
    }
}
