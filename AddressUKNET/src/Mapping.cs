using System;
using System.Text;
using System.Net;
using System.Globalization;

namespace AddressUKNET
{
    // ##SUMMARY Contains various functions for converting between co-ordinate systems and elipsoids.
    // ##SUMMARY In particular it allows the conversion between grid references and Longitude and Latitude in UK.
    public class Mapping
    {
        // ##SUMMARY Constructor, has no additional functionality, for future expansion
        public Mapping() { }

        // ##SUMMARY Entry point for all projection conversions.
        // ##REMARKS It is recommended that all co-ordinate conversions in the UK are done using this function.
        // ##SUMMARY Takes the type of co-ordinate system (projIn) and the pair of co-ordinates (xIn, yIn) and converts to the output system (projOut), with results xOut and yOut.
        // ##REMARKS If the co-ordinate system is different, then it is converted by an intermediate conversion via Longitude and Latitude and a Helmert transformation between the ellipsoids.
        // ##PARAM projIn Contains the type of the Co-ordinate system. Valid values are 1 = Airy1830 Easting/Northing, 2 = Airy1849 Easting/Northing, 3 = Airy1830 Longitude/Latitude, 4 = Airy1849 Longitude/Latitude, 5 = WGS84 Longitude/Latitude
        // ##PARAM xIn Contains the first dimension of the input grid of co-ordinates. Longitude for Longitude and Latitude, Easting for Airy1830 or Airy1849.
        // ##PARAM yIn Contains the second dimension of the input grid of co-ordinates. Latitude for Longitude and Latitude, Northing for Airy1830 or Airy1849.
        // ##PARAM projOut Contains the type of the Output co-ordinate system. Valid values are 1 = Airy1830 Easting/Northing, 2 = Airy1849 Easting/Northing, 3 = Airy1830 Longitude/Latitude, 4 = Airy1849 Longitude/Latitude, 5 = WGS84 Longitude/Latitude
        // ##PARAM xOut Contains the first dimension of the output grid of co-ordinates. Longitude for Longitude and Latitude, Easting for Airy1830 or Airy1849.
        // ##PARAM yOut Contains the second dimension of the output grid of co-ordinates. Latitude for Longitude and Latitude, Northing for Airy1830 or Airy1849.
        public bool GeoRefConvert(int projIn, double xIn, double yIn, int projOut, ref double xOut, ref double yOut)
        {
            if ((projIn < 1) || (projIn > 5)) // Validate input values
                return false;

            if ((projOut < 1) || (projOut > 5))
                return false;

            // Grid inputs are bounded to 0 < easting ≤ 700000 and -100000 < northing ≤ 1300000
            // metres. Longitude/latitude inputs are bounded to -12..3 and 48..70 degrees.
            if (projIn < 3) // Ordnance Survey Easting/Northing projections
            {
                if ((xIn <= 0) || (yIn <= -100000)) // Valid grid values
                    return false;
                if ((xIn > 700000) || (yIn > 1300000))
                    return false;
            }
            else
            { // Latitude and Longitude UK Bounds
                if ((xIn < -12) || (xIn > 3)) // Valid bounds calculations
                    return false;
                if ((yIn < 48) || (yIn > 70))
                    return false;
            }

            // Identical systems return the input unchanged, with no round trip through the
            // formulas.
            if (projIn == projOut)
            {
                xOut = xIn;
                yOut = yIn;
                return true;
            }

            // Convert from Easting/Northing to Long/Lat, then to desired Easting/Northing
            Mapping.Ellipse eIn;
            double xWGS = 0;
            double yWGS = 0;
            // Grid input is first unprojected to longitude/latitude on its own Airy ellipsoid.
            // From here on xWGS and yWGS hold longitude and latitude in degrees on eIn, whatever
            // the ellipsoid.
            if ((projIn == 1) || (projIn == 2)) // Easting/Northing - ordnance survey projections
            {
                eIn = (projIn == 1) ? Ellipse.Airy1830 : Ellipse.Airy1849;
                Grid2LongLat(eIn, xIn, yIn, ref xWGS, ref yWGS);
            }
            else
            {
                eIn = (projIn == 3) ? Ellipse.Airy1830 : (projIn == 4 ? Ellipse.Airy1849 : Ellipse.WGS84);
                xWGS = xIn;
                yWGS = yIn;
            }
            Mapping.Ellipse eOut = ((projOut == 1) || (projOut == 3)) ? Ellipse.Airy1830 : (((projOut == 2) || (projOut == 4)) ? Ellipse.Airy1849 : Ellipse.WGS84);

            // Only codes 1 and 2 reach LongLat2Grid. Those map to Airy1830 or Airy1849, the only
            // ellipsoids with grid constants in LoadGridValues.
            if ((projOut == 1) || (projOut == 2)) // Easting/Northing - ordnance survey projections
            {
                // Height is taken as zero because the inputs carry none. The height produced by
                // the datum shift is discarded.
                GeoRef p1 = new GeoRef(xWGS, yWGS, 0);
                GeoRef p2 = ConvertLatLong(p1, eIn, eOut);
                LongLat2Grid(eOut, p2.Longitude, p2.Latitude, ref xOut, ref yOut);
            }
            else
            {
                GeoRef p1 = new GeoRef(xWGS, yWGS, 0);
                GeoRef p2 = ConvertLatLong(p1, eIn, eOut);
                xOut = p2.Longitude;
                yOut = p2.Latitude;
            }

            return true;
        }

