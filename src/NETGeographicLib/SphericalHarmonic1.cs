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

    /// <summary>
    /// Each holds a table of vector pointers rather than a single vector, unlike SphericalHarmonic.
    /// </summary>
    private unsafe std.DoubleVector** m_C;
    private unsafe std.DoubleVector** m_S;

    static int m_numCoeffVectors = 2;

    private void
    Destroy()
    {
      FreeNative();
    }

    public unsafe SphericalCoefficients
    Coefficients()
    {
      var pC = (GeographicLib.SphericalEngine.coeff*)m_pSphericalHarmonic1;
      var res = new SphericalCoefficients(pC);
      // Keeps the native object alive until the coefficient view has been built from it.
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
      // Finalization is suppressed once native memory has been released.
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }

}
