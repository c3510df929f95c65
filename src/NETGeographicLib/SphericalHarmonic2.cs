/*
 * Wraps a native sum of three spherical harmonic series, each given by its own C and S arrays and
 * degree, with one radius a and one normalization. The constructor allocates two pointer tables
 * with one slot per series and hands them to the native builder along with the three coefficient
 * sets. FreeNative deletes the native object, then destroys both tables, and nulls the pointers.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace NETGeographicLib
{
  public partial class SphericalHarmonic2 : System.IDisposable
  {
    public enum Normalization
    {
      FULL,
      SCHMIDT,
    }

    private unsafe GeographicLib.SphericalHarmonic2* m_pSphericalHarmonic2;

    private unsafe std.DoubleVector** m_C;
    private unsafe std.DoubleVector** m_S;

    /// <summary>
    /// Three slots, one for each coefficient set passed to CreateHarmonic; allocation and
    /// DestroyVectorTable must both use this count.
    /// </summary>
    static int m_numCoeffVectors = 3;

    public unsafe
    SphericalHarmonic2(double[] C, double[] S, int N, double[] C1, double[] S1, int N1, double[] C2, double[] S2, int N2, double a, Normalization norm)
    {
      // Both tables are allocated before the native object is built, because CreateHarmonic takes
      // them as arguments.
      m_C = (std.DoubleVector**)Module1.AllocateMemory((ulong)(m_numCoeffVectors * sizeof(std.DoubleVector*)));
      m_S = (std.DoubleVector**)Module1.AllocateMemory((ulong)(m_numCoeffVectors * sizeof(std.DoubleVector*)));
      m_pSphericalHarmonic2 = (GeographicLib.SphericalHarmonic2*)Module1.CreateHarmonic(m_C, m_S, a, (int)norm, (C, S, N), (C1, S1, N1), (C2, S2, N2));
    }

    private unsafe void
    FreeNative()
    {
      // The native object holds 3 coefficient sets of 32 bytes, then a and norm.
      if (m_pSphericalHarmonic2 != null)
      {
        Module1.delete(m_pSphericalHarmonic2, 112);

        m_pSphericalHarmonic2 = null;
      }
      // Both tables are freed under one check because they are created and cleared together.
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
      var res = new SphericalCoefficients(Module1.AsSphericalCoeff(m_pSphericalHarmonic2));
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
      // FreeNative nulls each pointer, so a later Dispose call finds nothing to free.
      Dispose(true);
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }

}
