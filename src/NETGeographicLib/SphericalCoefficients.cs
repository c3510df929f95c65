/*
 * Copies a native coefficient set into managed arrays: its degree sizes and its C and S values.
 * Values are then read through a packed (n, m) index. Because Span.ToArray makes copies, the
 * object stays usable after the native source is released.
 */
using System;
using System.Runtime.CompilerServices;

namespace NETGeographicLib
{
  public class SphericalCoefficients
  {
    private Double[] m_C;
    private Double[] m_S;
    private int m_N;
    private int m_nmx;
    private int m_mmx;

    internal unsafe SphericalCoefficients(GeographicLib.SphericalEngine.coeff* c)
    {
      m_N = c->N;
      m_nmx = c->nmx;
      m_mmx = c->mmx;
      // Csize and Ssize give the element counts, so each span covers exactly the packed triangle
      // for nmx and mmx.
      m_C = new Span<Double>(c->C, Csize(m_nmx, m_mmx)).ToArray();
      m_S = new Span<Double>(c->S, Ssize(m_nmx, m_mmx)).ToArray();
    }

    public int Degree
    {
      get
      {
        return m_N;
      }
    }

    public int MaxDegree
    {
      get
      {
        return m_nmx;
      }
    }

    public int MaxOrder
    {
      get
      {
        return m_mmx;
      }
    }

    public int index(int n, int m)
    {
      // Column-major offset when each order m holds degrees m..N; e.g. N=2 gives (0,0)=0, (1,1)=3,
      // (2,2)=5.
      return m_N * m - (m - 1) * m / 2 + n;
    }

    public Double
    Cv(int k, int n, int m, Double f)
    {
      if (m <= m_mmx && n <= m_nmx)
      {
        // Terms with n beyond nmx or m beyond mmx give zero and are not read.
        return m_C[k] * f;
      }
      else
      {
        return 0;
      }
    }

    public Double
    Cv(int k)
    {
      return m_C[k];
    }

    public Double
    Sv(int k, int n, int m, Double f)
    {
      if (m <= m_mmx && n <= m_nmx)
      {
        // S has no m=0 column, so k is shifted down by that column's N+1 entries, which matches
        // Ssize = Csize - N - 1.
        return m_S[k - m_N - 1] * f;
      }
      else
      {
        return 0;
      }
    }

    public Double
    Sv(int k)
    {
      return m_S[k - m_N - 1];
    }

    // Size of the C coefficient array given the maximum degree N and order
    // M.
    public static int
    Csize(int N, int M)
    { return ((N + 1) * 2 - M) * (M + 1) / 2; }

    // Size of the S coefficient array given the maximum degree N and order
    // M.
    public static int
    Ssize(int N, int M)
    { return ((N + 1) * 2 - M) * (M + 1) / 2 - N - 1; }
  }
}
