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

    /// <summary>
    /// Tables of vector pointers rather than single vectors.
    /// </summary>
    private unsafe std.DoubleVector** m_C;
    private unsafe std.DoubleVector** m_S;

    static int m_numCoeffVectors = 3;

    private void
    Destroy()
    {
      FreeNative();
    }

    public unsafe SphericalCoefficients
    Coefficients()
    {
      var pC = (GeographicLib.SphericalEngine.coeff*)m_pSphericalHarmonic2;
      var res = new SphericalCoefficients(pC);
      // Keeps this object, and so its native memory, reachable until the view is built.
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
      // Native memory is already released here, so finalization is not needed.
      GC.SuppressFinalize(this);
      GC.KeepAlive(this);
    }
  }

}