        private void LongLat2Grid(Ellipse eType, double Longitude, double Latitude, ref double Easting, ref double Northing)
        {
            // Load ellipse parameters
            double a = 0, b = 0, f = 0;
            LoadEllipse(eType, out a, out b, out f);
            // e is the first eccentricity. n is the third flattening used by the meridian arc
            // series.
            double e = Math.Sqrt(((a * a) - (b * b)) / (a * a));
            double n = (a - b) / (a + b);
            
            // Load grid constants
            double F0, Lat0, Long0, N0, E0;
            LoadGridValues(eType, out F0, out Lat0, out Long0, out N0, out E0);

            // Convert Parameters to radians
            double Phi = (Latitude * 2 * Math.PI) / 360;
            double Lambda = (Longitude * 2 * Math.PI) / 360;
            double Phi0 = (Lat0 * 2 * Math.PI) / 360;
            double Lambda0 = (Long0 * 2 * Math.PI) / 360;

            double M = ArcMeridian(b, n, F0, Phi0, Phi);

            double pMC = PerpMeridianCurvature(a, e, F0, Phi);
            double MC = MeridianCurvature(a, e, F0, Phi);
            // This is the eta-squared term, the ratio of the two radii of curvature minus one. It
            // is close to zero for these ellipsoids.
            double MC_PMC = (pMC / MC) - 1;

            // Longitude difference from the central meridian, in radians. The series terms below
            // are powers of this value.
            double lambda = Lambda - Lambda0;

            double Sn = Math.Sin(Phi);
            double Cs = Math.Cos(Phi);

            double Cs5 = Cs * Cs * Cs * Cs * Cs;
            double tan = Math.Tan(Phi);
            double tan2 = tan * tan;

            // N0 is added to the arc length so the northing is measured from the false origin. For
            // Airy1830 that is -100000 at latitude 49.
            double I = M + N0;
            double II = (pMC / 2) * Sn * Cs;
            double III = (pMC / 24) * Sn * Cs * Cs * Cs * (5 - (tan * tan) + (9 * MC_PMC));
            double IIIA = (pMC / 720) * Sn * Cs5 * (61 - (58 * tan2) + (tan2 * tan2));
            double IV = pMC * Cs;
            double V = (pMC / 6) * Cs * Cs * Cs * ((pMC / MC - tan2));
            double VI = (pMC / 120) * Cs5 * (5 - (18 * tan2) + (tan2 * tan2) + (14 * MC_PMC) - (58 * tan2 * MC_PMC));

            Northing = I + (lambda * lambda * II) + (lambda * lambda * lambda * lambda * III) + (lambda * lambda * lambda * lambda * lambda * lambda * IIIA);
            Easting = E0 + (lambda * IV) + (lambda * lambda * lambda * V) + (lambda * lambda * lambda * lambda * lambda * VI);
        }

