/*
 * Wraps a native sum of two spherical harmonic series, each given by C and S arrays and a degree,
 * with one radius a and one normalization. Two-slot pointer tables are allocated first. They go to
 * the native builder as outputs for the coefficient vectors it creates. FreeNative later destroys
 * both tables together with the native object and nulls every pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace NETGeographicLib
{
  public partial class SphericalHarmonic1 : System.IDisposable
  {
    public enum Normalization
    {
      FULL,
      SCHMIDT,
    }

    private unsafe GeographicLib.SphericalHarmonic1* m_pSphericalHarmonic1;

    private unsafe std.DoubleVector** m_C;
    private unsafe std.DoubleVector** m_S;

    /// <summary>
    /// Slot count used both for allocation and by DestroyVectorTable; it must equal the number of
    /// coefficient sets passed to CreateHarmonic.
    /// </summary>
    static int m_numCoeffVectors = 2;

    public unsafe
    SphericalHarmonic1(double[] C, double[] S, int N, double[] C1, double[] S1, int N1, double a, Normalization norm)
    {
      // The tables must exist before CreateHarmonic runs, because it receives them to write into.
      m_C = (std.DoubleVector**)Module1.AllocateMemory((ulong)(m_numCoeffVectors * sizeof(std.DoubleVector*)));
      m_S = (std.DoubleVector**)Module1.AllocateMemory((ulong)(m_numCoeffVectors * sizeof(std.DoubleVector*)));
      m_pSphericalHarmonic1 = (GeographicLib.SphericalHarmonic1*)Module1.CreateHarmonic(m_C, m_S, a, (int)norm, (C, S, N), (C1, S1, N1));
    }

    private unsafe void
    FreeNative()
    {
      // The native object holds 2 coefficient sets of 32 bytes, then a and norm.
      if (m_pSphericalHarmonic1 != null)
      {
        Module1.delete(m_pSphericalHarmonic1, 80);

        m_pSphericalHarmonic1 = null;
      }
      // m_C and m_S are set and cleared together, so one check on m_C covers both.
      if (m_C != null)
      {
        Module1.DestroyVectorTable(m_C, m_numCoeffVectors);
        Module1.DestroyVectorTable(m_S, m_numCoeffVectors);

        m_C = null;
        m_S = null;
      }
    }

    private void
    Destroy()
    {
      FreeNative();
    }

    public unsafe SphericalCoefficients
    Coefficients()
    {
      var res = new SphericalCoefficients(Module1.AsSphericalCoeff(m_pSphericalHarmonic1));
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
