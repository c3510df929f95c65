/*
 * Converts between a precision level and a resolution: levels 0, 1 and 2 give 1/2, 1/4 and 1/12.
 */
using System;
using System.Runtime.CompilerServices;

namespace NETGeographicLib
{
  public class GARS
  {
    private GARS()
    {}

    public static double
    Resolution(int prec)
    {
      return 1.0 / (prec <= 0 ? 2 : (prec == 1 ? 4 : 12));
    }

    public static int
    Precision(double res)
    {
      const double res0 = 1/2.0;
      const double res1 = 1/4.0;
      var v = Math.Abs(res);
      // Thresholds invert Resolution; e.g. res 0.3 gives 1.
      return v >= res0 ? 0 : (v >= res1 ? 1 : 2);
    }
  }
}