        // Co-ordinate System Conversions
        private void Grid2LongLat(Ellipse eType, double Easting, double Northing, ref double Longitude, ref double Latitude)
        {
            // Load ellipse parameters
            double a = 0, b = 0, f = 0;
            LoadEllipse(eType, out a, out b, out f);
            double e = Math.Sqrt((a * a - b * b) / (a * a));
            double n = (a - b) / (a + b);

            // Load grid constants
            double F0, Lat0, Long0, N0, E0;
            LoadGridValues(eType, out F0, out Lat0, out Long0, out N0, out E0);

            // Convert Parameters to radians
            double Phi0 = (Lat0 * 2 * Math.PI) / 360;
            double Lambda0 = (Long0 * 2 * Math.PI) / 360;

            double Phi = Phi0;
            double M = 0;
            // Steps the latitude until the meridian arc from the true origin matches the northing
            // to within 0.0005 m, north or south of the origin.
            while (Math.Abs(Northing - N0 - M) >= 0.0005)
            {
                // Each step adds the remaining distance divided by the scaled major axis, a * F0,
                // as a latitude increment in radians. The arc is then recomputed from the new
                // latitude.
                Phi = ((Northing - N0 - M) / (a * F0)) + Phi;
                M = ArcMeridian(b, n, F0, Phi0, Phi);
            }

            double pMC = PerpMeridianCurvature(a, e, F0, Phi);
            double MC = MeridianCurvature(a, e, F0, Phi);
            double MC_PMC = (pMC / MC) - 1;
            double pMC2 = pMC * pMC;
            double pMC4 = pMC2 * pMC2;
            double tan = Math.Tan(Phi);
            double tan2 = tan * tan;
            double sec = 1 / (Math.Cos(Phi));

            double VII = tan / (2 * MC * pMC);
            // Series coefficient for the latitude correction in the fourth power of the easting
            // offset.
            double VIII = tan / (24 * MC * pMC2 * pMC) * (5 + (3 * tan2) + MC_PMC - (9 * tan2 * MC_PMC));
            double IX = tan / (720 * MC * pMC4 * pMC) * (61 + (90 * tan2) + (45 * tan2 * tan2));
            double X = sec / pMC;
            double XI = sec / (6 * pMC2 * pMC) * (pMC / MC + (2 * tan2));
            double XII = sec / (120 * pMC4 * pMC) * (5 + (28 * tan2) + (24 * tan2 * tan2));
            double XIIA = sec / (5040 * pMC4 * pMC2 * pMC) * (61 + (662 * tan2) + (1320 * tan2 * tan2) + (720 * tan2 * tan2 * tan2));
            // Easting offset from the false origin. Longitude and latitude come from odd and even
            // powers of it respectively.
            double dE = Easting - E0;
            double dE2 = dE * dE;
            double dE4 = dE2 * dE2;

            double Lat = Phi - (dE2 * (VII)) + (dE4 * (VIII)) - (dE4 * dE2 * (IX));
            Latitude = (Lat * 360) / (2 * Math.PI);
            double Long = Lambda0 + (dE * (X)) - (dE2 * dE * (XI)) + (dE4 * dE * (XII)) - (dE4 * dE2 * dE * (XIIA));
            Longitude = (Long * 360) / (2 * Math.PI);
        }

        #region Helper Methods

