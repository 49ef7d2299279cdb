using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;


namespace Outline
{
	public static class CGoogleMap
	{
		// Generate a LatLng instance for Google Maps.
		public static string MakeGoogleLatLng(PointF pt)
		{
			// Latitude goes first in the LatLng call, and points here hold longitude in X and
			// latitude in Y.
			return "new google.maps.LatLng(" + pt.Y.ToString(CultureInfo.InvariantCulture) + "," + pt.X.ToString(CultureInfo.InvariantCulture) + ")";
		}

		// Return the coordinates of the rectangle that encloses the nodes in aNodes.
		public static RectangleF PolygonLimits(ArrayList aNodes)
		{
			int nI;
			PointF ptMin;
			PointF ptMax;
			PointF pt;

			// Nothing in the list
			nI = aNodes.Count;
			// An empty list gives an all-zero rectangle, the same result as a single node at
			// (0,0).
			if (nI < 1)
				return new RectangleF(0, 0, 0, 0);

			// Every element must be a boxed PointF, or the unboxing cast throws.
			ptMin = (PointF)aNodes[0];
			ptMax = ptMin;
			// Look through all nodes
			for (int nJ = 1; nJ < nI; ++nJ)
			{
				pt = (PointF)aNodes[nJ];
				if (pt.X < ptMin.X) // Update Longitude minimum
					ptMin.X = pt.X;
				if (pt.X > ptMax.X) // Update Longitude maximum
					ptMax.X = pt.X;
				if (pt.Y > ptMin.Y) // Update Latitude minimum
					ptMin.Y = pt.Y;
				if (pt.Y < ptMax.Y) // Update Latitude maximum
					ptMax.Y = pt.Y;
			}
			// Y is the largest latitude and the height is zero or negative, the same layout
			// CircleLimits returns.
			return new RectangleF(ptMin.X, ptMin.Y, (ptMax.X - ptMin.X), (ptMax.Y - ptMin.Y));
		}

		// Calculate the area covered by a circle centred as ptCentre with a circumference going through ptCircum
		public static RectangleF CircleLimits(PointF ptCentre, PointF ptCircum)
		{
			double R;
			PointF p1, p2;

			R = EarthDist(ptCentre.X, ptCentre.Y, ptCircum.X, ptCircum.Y);
			// p1 is min Longitude and max Latitude
			p1 = MoveAlongLatitude(ptCentre, -R);
			p1 = MoveAlongLongitude(p1, R);
			// p2 is max Longitude and min Latitude
			p2 = MoveAlongLatitude(ptCentre, R);
			// In the below, size.Width is negative (min of longitude is further west than max)
			p2 = MoveAlongLongitude(p2, -R);
			return new RectangleF(p1.X, p1.Y, p2.X - p1.X, p2.Y - p1.Y);
		}

		// Return the distances in metres between two longitude/latitude pairs.
		public static double EarthDist(double long1, double lat1, double long2, double lat2)
		{
			double a, b;
			double deg;
			double latm, latd, longd;
			double lat_r, long_r;
			double c2latm;
			double w, den1, den2;
			double R, val, F, H, G;

			// Convert degrees to radians
			deg = System.Math.PI / 180;
			latm = (lat1 + lat2) / 2 * deg;
			latd = (lat1 - lat2) / 2 * deg;
			longd = (long1 - long2) / 2 * deg;
			a = 6377563.396; // equatorial diameter (semi major)
			b = 6356256.910; // polar diameter (semi minor)
			lat_r = System.Math.Sin(latd);
			long_r = System.Math.Sin(longd);
			c2latm = System.Math.Sin(latm);

			// Square them all
			lat_r *= lat_r;
			long_r *= long_r;
			c2latm = c2latm * c2latm;

			// Get some terms for calculation
			den1 = lat_r * (1 - long_r) + (1 - c2latm) * long_r;
			den2 = (1 - lat_r) * (1 - long_r) + c2latm * long_r;
			// Coincident points make den1 zero and antipodal points make den2 zero, and both
			// return -1 rather than a distance.
			if (den1 == 0 || den2 == 0)
				return -1;

			// Calculate geometric average and ratio
			w = System.Math.Atan(System.Math.Sqrt(den1 / den2));
			// w is half the central angle in radians, so val is the spherical distance on the
			// semi-major axis before the flattening correction.
			R = System.Math.Sqrt(den1 * den2) / w;
			val = 2 * w * a;

			// Flattening of the ellipse and feedback terms
			F = (a - b) / a;
			H = (3 * R - 1) / 2 / den2;
			G = (3 * R + 1) / 2 / den1;

			return (val * (1 + F * (H * c2latm * (1 - lat_r) - G * (1 - c2latm) * lat_r)));
		}

		// Move pt1 distance metres along the longitude line keeping latitude constant.
		// This is a surface on the ellipsoid.
		public static PointF MoveAlongLatitude(PointF pt1, double dist)
		{
			PointF ptRet = new PointF();

			double rad, r;
			double a, b; // equatorial and polar diameters of earths ellipsoid
			double ecc; // eccentricity of the earths ellipse
			double deg; // length of a degree of longitude at latitude of pt1
			double Rn; // Normal radius of curvature

			rad = pt1.Y * System.Math.PI / 180;
			a = 6377563.396; // equatorial diameter (semi major)
			b = 6356256.910; // polar diameter (semi minor)
			ecc = System.Math.Sqrt((a * a - b * b) / (a * a));

			r = 2 * System.Math.PI * a * System.Math.Cos(rad); // radius of earths parallel at latitude
			Rn = 1 - (ecc * ecc * (System.Math.Sin(rad) * System.Math.Sin(rad)));
			Rn = System.Math.Sqrt(Rn); // radius of earths ellipse at latitude
			// At the equator r is about 40,071,413 m and Rn is 1, so 1000 m moves about 0.00898
			// degrees. Near the poles r tends to zero and the shift grows without bound.
			deg = dist * 360 * Rn / r; // number of degrees of latitude to move along the parallel
			// Longitude is not wrapped into -180..180.
			ptRet.X = pt1.X + (float)deg;
			ptRet.Y = pt1.Y;
			return ptRet;
		}

		// Move pt1 distance metres along the latitude line (great ellipse) keeping longitude constant.
		public static PointF MoveAlongLongitude(PointF pt1, double dist)
		{
			PointF ptRet = new PointF();

			double rad, r;
			double a, b; // equatorial and polar diameters of earths ellipsoid
			double ecc; // eccentricity of the earths ellipse
			double deg; // length of a degree of longitude at latitude of pt1
			double Rm; // meridian radius of curvature

			rad = pt1.Y * System.Math.PI / 180;
			a = 6377563.396; // equatorial diameter (semi major)
			b = 6356256.910; // polar diameter (semi minor)
			ecc = System.Math.Sqrt((a * a - b * b) / (a * a));

			r = 2 * System.Math.PI * a * (1 - (ecc * ecc));
			Rm = 1 - (ecc * ecc * (System.Math.Sin(rad) * System.Math.Sin(rad)));
			Rm = System.Math.Pow(Rm, 1.5); // radius of earths ellipse at latitude
			// At the equator r times Rm is about 39,804,000 m, so 1000 m moves about 0.00904
			// degrees of latitude, using curvature at the start latitude only.
			deg = dist * 360 * Rm / r; // number of degrees to move along ms_LatDirection
			ptRet.X = pt1.X;
			ptRet.Y = pt1.Y + (float)deg;
			return ptRet;
		}
	}
}
