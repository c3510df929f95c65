/*
 * Checks the wrappers backed by native code against values worked out by hand. It compares the
 * degree-2 harmonic sum with its closed form under both normalizations, checks the coefficient
 * views' sizes, indexing and scaled reads, and reads a projection's equatorial radius. It also
 * checks that calling Dispose twice raises no exception. C and S are shared: six cosine terms and
 * three sine terms for degree 2.
 */
using System;
using System.Linq;
using NETGeographicLib;
using Xunit;

namespace NETGeographicLib.Tests
{
  public class NativeObjectTests
  {
    private static readonly double[] C = { 1.0, -0.4, 0.3, 0.7, -0.2, 0.5 };
    private static readonly double[] S = { 0.6, -0.8, 0.25 };

    [Fact]
    public void HarmonicSumOfDegreeTwoMatchesTheClosedForm()
    {
      double a = 1.5, x = 0.3, y = -0.7, z = 0.5;
      double r = Math.Sqrt(x * x + y * y + z * z), t = z / r, u = Math.Sqrt(1 - t * t), l = Math.Atan2(y, x), q = a / r;
      // Degree by degree, fully normalized; SCHMIDT divides degree n by sqrt(2n + 1).
      double v0 = q * C[0];
      // Degree 1 uses P(1,0) = t and P(1,1) = u, each times sqrt(3); C[1] is (1,0), C[3] is (1,1),
      // and S[0] is its sine partner.
      double v1 = q * q * Math.Sqrt(3) * (C[1] * t + (C[3] * Math.Cos(l) + S[0] * Math.Sin(l)) * u);
      // Degree 2 uses the Schmidt forms (3t^2 - 1)/2, sqrt(3) t u and sqrt(3)/2 u^2, scaled by
      // sqrt(5) for full normalization.
      double v2 = q * q * q * Math.Sqrt(5) * (C[2] * (3 * t * t - 1) / 2
        + Math.Sqrt(3) * (C[4] * Math.Cos(l) + S[1] * Math.Sin(l)) * t * u
        + Math.Sqrt(3) / 2 * (C[5] * Math.Cos(2 * l) + S[2] * Math.Sin(2 * l)) * u * u);
      using var full = new SphericalHarmonic(C, S, 2, a, SphericalHarmonic.Normalization.FULL);
      using var schmidt = new SphericalHarmonic(C, S, 2, a, SphericalHarmonic.Normalization.SCHMIDT);
      Assert.Equal(v0 + v1 + v2, full.HarmonicSum(x, y, z), 12);
      Assert.Equal(v0 + v1 / Math.Sqrt(3) + v2 / Math.Sqrt(5), schmidt.HarmonicSum(x, y, z), 12);
    }

    [Fact]
    public void CoefficientsViewTheSet()
    {
      using var harmonic = new SphericalHarmonic(C, S, 2, 1, SphericalHarmonic.Normalization.FULL);
      var c = harmonic.Coefficients();
      Assert.Equal((2, 2, 2), (c.Degree, c.MaxDegree, c.MaxOrder));
      var k = c.index(2, 1);
      Assert.Equal(4, k);
      Assert.Equal((-0.2, -0.8), (c.Cv(k), c.Sv(k)));
      // Scaled reads multiply by the last argument: -0.2 × 2 and -0.8 × 0.5 both give -0.4.
      Assert.Equal((-0.4, -0.4), (c.Cv(k, 2, 1, 2), c.Sv(k, 2, 1, 0.5)));
      // Degree 3 is past MaxDegree 2, so both reads give 0 whatever the factor.
      Assert.Equal((0.0, 0.0), (c.Cv(k, 3, 1, 2), c.Sv(k, 3, 1, 2)));
    }

    [Fact]
    public void CoefficientsOfSeveralSetsViewTheFirst()
    {
      double[] C1 = { 2, 3, 4 }, S1 = { 5 };
      using var one = new SphericalHarmonic1(C, S, 2, C1, S1, 1, 1, SphericalHarmonic1.Normalization.FULL);
      using var two = new SphericalHarmonic2(C, S, 2, C1, S1, 1, new double[] { 6 }, new double[0], 0, 1, SphericalHarmonic2.Normalization.SCHMIDT);
      foreach (var c in new[] { one.Coefficients(), two.Coefficients() })
      {
        Assert.Equal(2, c.Degree);
        // Cv over k 0..5 returns C unchanged and Sv over k 3..5 returns S, so Sv is offset by N +
        // 1 = 3.
        Assert.Equal(C, Enumerable.Range(0, 6).Select(c.Cv));
        Assert.Equal(S, Enumerable.Range(3, 3).Select(c.Sv));
      }
    }

    [Fact]
    public void TransverseMercatorGivesItsEquatorialRadius()
    {
      using var projection = new TransverseMercator(6378137, 1 / 298.257223563, 0.9996);
      Assert.Equal(6378137, projection.EquatorialRadius);
    }

    [Fact]
    public void DisposingTwiceReleasesOnce()
    {
      var objects = new IDisposable[]
      {
        new SphericalHarmonic(C, S, 2, 1, SphericalHarmonic.Normalization.FULL),
        new SphericalHarmonic1(C, S, 2, C, S, 2, 1, SphericalHarmonic1.Normalization.FULL),
        new SphericalHarmonic2(C, S, 2, C, S, 2, C, S, 2, 1, SphericalHarmonic2.Normalization.FULL),
        new TransverseMercator(1, 0, 1),
      };
      foreach (var o in objects)
      {
        o.Dispose();
        // The test passes as long as the second call on each object raises no exception.
        o.Dispose();
      }
    }
  }
}