        // First function for conversion calculation
        private double ArcMeridian(double b, double n, double F0, double Phi1, double Phi2)
        {
            double dPhi = Phi2 - Phi1;
            double dSum = Phi1 + Phi2;
            double I = (1 + n + 1.25 * (n * n) + 1.25 * (n * n * n)) * dPhi;
            double II = (3 * n + 3 * (n * n) + 2.625 * (n * n * n)) * Math.Sin(dPhi) * Math.Cos(dSum);
            double III = (1.875 * (n * n) + 1.875 * (n * n * n)) * Math.Sin(2 * dPhi) * Math.Cos(2 * dSum);
            double IV = (35.0 / 24.0) * (n * n * n) * Math.Sin(3 * dPhi) * Math.Cos(3 * dSum);

            return b * F0 * (I - II + III - IV);
        }

        // Second function for conversion calculation
        private double MeridianCurvature(double a, double e, double F0, double Phi)
        {
            double Sn = Math.Sin(Phi);
            return ((a * F0 * (1 - e * e)) / Math.Pow(1 - (e * e * Sn * Sn), 1.5));
        }

        // Third function for conversion calculation
        private double PerpMeridianCurvature(double a, double e, double F0, double Phi)
        {
            double sn = Math.Sin(Phi);
            return (a * F0) / Math.Sqrt(1 - (e * e * sn * sn));
        }

        // Intermediate Longitude and Latitude - Longitude and Latitude Converter
        private GeoRef ConvertLatLong(GeoRef p1, Ellipse eType1, Ellipse eType2)
        {
            // Airy1830 and Airy1849 have no Helmert parameters between them, so the shift goes through WGS84.
            if ((eType1 != eType2) && (eType1 != Ellipse.WGS84) && (eType2 != Ellipse.WGS84))
                return ConvertLatLong(ConvertLatLong(p1, eType1, Ellipse.WGS84), Ellipse.WGS84, eType2);

            // Convert Long/Lats to Radians
            p1.Latitude = (p1.Latitude * 2 * Math.PI) / 360;
            p1.Longitude = (p1.Longitude * 2 * Math.PI) / 360;

            double a = 0;
            double b = 0;
            double f = 0;
            // uses values of a and f for first ellipse
            LoadEllipse(eType1, out a, out b, out f);

            double sinPhi = Math.Sin(p1.Latitude); // Calculate Sin and Cos of Latitude and Longitude
            double cosPhi = Math.Cos(p1.Latitude);
            double sinLambda = Math.Sin(p1.Longitude);
            double cosLambda = Math.Cos(p1.Longitude);

            double H = p1.Height;

            // eSq is the squared eccentricity of the source ellipsoid. It must be recomputed after
            // the second LoadEllipse below.
            double eSq = (((a * a) - (b * b)) / (a * a));
            double nu = a / Math.Sqrt(1 - (eSq * sinPhi * sinPhi));

            double x1 = (nu + H) * cosPhi * cosLambda;
            double y1 = (nu + H) * cosPhi * sinLambda;
            double z1 = (((1 - eSq) * nu) + H) * sinPhi;

            // Helmert translational paramters for between the different ellipsoids
            double tx = 0, ty = 0, tz = 0, rx = 0, ry = 0, rz = 0, s = 0;
            // A pair of ellipsoids not listed in LoadHelmert, such as an ellipsoid and itself,
            // leaves all seven parameters at zero. In that case only the change of ellipsoid is applied.
            LoadHelmert(eType1, eType2, out tx, out ty, out tz, out rx, out ry, out rz, out s);

            // Convert rotation parameters from seconds to radians
            rx = rx / (3600) * 2 * Math.PI / 360;
            ry = ry / (3600) * 2 * Math.PI / 360;
            rz = rz / (3600) * 2 * Math.PI / 360;

            // modify scale factor from ppm to an amount (unity)
            double m = (s / 1000000) + 1;

            // Calculate the differential transformation
            double x2 = tx + (x1 * m) - (y1 * rz) + (z1 * ry);
            double y2 = ty + (x1 * rz) + (y1 * m) - (z1 * rx);
            double z2 = tz - (x1 * ry) + (y1 * rx) + (z1 * m);

            // Reload values of a and f for second ellipse
            LoadEllipse(eType2, out a, out b, out f);
            double f1 = 1.0 / a;

            eSq = (((a * a) - (b * b)) / (a * a));

            double p = Math.Sqrt(x2 * x2 + y2 * y2);
            // Starting estimate that ignores height. It is refined in the loop below.
            double lat = Math.Atan2(z2, p * (1 - eSq));
            double prevLat = 2 * Math.PI;
            // Iterates the latitude until two successive values differ by no more than 1/a
            // radians, about 1.57e-7 for WGS84 (1 / 6378137). That is roughly one metre on the
            // surface. The start value 2π guarantees at least one pass, so nu is always set before
            // the height is computed.
            while (Math.Abs(lat - prevLat) > f1)
            {
                nu = a / Math.Sqrt(1 - (eSq * Math.Sin(lat) * Math.Sin(lat)));
                prevLat = lat;
                lat = Math.Atan2(z2 + (eSq * nu * Math.Sin(lat)), p);
            }

            double lon = Math.Atan2(y2, x2);
            // Height comes from the last nu computed in the loop. Moving the loop or the nu update
            // would give a height from a different latitude.
            H = p / Math.Cos(lat) - nu;

            // GeoRef takes longitude first, then latitude.
            GeoRef p2 = new GeoRef((lon * 360) / (2 * Math.PI), (lat * 360) / (2 * Math.PI), H);

            return p2;
        }

