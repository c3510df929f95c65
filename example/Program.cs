/*
 * Runs three independent demonstrations and prints each result to the console; each object backed
 * by native code lives only inside its using block.
 */
using System;
using NETGeographicLib;

// Resolution and precision of GARS and Georef, a small spherical harmonic sum and its coefficients, and a
// transverse Mercator projection's radius.
foreach (var prec in new[] { -1, 0, 1, 2, 3, 6, 11 })
{
  var gars = GARS.Resolution(prec);
  var georef = Georef.Resolution(prec);
  Console.WriteLine($"precision {prec,2}: GARS {gars:G6} deg (precision {GARS.Precision(gars)}), " +
    $"Georef {georef:G6} deg (precision {Georef.Precision(georef)})");
}

double[] C = { 1.0, -0.4, 0.3, 0.7, -0.2, 0.5 };
double[] S = { 0.6, -0.8, 0.25 };
using (var harmonic = new SphericalHarmonic(C, S, 2, 1.5, SphericalHarmonic.Normalization.FULL))
{
  Console.WriteLine($"harmonic sum of degree 2 at (0.3, -0.7, 0.5): {harmonic.HarmonicSum(0.3, -0.7, 0.5):G10}");
  var coefficients = harmonic.Coefficients();
  for (var m = 0; m <= coefficients.MaxOrder; ++m)
  {
    for (var n = m; n <= coefficients.MaxDegree; ++n)
    {
      var k = coefficients.index(n, m);
      // Sv is read only for m > 0 because S holds no m = 0 terms. The index k = index(n, m) counts
      // column by column over 0..5, so n 2 m 1 gives k 4.
      Console.WriteLine($"  n {n} m {m}: C {coefficients.Cv(k)}, S {(m > 0 ? coefficients.Sv(k) : 0)}");
    }
  }
}

using (var projection = new TransverseMercator(6378137, 1 / 298.257223563, 0.9996))
{
  Console.WriteLine($"transverse Mercator equatorial radius: {projection.EquatorialRadius} m");
}
