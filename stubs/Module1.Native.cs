// Stand-in for the native code behind Module1: the C runtime (heap, time, strings), the C++ standard library's vector,
// string and facet helpers, the mixed assembly's start-up and unload hooks, and the spherical harmonic sum. The
// engines behind the gravity, magnetic, local Cartesian, OSGB grid and rhumb models are not rebuilt: they throw
// NotSupportedException.
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal unsafe static std._Fac_node* facetRegistryHead;
	internal static long storedObjectHandle;
	internal static int usageCount;
	internal static bool perProcessInitialized, nativeInitializedByModule, bje, nativeInitialized, runtimeInitialized;
	internal static int userCount, initialized, uninitialized;
	internal static CppRuntime.Progress registrationProgress, appDomainProgress, initializationProgress, unloadProgress;
	internal static uint __scrt_native_dllmain_reason;
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;
	private unsafe static tm* gmtimeResult;

	internal unsafe static void* malloc(ulong size)
	{
		// NativeMemory.Alloc throws OutOfMemoryException when the memory cannot be allocated,
		// where the C runtime's malloc returns null.
		return NativeMemory.Alloc((nuint)size);
	}

	internal unsafe static void free(void* ptr)
	{
		NativeMemory.Free(ptr);
	}

	internal static void ThrowBadAlloc()
	{
		throw new OutOfMemoryException();
	}

	internal unsafe static void delete(void* ptr, ulong size)
	{
		FreeMemory(ptr);
	}

	internal unsafe static void DestroyVector(std.DoubleVector* vector)
	{
		FreeMemory(vector->first);
		*vector = default;
	}

	/// <summary>Appends one double, doubling the storage when it is full.</summary>
	internal unsafe static void EmplaceBack(std.DoubleVector* vector, double* value)
	{
		if (vector->last == vector->end)
		{
			long count = vector->last - vector->first;
			long capacity = count == 0 ? 1 : 2 * count;
			double* storage = (double*)AllocateMemory((ulong)(capacity * sizeof(double)));
			Buffer.MemoryCopy(vector->first, storage, capacity * sizeof(double), count * sizeof(double));
			FreeMemory(vector->first);
			vector->first = storage;
			vector->last = storage + count;
			vector->end = storage + capacity;
		}

		*vector->last++ = *value;
	}

	internal unsafe static void DestroyWideCharVector(std.WideCharVector* vector)
	{
		DestroyVector((std.DoubleVector*)vector);
	}

	internal unsafe static void DestroySphericalHarmonicVector(std.SphericalHarmonicVector* vector)
	{
		DestroyVector((std.DoubleVector*)vector);
	}

	internal unsafe static void DestroyDoubleVectorVector(std.DoubleVectorVector* vector)
	{
		for (std.DoubleVector* inner = vector->first; inner != vector->last; inner++)
		{
			DestroyVector(inner);
		}

		DestroyVector((std.DoubleVector*)vector);
	}

	internal unsafe static void __ehvec_dtor(void* ptr, ulong size, ulong count, delegate*<void*, void> destructor)
	{
		while (count-- > 0)
		{
			destructor((byte*)ptr + count * size);
		}
	}

	internal unsafe static long _time64(long* _Time)
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		if (_Time != null)
		{
			*_Time = now;
		}

		return now;
	}

	internal unsafe static tm* _gmtime64(long* _Time)
	{
		DateTime time = DateTimeOffset.FromUnixTimeSeconds(*_Time).UtcDateTime;
		if (gmtimeResult == null)
		{
			gmtimeResult = (tm*)AllocateMemory((ulong)sizeof(tm));
		}

		*gmtimeResult = new tm
		{
			tm_sec = time.Second,
			tm_min = time.Minute,
			tm_hour = time.Hour,
			tm_mday = time.Day,
			tm_mon = time.Month - 1,
			tm_year = time.Year - 1900,
			tm_wday = (int)time.DayOfWeek,
			tm_yday = time.DayOfYear - 1,
		};
		return gmtimeResult;
	}

	private unsafe static byte* StringData(std.String* text)
	{
		return text->capacity > 15 ? *(byte**)text->buffer : (byte*)text->buffer;
	}

	private unsafe static void MakeEmpty(std.String* text)
	{
		text->buffer[0] = 0;
		text->length = 0;
		text->capacity = 15;
	}

	internal unsafe static bool EqualsCString(std.String* _Left, sbyte* _Right)
	{
		return new ReadOnlySpan<byte>(StringData(_Left), (int)_Left->length).SequenceEqual(MemoryMarshal.CreateReadOnlySpanFromNullTerminated((byte*)_Right));
	}

	internal unsafe static void ReleaseString(std.String* text)
	{
		if (text->capacity > 15)
		{
			FreeMemory(StringData(text));
		}

		MakeEmpty(text);
	}

	internal unsafe static void MoveStringContents(std.String* target, std.String* source)
	{
		*target = *source;
		MakeEmpty(source);
	}

	internal unsafe static ulong __std_find_first_not_of_trivial_pos_1(sbyte* _Haystack, ulong _Haystack_length, sbyte* _Needle, ulong _Needle_length)
	{
		int index = new ReadOnlySpan<byte>(_Haystack, (int)_Haystack_length).IndexOfAnyExcept(new ReadOnlySpan<byte>(_Needle, (int)_Needle_length));
		return index < 0 ? ulong.MaxValue : (ulong)index;
	}

	internal unsafe static ulong __std_find_last_not_ch_pos_1(sbyte* _First, sbyte* _Last, byte _Ch)
	{
		int index = new ReadOnlySpan<byte>(_First, (int)(_Last - _First)).LastIndexOfAnyExcept(_Ch);
		return index < 0 ? ulong.MaxValue : (ulong)index;
	}

	internal static double NaN()
	{
		return double.NaN;
	}

	internal static void StoreObjectHandle(object value)
	{
		storedObjectHandle = (long)GCHandle.ToIntPtr(GCHandle.Alloc(value));
	}

	internal static object GetStoredObjectTarget()
	{
		return storedObjectHandle == 0L ? null : GCHandle.FromIntPtr(new IntPtr(storedObjectHandle)).Target;
	}

	internal static void FreeStoredObjectHandle()
	{
		if (storedObjectHandle != 0L)
		{
			GCHandle.FromIntPtr(new IntPtr(storedObjectHandle)).Free();
			storedObjectHandle = 0L;
		}
	}

	internal unsafe static int _atexit_m(delegate*<void> function)
	{
		RegisterUninitializer((sender, args) => function());
		// Always returns 0, where the C runtime's atexit returns nonzero when it cannot register
		// the function.
		return 0;
	}

	internal unsafe static void FreeFacetRegistryAtExit()
	{
		FreeFacetRegistry(null);
	}

	internal unsafe static void DestroyFacetNode(std._Fac_node* node)
	{
		FreeMemory(node->facet);
		node->facet = null;
	}

	// Start-up and shut-down of the mixed assembly: the .NET runtime does that work here.
	internal static bool HasPerProcess()
	{
		return false;
	}

	internal static bool HasNative()
	{
		return false;
	}

	internal static void InitializeDefaultAppDomain()
	{
	}

	internal unsafe static void InitializeLanguageSupport(CppRuntime.LanguageSupport* support)
	{
	}

	internal static void UninitializeModule()
	{
	}

	/// <summary>
	/// Empty body: the C runtime's _cexit runs the registered atexit functions and flushes open
	/// streams before returning, while this one does nothing.
	/// </summary>
	internal static void _cexit()
	{
	}

	internal static void _exit_callback()
	{
	}

	internal static void _app_exit_callback()
	{
	}

	/// <summary>
	/// V = sum over n = 0..N, m = 0..n of (a/r)^(n+1) (C[n,m] cos(m lambda) + S[n,m] sin(m lambda)) P[n,m](t), where
	/// P[n,m] is fully normalized, and divided by sqrt(2n + 1) for SCHMIDT. For each m, P[m,m] follows from
	/// P[m-1,m-1], and P[n,m] from P[n-1,m] and P[n-2,m].
	/// </summary>
	internal unsafe static double EvaluateHarmonicSum(GeographicLib.SphericalHarmonic* harmonic, double x, double y, double z)
	{
		GeographicLib.SphericalEngine.coeff* coefficients = AsSphericalCoeff(harmonic);
		int N = GetCoeffDegree(coefficients);
		double r = Math.Sqrt(x * x + y * y + z * z);
		double t = z / r;
		double u = Math.Sqrt(1 - t * t);
		double lambda = Math.Atan2(y, x);
		double q = harmonic->a / r;
		double sum = 0;
		double pmm = 1;
		for (int m = 0; m <= N; m++)
		{
			if (m > 0)
			{
				pmm *= u * Math.Sqrt((2.0 * m + 1) / (m == 1 ? 1 : 2 * m));
			}

			double p = pmm;
			double previous = 0;
			for (int n = m; n <= N; n++)
			{
				if (n > m)
				{
					double next = Math.Sqrt((2.0 * n - 1) * (2 * n + 1) / ((n - m) * (n + m))) * t * p
						- Math.Sqrt((2.0 * n + 1) * (n + m - 1) * (n - m - 1) / ((n - m) * (n + m) * (2.0 * n - 3))) * previous;
					previous = p;
					p = next;
				}

				int k = GetCoefficientIndex(coefficients, n, m);
				double term = coefficients->C[k] * Math.Cos(m * lambda) + (m > 0 ? coefficients->S[k - N - 1] * Math.Sin(m * lambda) : 0);
				sum += RaiseToPower(q, n + 1) * term * p / (harmonic->norm == 1 ? Math.Sqrt(2 * n + 1) : 1);
			}
		}

		return sum;
	}

	// The native engines below are not rebuilt here.
	private static NotSupportedException NotRebuilt(string engine)
	{
		return new NotSupportedException("The native " + engine + " engine is not part of this library.");
	}

	internal unsafe static double EvaluateGravityModel(GeographicLib.GravityModel* model, double X, double Y, double Z, double* deltaX, double* deltaY, double* deltaZ, bool _DisturbanceIn, bool _gradp)
	{
		// Throws on every call, where GeographicLib's GravityModel computes the gravity components
		// and the potential at the point.
		throw NotRebuilt("gravity model");
	}

	internal unsafe static void DestroyGravityModel(GeographicLib.GravityModel* model)
	{
	}

	internal unsafe static void LocalCartesianForward(GeographicLib.LocalCartesian* local, double lat, double lon, double h, double* x, double* y, double* z, double* M)
	{
		throw NotRebuilt("local Cartesian");
	}

	internal unsafe static void LocalCartesianReverse(GeographicLib.LocalCartesian* local, double x, double y, double z, double* lat, double* lon, double* h, double* M)
	{
		throw NotRebuilt("local Cartesian");
	}

	internal unsafe static void EvaluateMagneticCircle(GeographicLib.MagneticCircle* circle, double lon, bool _diffp, double* Bx, double* By, double* Bz, double* Bxt, double* Byt, double* Bzt)
	{
		throw NotRebuilt("magnetic circle");
	}

	internal unsafe static void EvaluateMagneticModel(GeographicLib.MagneticModel* model, double t, double lat, double lon, double h, bool _diffp, double* Bx, double* By, double* Bz, double* Bxt, double* Byt, double* Bzt)
	{
		throw NotRebuilt("magnetic model");
	}

	internal unsafe static void DestroyMagneticModel(GeographicLib.MagneticModel* model)
	{
	}

	internal unsafe static GeographicLib.TransverseMercator* GetGridProjection()
	{
		throw NotRebuilt("OSGB grid");
	}

	internal static double GetGridNorthingOffset()
	{
		throw NotRebuilt("OSGB grid");
	}

	internal unsafe static void TransverseMercatorForward(GeographicLib.TransverseMercator* projection, double lon0, double lat, double lon, double* x, double* y, double* gamma, double* k)
	{
		// Throws for any projection passed in, not only the OSGB grid's, where GeographicLib's
		// TransverseMercator computes x, y, gamma and k.
		throw NotRebuilt("OSGB grid");
	}

	internal unsafe static void TransverseMercatorReverse(GeographicLib.TransverseMercator* projection, double lon0, double x, double y, double* lat, double* lon, double* gamma, double* k)
	{
		throw NotRebuilt("OSGB grid");
	}

	internal unsafe static double GetEllipsoidRadius(GeographicLib.Ellipsoid* ellipsoid)
	{
		throw NotRebuilt("ellipsoid");
	}

	internal unsafe static void RhumbDirectWithMask(GeographicLib.Rhumb* rhumb, double lat1, double lon1, double azi12, double s12, uint outmask, double* lat2, double* lon2, double* S12)
	{
		// Throws on every call, where GeographicLib's Rhumb computes the end point and area along
		// the rhumb line.
		throw NotRebuilt("rhumb");
	}

	internal unsafe static void RhumbInverseWithMask(GeographicLib.Rhumb* rhumb, double lat1, double lon1, double lat2, double lon2, uint outmask, double* s12, double* azi12, double* S12)
	{
		throw NotRebuilt("rhumb");
	}

	internal unsafe static void RhumbLinePositionWithMask(GeographicLib.RhumbLine* line, double s12, uint outmask, double* lat2, double* lon2, double* S12)
	{
		throw NotRebuilt("rhumb line");
	}
}
