/*
 * Pins how GARS and Georef precisions map to resolutions in degrees and back again, including the
 * clamping of precisions outside each range.
 */
using NETGeographicLib;
using Xunit;

namespace NETGeographicLib.Tests
{
  public class ResolutionTests
  {
    [Fact]
    public void GarsResolutionFollowsPrecision()
    {
      Assert.Equal(1 / 2.0, GARS.Resolution(-1));
      Assert.Equal(1 / 2.0, GARS.Resolution(0));
      Assert.Equal(1 / 4.0, GARS.Resolution(1));
      Assert.Equal(1 / 12.0, GARS.Resolution(2));
      Assert.Equal(1 / 12.0, GARS.Resolution(5));
    }

    [Fact]
    public void GarsPrecisionIgnoresTheSign()
    {
      Assert.Equal(0, GARS.Precision(0.5));
      Assert.Equal(1, GARS.Precision(0.3));
      Assert.Equal(1, GARS.Precision(-0.3));
      Assert.Equal(2, GARS.Precision(0.1));
    }

    [Fact]
    public void GeorefResolutionIsBoundedBelowZeroAndAboveEleven()
    {
      Assert.Equal(15.0, Georef.Resolution(-1));
      Assert.Equal(1.0, Georef.Resolution(0));
      Assert.Equal(1 / 60.0, Georef.Resolution(1));
      Assert.Equal(1 / 60.0, Georef.Resolution(2));
      Assert.Equal(1 / 600.0, Georef.Resolution(3), 15);
      // Precision 11 is 1/60 divided by 10^9 degrees, so multiplying by 60e9 gives 1. Precision 12
      // is clamped to 11.
      Assert.Equal(1.0, Georef.Resolution(11) * 60.0e9, 12);
      Assert.Equal(Georef.Resolution(11), Georef.Resolution(12));
    }

    [Fact]
    public void GeorefPrecisionSkipsOneAndStopsAtEleven()
    {
      Assert.Equal(0, Georef.Precision(15));
      // Precision 1 is never returned: 0.5 and 1/60 both give 2, and a resolution of zero gives
      // the upper bound 11.
      Assert.Equal(2, Georef.Precision(0.5));
      Assert.Equal(2, Georef.Precision(1 / 60.0));
      Assert.Equal(3, Georef.Precision(-1 / 600.0));
      Assert.Equal(7, Georef.Precision(Georef.Resolution(7)));
      Assert.Equal(11, Georef.Precision(0));
    }
  }
}
