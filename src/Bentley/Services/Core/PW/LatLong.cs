/*
 * Holds a latitude and longitude in decimal degrees and renders each as degrees, minutes and
 * seconds with a hemisphere letter.
 */
namespace Bentley.Services.Core.PW
{
    public class LatLong
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public LatLong(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", FormattedLatitude, FormattedLongitude);
        }

        /// <summary>
        /// A human readable version of Latitude in DMS format (degrees minutes seconds)
        /// </summary>
        public string FormattedLatitude
        {
            get
            {
                // The sign only picks the letter, so zero counts as N. Whole degrees come first,
                // then whole minutes from the fraction times 60, then seconds from what remains
                // times 60. Example: -33.8675 gives 33, then 0.8675 × 60 = 52.05 gives 52 minutes,
                // then 0.05 × 60 gives about 3 seconds, S; seconds are not rounded, so extra
                // floating-point digits may show.
                bool neg = Latitude < 0;
                double lat = System.Math.Abs(Latitude);

                double degree = System.Math.Floor(lat);
                lat -= degree;
                lat *= 60;

                double minutes = System.Math.Floor(lat);
                lat -= minutes;
                lat *= 60;

                double seconds = lat;

                string direction = neg ? "S" : "N";

                return string.Format("{0}° {1}' {2}\" {3}", degree, minutes, seconds, direction);
            }
        }

        public string FormattedLongitude
        {
            get
            {
                // Same steps as FormattedLatitude, with W for negative values and E otherwise.
                bool neg = Longitude < 0;
                double lon = System.Math.Abs(Longitude);

                double degree = System.Math.Floor(lon);
                lon -= degree;
                lon *= 60;

                double minutes = System.Math.Floor(lon);
                lon -= minutes;
                lon *= 60;

                double seconds = lon;

                string direction = neg ? "W" : "E";

                return string.Format("{0}° {1}' {2}\" {3}", degree, minutes, seconds, direction);
            }
        }
    }
}
