// Stand-in for the native side of the mixed assembly: the C++ standard library types (namespace std), the native
// GeographicLib objects, the C runtime's calendar time and the compiler's placement-new tags. Only the fields that
// the code reads are declared; the rest are empty unmanaged structs.
using System.Runtime.InteropServices;

namespace std
{
	/// <summary>A vector of doubles: first element, one past the last, end of storage.</summary>
	internal unsafe struct DoubleVector
	{
		public double* first;
		public double* last;
		public double* end;
	}

	/// <summary>The DoubleVector shape over 16-bit chars.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct WideCharVector { }

	/// <summary>The DoubleVector shape over native SphericalHarmonic objects.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct SphericalHarmonicVector { }

	/// <summary>The same vector shape over vectors of doubles.</summary>
	internal unsafe struct DoubleVectorVector
	{
		public DoubleVector* first;
		public DoubleVector* last;
		public DoubleVector* end;
	}

	/// <summary>
	/// The 32-byte string: a 16-byte inline buffer, whose first 8 bytes hold a heap pointer once capacity passes 15;
	/// then length; then capacity.
	/// </summary>
	internal unsafe struct String
	{
		public fixed sbyte buffer[16];
		public ulong length;
		public ulong capacity;
	}

	/// <summary>A node of the facet registry: next node, then the facet.</summary>
	internal unsafe struct _Fac_node
	{
		public _Fac_node* next;
		public _Facet_base* facet;
	}

	internal struct _Container_base0 { }
	internal struct _Facet_base { }
	internal struct _Fac_tidy_reg_t { }
	internal struct _Zero_then_variadic_args_t { }
	internal struct CharAllocator { }
	internal struct DoubleVectorIterator { }
	internal struct DoubleAllocator { }
	internal struct hf { }
	internal struct FacetPointer { }
	internal struct hv { }
	internal struct FacetPointerPair { }
	internal struct FacetDeleter { }
	internal struct StringConstIterator { }
	internal struct StringIterator { }
	internal struct WideCharVectorVector { }
	internal struct WideCharVectorAllocator { }
	internal struct WideCharVectorVectorPair { }
	internal struct WideCharAllocator { }
	internal struct WideCharVectorPair { }
	internal struct SphericalHarmonicAllocator { }
	internal struct DoubleVectorAllocator { }
	internal struct SphericalHarmonicVectorPair { }
	internal struct DoubleVectorVectorPair { }
}

namespace GeographicLib
{
	internal static class SphericalEngine
	{
		/// <summary>A coefficient set: degree, maximum degree and order, then the C and S values.</summary>
		internal unsafe struct coeff
		{
			public int N;
			public int nmx;
			public int mmx;
			public double* C;
			public double* S;
		}
	}

	/// <summary>One coefficient set, then a and norm (0 FULL, 1 SCHMIDT): 48 bytes.</summary>
	internal struct SphericalHarmonic
	{
		public SphericalEngine.coeff c;
		public double a;
		public int norm;
	}

	/// <summary>Two coefficient sets, then a and norm.</summary>
	internal struct SphericalHarmonic1 { }

	/// <summary>Three coefficient sets, then a and norm.</summary>
	internal struct SphericalHarmonic2 { }

	/// <summary>The first doubles of the 192-byte native projection.</summary>
	internal struct TransverseMercator
	{
		public double a;
		public double f;
		public double k0;
	}

	internal struct Ellipsoid { }
	internal struct GravityCircle { }
	internal struct GravityModel { }
	internal struct LocalCartesian { }
	internal struct MagneticCircle { }
	internal struct MagneticModel { }
	internal struct NormalGravity { }
	internal struct PolarStereographic { }
	internal struct Rhumb { }
	internal struct RhumbLine { }
	internal struct TransverseMercatorExact { }
}

/// <summary>The C calendar time.</summary>
internal struct tm
{
	public int tm_sec;
	public int tm_min;
	public int tm_hour;
	public int tm_mday;
	public int tm_mon;
	public int tm_year;
	public int tm_wday;
	public int tm_yday;
	public int tm_isdst;
}

/// <summary>The C++/CLI handle to a managed string from native memory: one 8-byte slot holding a GCHandle.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct gcroot { }

internal enum __scrt_native_startup_state
{
	__scrt_native_startup_state___uninitialized,
}

internal static class j { internal struct __clr_placement_new_t { } }
internal static class o { internal struct __clr_placement_new_t { } }
internal static class at { internal struct __clr_placement_new_t { } }
internal static class bm { internal struct __clr_placement_new_t { } }
internal static class an { internal struct __clr_placement_new_t { } }
internal static class bh { internal struct __clr_placement_new_t { } }
internal static class ap { internal struct __clr_placement_new_t { } }
internal static class az { internal struct __clr_placement_new_t { } }
internal static class ag { internal struct __clr_placement_new_t { } }
internal static class l { internal struct __clr_placement_new_t { } }
internal static class ar { internal struct __clr_placement_new_t { } }
internal static class am { internal struct __clr_placement_new_t { } }
internal static class bg { internal struct __clr_placement_new_t { } }
internal static class be { internal struct __clr_placement_new_t { } }
internal static class af { internal struct __clr_placement_new_t { } }
internal static class ad { internal struct __clr_placement_new_t { } }
internal static class ac { internal struct __clr_placement_new_t { } }
internal static class bb { internal struct __clr_placement_new_t { } }
internal static class bi { internal struct __clr_placement_new_t { } }
internal static class ax { internal struct __clr_placement_new_t { } }
internal static class ao { internal struct __clr_placement_new_t { } }
internal static class r { internal struct __clr_placement_new_t { } }
internal static class q { internal struct __clr_placement_new_t { } }
internal static class bo { internal struct __clr_placement_new_t { } }