        // Loading Constants protocol

        private bool LoadEllipse(Ellipse eType, out double a, out double b, out double f)
        {
            a = 0; 
            b = 0; 
            f = 0;
            switch (eType)
            {
                case Ellipse.Airy1830:
                    a = 6377563.396;            //Airy 1830  Lat and Long Projection
                    b = 6356256.910;
                    f = 0.0033408506414970775;
                    break;
                case Ellipse.Airy1849:
                    a = 6377340.189;            //Airy 1849  Irish Easting/Northing Projection
                    b = 6356034.500;
                    f = 0.0033408506414970775;
                    break;
                case Ellipse.WGS84:
                    a = 6378137.000;            //WGS 84     GPS Longitude and Latitude
                    b = 6356752.3142;
                    f = 0.0033528106647474805;
                    break;
                case Ellipse.ETRS89:
                    // IUGG (1980 Geodetic Reference System)
                    a = 6378137.000;            //ETRS 89    Modern sattellite calculations
                    b = 6356752.314140;
                    f = 0.003352810681182319;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Grid constants exist only for Airy1830 and Airy1849. Any other ellipsoid gets zeros and
        /// false.
        /// </summary>
        private bool LoadGridValues(Ellipse eType, out double F0, out double Lat0, out double Long0, out double N0, out double E0)
        {
            F0 = 0;
            Lat0 = 0;
            Long0 = 0;
            N0 = 0;
            E0 = 0;
            switch (eType)
            {
                // Scale at the central meridian, true origin in degrees, and false origin in
                // metres.
                case Ellipse.Airy1830: // Airy 1830 projection parameters
                    F0 = 0.9996012717;
                    Lat0 = 49.0;
                    Long0 = -2.0;
                    N0 = -100000;
                    E0 = 400000;
                    break;
                case Ellipse.Airy1849: // Airy 1849 projection parameters
                    F0 = 1.000035;
                    Lat0 = 53.5;
                    Long0 = -8.0;
                    N0 = 250000;
                    E0 = 200000;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The seven parameters are translations in metres, rotations in arc seconds and scale in
        /// ppm. The listed WGS84 pairs return true; Airy1830↔Airy1849 and any other pair return
        /// false with all zeros.
        /// </summary>
        private bool LoadHelmert(Ellipse eType1, Ellipse eType2, out double tx, out double ty, out double tz, out double rx, out double ry, out double rz, out double s)
        {
            tx = 0;
            ty = 0;
            tz = 0;
            rx = 0;
            ry = 0;
            rz = 0;
            s = 0;

            if ((eType1 == Ellipse.Airy1830) && (eType2 == Ellipse.Airy1849))
            {
                return false; // Conversion not avaliable
            }
            else if ((eType1 == Ellipse.Airy1830) && (eType2 == Ellipse.WGS84)) // Convert Airy1830 data to WGS84 Data
            {
                // Airy1830 to WGS84. The reverse direction below uses the same values with every
                // sign negated.
                tx = 446.448;
                ty = -125.157;
                tz = 542.06;
                rx = 0.1502;
                ry = 0.2470;
                rz = 0.8421;
                s = -20.4894;
            }
            else if ((eType1 == Ellipse.Airy1849) && (eType2 == Ellipse.Airy1830))
            {
                return false;
            }
            else if ((eType1 == Ellipse.Airy1849) && (eType2 == Ellipse.WGS84))
            {
                tx = 482.53;
                ty = -130.596;
                tz = 564.557;
                rx = -1.042;
                ry = -0.214;
                rz = -0.631;
                s = 8.15;
            }
            else if ((eType1 == Ellipse.WGS84) && (eType2 == Ellipse.Airy1830))
            {
                tx = -446.448;
                ty = 125.157;
                tz = -542.06;
                rx = -0.1502;
                ry = -0.2470;
                rz = -0.8421;
                s = 20.4894;
            }
            else if ((eType1 == Ellipse.WGS84) && (eType2 == Ellipse.Airy1849))
            {
                tx = -482.53;
                ty = 130.596;
                tz = -564.557;
                rx = 1.042;
                ry = 0.214;
                rz = 0.631;
                s = -8.15;
            }
            else
            {
                return false;
            }
            return true;
        }

        #endregion
        
        #region Possible extension

        // What3Words identifies a square every three metres with three random words

        public string GetWhat3Words(double longitude, double latitude)
        {
            String strWhat3Words = "";

            try
            {
                // The query values take a decimal point whatever the current culture.
                String strUrl = @"http://www.lookup-host.example/assets/scripts/What3Words.php?lat=" + latitude.ToString(CultureInfo.InvariantCulture) + "&lng=" + longitude.ToString(CultureInfo.InvariantCulture);
                using (WebClient client = new WebClient())
                {
                    Byte[] bData = client.DownloadData(strUrl);
                    strWhat3Words = System.Text.Encoding.ASCII.GetString(bData);
                }
            }
            catch
            {
                strWhat3Words = "Connection failed";
            }
            return strWhat3Words;
        }

        #endregion

        // ##SUMMARY Latitude and Longitude structure with defined elevation - used internally by this class
        private class GeoRef
        {
            public double Latitude;
            public double Longitude;
            public double Height;

            public GeoRef(double Longitude, double Latitude, double Height)
            {
                this.Latitude = Latitude;
                this.Longitude = Longitude;
                this.Height = Height;
            }
        }

        // ##SUMMARY Co-ordinate system codes taken by GeoRefConvert
        public enum CoordRefSystem
        {
            BRITOSGB36 = 1, // ##ENUM Airy 1830 Easting/Northing
            LONLAT = 5 // ##ENUM WGS84 Longitude/Latitude
        };

        // ##SUMMARY Enum of the different possible ellipse types for the mapping system
        public enum Ellipse
        {
            Airy1830 = 0, // ##ENUM Airy 1830 Easting/Northing Ordnance Survey Projection for Great Britain
            Airy1849 = 1, // ##ENUM Airy 1849 Easting/Northing Ordnance Survery Projection for Ireland
            WGS84 = 2, // ##ENUM World Geodetic System GPS
            ETRS89 = 3 // ##ENUM European Terrestrial Reference System Modern Satellite Systems - not currently used
        }; // ##ENUM Easting/Northing Ordnance Survey Projection Systems in GB - Longitude/Latitude GPS Systems in GB - Northing/Easting Ordnance Survery Projection Systems in IE
    }
}
