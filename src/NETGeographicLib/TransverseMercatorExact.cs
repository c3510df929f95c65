/*
 * Owns a pointer to a native GeographicLib.TransverseMercatorExact object and releases it through
 * the standard dispose pattern, with Dispose() and Dispose(bool) both routing to FreeNative.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace NETGeographicLib
{
  public class TransverseMercatorExact : System.IDisposable
  {
    private unsafe GeographicLib.TransverseMercatorExact* m_pTransverseMercatorExact;

    private unsafe void
    FreeNative()
    {
      // The null check and reset let FreeNative run any number of times without freeing twice.
      if (m_pTransverseMercatorExact != null)
      {
        Module1.delete(m_pTransverseMercatorExact, 256);

        m_pTransverseMercatorExact = null;
      }
    }

    private void
    Destroy()
    {
      FreeNative();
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
