/*
 * Holds a native transverse Mercator object that is allocated here and filled with a, f and k0.
 * EquatorialRadius reads the radius back through a native helper. FreeNative releases the object
 * once and nulls the pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace NETGeographicLib
{
  public class TransverseMercator : System.IDisposable
  {
    private unsafe GeographicLib.TransverseMercator* m_pTransverseMercator;

    public unsafe
    TransverseMercator(double a, double f, double k0)
    {
      // Raw memory is allocated first and the struct is written into it; FreeNative passes the
      // same size to delete.
      m_pTransverseMercator = (GeographicLib.TransverseMercator*)Module1.AllocateMemory(192);
      *m_pTransverseMercator = new GeographicLib.TransverseMercator { a = a, f = f, k0 = k0 };
    }

    private unsafe void
    FreeNative()
    {
      if (m_pTransverseMercator != null)
      {
        Module1.delete(m_pTransverseMercator, 192);

        m_pTransverseMercator = null;
      }
    }

    private void
    Destroy()
    {
      FreeNative();
    }

    public unsafe double
    EquatorialRadius
    {
      get
      {
        // The radius is the first double of the native object, so this depends on that object's
        // field layout.
        double result = Module1.GetTransverseMercatorRadius(m_pTransverseMercator);
        // Keeps the wrapper alive until the native read has finished.
        GC.KeepAlive(this);
        return result;
      }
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
