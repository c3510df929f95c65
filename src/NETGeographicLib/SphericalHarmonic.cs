/*
 * Wraps a native spherical harmonic sum built from C and S coefficient arrays, a degree N, a
 * radius a and a normalization. The native builder returns the object and also pointers to two
 * coefficient vectors, which this class keeps and frees later. HarmonicSum and Coefficients pass
 * the object pointer back to native helpers. FreeNative releases all three pointers and nulls each
 * one, so a repeated Dispose does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace NETGeographicLib
{
  public class SphericalHarmonic : System.IDisposable
  {
    public enum Normalization
    {
      /// <summary>
      /// Passed to native code as its integer value, so the order of the members matters.
      /// </summary>
      FULL,
      SCHMIDT,
    }

    private unsafe GeographicLib.SphericalHarmonic* m_pSphericalHarmonic;

    private unsafe std.DoubleVector* m_C;
    private unsafe std.DoubleVector* m_S;

    public unsafe
    SphericalHarmonic(double[] C, double[] S, int N, double a, Normalization norm)
    {
      std.DoubleVector* pC;
      std.DoubleVector* pS;
      m_pSphericalHarmonic = (GeographicLib.SphericalHarmonic*)Module1.CreateHarmonic(&pC, &pS, a, (int)norm, (C, S, N));
      m_C = pC;
      m_S = pS;
    }

    private unsafe void
    FreeNative()
    {
      if (m_pSphericalHarmonic != null)
      {
        Module1.delete(m_pSphericalHarmonic, 48);

        m_pSphericalHarmonic = null;
      }
      if (m_C != null)
      {
        Module1.DestroyVector(m_C);

        Module1.delete(m_C, 24);

        m_C = null;
      }
      if (m_S != null)
      {
        Module1.DestroyVector(m_S);

        Module1.delete(m_S, 24);

        m_S = null;
      }
    }

    private void
    Destroy()
    {
      FreeNative();
    }

    public unsafe double
    HarmonicSum(double x, double y, double z)
    {
      double result = Module1.EvaluateHarmonicSum(m_pSphericalHarmonic, x, y, z);
      // Keeps this wrapper reachable until the native call has returned.
      GC.KeepAlive(this);
      return result;
    }

    public unsafe SphericalCoefficients
    Coefficients()
    {
      // The result holds copied arrays, so it stays usable after this object is disposed.
      var res = new SphericalCoefficients(Module1.AsSphericalCoeff(m_pSphericalHarmonic));
      GC.KeepAlive(this);
      return res;
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void
    Dispose([MarshalAs(UnmanagedType.U1)] bool @disposing)
    {
      if (@disposing)
      {
        // call dtor
        FreeNative();
      }
      else
      {
        // call dtor
        FreeNative();
      }
    }

    public void
    Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }

}
