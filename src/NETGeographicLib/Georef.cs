/*
 * Maps a precision to a resolution through a native helper and searches for the inverse.
 */
using System;
using System.Runtime.CompilerServices;

namespace NETGeographicLib
{
  public class Georef
  {
    private Georef()
    {}

    public static double
    Resolution(int prec)
    {
      return Module1.GeorefResolution(prec);
    }

    public static int
    Precision(double res)
    {
      var v = Math.Abs(res);
      var k = 0;
      // Finds the smallest k whose resolution is at most |res|, never stopping at 1, and gives up
      // at 11.
      while (k == 1 || !(Module1.GeorefResolution(k) <= v))
      {
        ++k;
        if (k >= 11)
        {
          return 11;
        }
      }
      return k;
    }
  }
}
