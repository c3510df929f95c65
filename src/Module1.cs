/*
 * Provides thin static helpers over native memory for GeographicLib types: pointer holders and
 * exchanges, typed reinterpret casts, placement-new overloads that return their address, and
 * destroy routines that also free memory when a flag bit is set. Other helpers call the gravity,
 * magnetic, projection and rhumb routines with fixed arguments, and a pair of calendar helpers
 * converts between year, month and day and a day number using a year that starts in March.
 * CreateHarmonic and CreateVector build native coefficient arrays from managed arrays, and
 * DestroyVectorTable releases the vectors they made. The last part handles module start-up and
 * unload: a support handle keeps the current error message in a GCHandle,
 * InitializeModuleWithCleanup raises userCount and reports that message on failure, and
 * UnloadEventHandler and HandleUnloadException lower userCount so that only the last user
 * uninitializes. A stored object handle with usageCount backs IncrementUsage, DecrementUsage and
 * EnterMonitor.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
	/// <summary>
	/// Writes _Ptr into the holder's first pointer slot and returns the holder, so calls can be
	/// chained.
	/// </summary>
	internal unsafe static std.FacetPointer* SetStoredPointer(std.FacetPointer* holder, std._Facet_base* _Ptr)
	{
		*(std._Facet_base**)holder = _Ptr;
		return holder;
	}

	/// <summary>
	/// Hands ownership out: the caller gets the stored pointer and the holder is left null, so the
	/// holder no longer refers to the facet.
	/// </summary>
	internal unsafe static std._Facet_base* ReleaseStoredPointer(std.FacetPointer* holder)
	{
		std._Facet_base* result = *(std._Facet_base**)holder;
		*(std._Facet_base**)holder = null;
		return result;
	}

	/// <summary>
	/// Copies the 8-byte pointer value from source into the holder; the tag only selects this
	/// overload.
	/// </summary>
	internal unsafe static std.FacetPointerPair* InitFromPointerReference(std.FacetPointerPair* holder, std._Zero_then_variadic_args_t tag, std._Facet_base** source)
	{
		*(long*)holder = *(long*)source;
		return holder;
	}

	/// <summary>
	/// Returns the old pointer and stores the new one by copying its raw 8 bytes, so the caller
	/// becomes responsible for the returned value.
	/// </summary>
	internal unsafe static std._Facet_base* ExchangePointer(std._Facet_base** _Val, void** _New_val)
	{
		std._Facet_base* result = *_Val;
		*(long*)_Val = *(long*)_New_val;
		return result;
	}

	internal unsafe static std.hf* PassThroughHf(std.hf* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// The deleter is read from the same address as the pair, so this is a cast and not a lookup.
	/// </summary>
	internal unsafe static std.FacetDeleter* AsFacetDeleter(std.FacetPointerPair* holder)
	{
		return (std.FacetDeleter*)holder;
	}

	internal unsafe static std.WideCharVectorAllocator* AsWideCharVectorAllocator(std.WideCharVectorVector* holder)
	{
		return (std.WideCharVectorAllocator*)holder;
	}

	internal unsafe static std._Facet_base** PassThroughFacetPointer(std._Facet_base** _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.WideCharVector* PassThroughWideCharVector(std.WideCharVector* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void DestroyWideCharVectorElement(std.WideCharVectorAllocator* allocator, std.WideCharVector* _Ptr)
	{
		DestroyWideCharVector(_Ptr);
	}

	internal unsafe static std.WideCharVectorAllocator* AsWideCharVectorAllocator(std.WideCharVectorVectorPair* holder)
	{
		return (std.WideCharVectorAllocator*)holder;
	}

	/// <summary>
	/// Always destroys the contents. Bit 1 of flags also returns the 24-byte object to delete. The
	/// pointer is returned either way, so after a delete it must not be dereferenced.
	/// </summary>
	internal unsafe static void* DestroyWideCharVectorWithDelete(std.WideCharVector* vector, uint flags)
	{
		DestroyWideCharVector(vector);
		if ((flags & 1) != 0)
		{
			delete(vector, 24uL);
		}

		return vector;
	}

	internal unsafe static void DestroyWideCharVectorInPlace(std.WideCharVector* vector)
	{
		DestroyWideCharVector(vector);
	}

	internal unsafe static void DestroyWideRange(ushort* _First, ushort* _Last, std.WideCharAllocator* _Al)
	{
	}

	internal unsafe static std.WideCharAllocator* AsWideCharAllocator(std.WideCharVector* vector)
	{
		return (std.WideCharAllocator*)vector;
	}

	internal unsafe static std.WideCharAllocator* AsWideCharAllocator(std.WideCharVectorPair* holder)
	{
		return (std.WideCharAllocator*)holder;
	}

	/// <summary>
	/// Performs no allocation: returns _Where unchanged and ignores size. Only the tag type differs
	/// between these overloads.
	/// </summary>
	internal unsafe static void* PlacementNew(ulong size, void* _Where, j.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, o.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// The capability bits are the first uint of the circle.
	/// </summary>
	internal unsafe static uint GetCapabilities(GeographicLib.GravityCircle* circle)
	{
		return *(uint*)circle;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasCapabilities(GeographicLib.GravityCircle* circle, uint testcaps)
	{
		// True only if every bit of testcaps is set. For example, stored bits 1011 with testcaps
		// 0011 give true, and testcaps 0100 give false; testcaps 0 always gives true.
		return (*(uint*)circle & testcaps) == testcaps;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, at.__clr_placement_new_t tag)
	{
		return _Where;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsPositiveValue(GeographicLib.NormalGravity* gravity)
	{
		// A stored NaN also gives false, because any comparison with NaN is false.
		return *(double*)gravity > 0.0;
	}

	internal unsafe static double GetPositiveOrDefault(GeographicLib.NormalGravity* gravity)
	{
		// A stored NaN also reaches NaN(), since NaN > 0.0 is false.
		double value = *(double*)gravity;
		// A zero or negative stored value is replaced by NaN().
		return value > 0.0 ? value : NaN();
	}

	internal unsafe static double GetAcceleration(GeographicLib.GravityModel* model, double X, double Y, double Z, double* deltaX, double* deltaY, double* deltaZ)
	{
		// Both _DisturbanceIn and _gradp are passed as true, so this form always asks for the
		// gradient of the disturbance terms.
		return EvaluateGravityModel(model, X, Y, Z, deltaX, deltaY, deltaZ, _DisturbanceIn: true, _gradp: true);
	}

	internal unsafe static std.String* AsBaseGravityModel(GeographicLib.GravityModel* model)
	{
		return (std.String*)model;
	}

	/// <summary>
	/// Destroys the model. Bit 1 of flags also deletes its 736-byte block. The returned pointer is
	/// dangling after a delete.
	/// </summary>
	internal unsafe static void* DestroyGravityModelWithDelete(GeographicLib.GravityModel* model, uint flags)
	{
		DestroyGravityModel(model);
		if ((flags & 1) != 0)
		{
			delete(model, 736uL);
		}

		return model;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, bm.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, an.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void ConvertGeodeticToLocal(GeographicLib.LocalCartesian* local, double lat, double lon, double h, double* x, double* y, double* z)
	{
		// The final argument of LocalCartesianForward is passed as null.
		LocalCartesianForward(local, lat, lon, h, x, y, z, null);
	}

	internal unsafe static void ConvertLocalToGeodetic(GeographicLib.LocalCartesian* local, double x, double y, double z, double* lat, double* lon, double* h)
	{
		LocalCartesianReverse(local, x, y, z, lat, lon, h, null);
	}

	internal unsafe static double GetPositiveOrDefaultLocal(GeographicLib.LocalCartesian* local)
	{
		double value = *(double*)local;
		// Same rule as GetPositiveOrDefault: a value that is not positive gives NaN().
		return value > 0.0 ? value : NaN();
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, bh.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Passes _diffp as true, so the Bxt, Byt and Bzt outputs are requested along with Bx, By and
	/// Bz.
	/// </summary>
	internal unsafe static void ComputeCircleField(GeographicLib.MagneticCircle* circle, double lon, double* Bx, double* By, double* Bz, double* Bxt, double* Byt, double* Bzt)
	{
		EvaluateMagneticCircle(circle, lon, _diffp: true, Bx, By, Bz, Bxt, Byt, Bzt);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsRadiusPositive(GeographicLib.MagneticCircle* circle)
	{
		return *(double*)circle > 0.0;
	}

	internal unsafe static double GetRadiusOrDefault(GeographicLib.MagneticCircle* circle)
	{
		double value = *(double*)circle;
		// A radius that is not positive gives NaN().
		return value > 0.0 ? value : NaN();
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, ap.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Same pattern as ComputeCircleField, for a full model at time t, latitude, longitude and
	/// height.
	/// </summary>
	internal unsafe static void ComputeModelField(GeographicLib.MagneticModel* model, double t, double lat, double lon, double h, double* Bx, double* By, double* Bz, double* Bxt, double* Byt, double* Bzt)
	{
		EvaluateMagneticModel(model, t, lat, lon, h, _diffp: true, Bx, By, Bz, Bxt, Byt, Bzt);
	}

	internal unsafe static std.String* AsBaseMagneticModel(GeographicLib.MagneticModel* model)
	{
		return (std.String*)model;
	}

	/// <summary>
	/// Destroys the model. Bit 1 of flags also deletes its 400-byte block.
	/// </summary>
	internal unsafe static void* DestroyMagneticModelWithDelete(GeographicLib.MagneticModel* model, uint flags)
	{
		DestroyMagneticModel(model);
		if ((flags & 1) != 0)
		{
			delete(model, 400uL);
		}

		return model;
	}

	internal unsafe static void DestroyElements(std.SphericalHarmonicVector* elements)
	{
		DestroySphericalHarmonicVector(elements);
	}

	internal unsafe static void DestroyElementsBlock(std.DoubleVectorVector* elements)
	{
		DestroyDoubleVectorVector(elements);
	}

	internal unsafe static void DestroySphericalHarmonicRange(GeographicLib.SphericalHarmonic* _First, GeographicLib.SphericalHarmonic* _Last, std.SphericalHarmonicAllocator* _Al)
	{
	}

	internal unsafe static std.SphericalHarmonicAllocator* AsSphericalHarmonicAllocator(std.SphericalHarmonicVector* holder)
	{
		return (std.SphericalHarmonicAllocator*)holder;
	}

	internal unsafe static std.DoubleVectorAllocator* AsDoubleVectorAllocator(std.DoubleVectorVector* holder)
	{
		return (std.DoubleVectorAllocator*)holder;
	}

	internal unsafe static std.DoubleVector* PassThroughDoubleVector(std.DoubleVector* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// The allocator is ignored; only the vector itself is destroyed.
	/// </summary>
	internal unsafe static void DestroyDoubleVectorElement(std.DoubleVectorAllocator* allocator, std.DoubleVector* _Ptr)
	{
		DestroyVector(_Ptr);
	}

	internal unsafe static std.SphericalHarmonicAllocator* AsSphericalHarmonicAllocator(std.SphericalHarmonicVectorPair* holder)
	{
		return (std.SphericalHarmonicAllocator*)holder;
	}

	internal unsafe static std.DoubleVectorAllocator* AsDoubleVectorAllocator(std.DoubleVectorVectorPair* holder)
	{
		return (std.DoubleVectorAllocator*)holder;
	}

	/// <summary>
	/// Used by DestroyVectorTable with flags 1, so each vector's 24-byte object is deleted after
	/// its contents are released.
	/// </summary>
	internal unsafe static void* DestroyDoubleVectorWithDelete(std.DoubleVector* vector, uint flags)
	{
		DestroyVector(vector);
		if ((flags & 1) != 0)
		{
			delete(vector, 24uL);
		}

		return vector;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, az.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal static double GetWgsSemiMajorAxis()
	{
		return 6378137.0;
	}

	internal static double GetWgsFlattening()
	{
		return 0.0033528106647474805;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, ag.__clr_placement_new_t tag)
	{
		return _Where;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AlwaysFalse()
	{
		return false;
	}

	internal unsafe static tm* gmtime(long* _Time)
	{
		return _gmtime64(_Time);
	}

	internal unsafe static long GetCurrentUnixTime(long* _Time)
	{
		return _time64(_Time);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsOnOrAfterGregorianReform(int y, int m, int d)
	{
		// Packs the date into one integer, year then two digits of month then two of day, so a
		// single comparison orders dates. For example, (2000, 1, 1) packs to 20000101, which is at
		// or above the threshold, so the result is true.
		return (y * 100 + m) * 100 + d >= 17520914;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsOnOrAfterGregorianSerial(int s)
	{
		// Same test as IsOnOrAfterGregorianReform, but on the day number produced by
		// ToJulianDayNumber.
		return s >= 639799;
	}

	/// <summary>
	/// Counts days with the year starting in March (March is month 0, January is 10), so a leap day
	/// falls at the end of a year. The Gregorian correction applies only from the threshold date
	/// on. For example, (2000, 1, 1) gives shiftedMonth 10, year 1999, month 10, century 19 and
	/// correction -13, so 306 + 730134 - 13 + 1 - 306 = 730122.
	/// </summary>
	internal static int ToJulianDayNumber(int y, int m, int d)
	{
		bool gregorian = IsOnOrAfterGregorianReform(y, m, d);
		int shiftedMonth = m + 9;
		y += shiftedMonth / 12 - 1;
		int month = shiftedMonth % 12;
		int correction = 0;
		if (gregorian)
		{
			int century = y / 100;
			correction = century / 4 - century + 2;
		}

		return (month * 153 + 2) / 5 + y * 1461 / 4 + correction + d - 306;
	}

	/// <summary>
	/// Inverts ToJulianDayNumber. Tracing 730122: s becomes 730427, then 730425; century is 19 and
	/// s drops to 36465; year is 99, s is 306 and year becomes 1999; month is 10, d is 1, y is 2000
	/// and m is 1. The result is (2000, 1, 1).
	/// </summary>
	internal unsafe static void FromJulianDayNumber(int s, int* y, int* m, int* d)
	{
		int century = 0;
		bool gregorian = IsOnOrAfterGregorianSerial(s);
		s += 305;
		if (gregorian)
		{
			s -= 2;
			century = (s * 4 + 3) / 146097;
			s -= century * 146097 / 4;
		}

		// The month is counted from March here, so (month + 2) / 12 moves January and February
		// into the next calendar year.
		int year = (s * 4 + 3) / 1461;
		s -= year * 1461 / 4;
		year += century * 100;
		int month = (s * 5 + 2) / 153;
		*d = s - (month * 153 + 2) / 5 + 1;
		*y = year + (month + 2) / 12;
		*m = (month + 2) % 12 + 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EqualsString(std.String* _Left, sbyte* _Right)
	{
		return EqualsCString(_Left, _Right);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorNotEquals(std.StringConstIterator* iterator, std.StringConstIterator* _Right)
	{
		// Compares the raw pointer values only, so iterators over different strings are equal only
		// if they share an address.
		return *(long*)iterator != *(long*)_Right;
	}

	/// <summary>
	/// Adds 1 to the stored address, which advances exactly one sbyte.
	/// </summary>
	internal unsafe static std.StringIterator* IncrementIterator(std.StringIterator* iterator)
	{
		*(long*)iterator = *(long*)iterator + 1;
		return iterator;
	}

	internal unsafe static sbyte* GetIteratorPointer(std.StringIterator* iterator)
	{
		return *(sbyte**)iterator;
	}

	/// <summary>
	/// Stores the character pointer; container is ignored, so no ownership is checked.
	/// </summary>
	internal unsafe static std.StringIterator* InitIterator(std.StringIterator* iterator, sbyte* pointer, std._Container_base0* container)
	{
		*(sbyte**)iterator = pointer;
		return iterator;
	}

	internal unsafe static std.String* PassThroughString(std.String* _Arg)
	{
		return _Arg;
	}

	internal unsafe static sbyte* PassThroughCharPointer(sbyte* _Ptr)
	{
		return _Ptr;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorEquals(std.StringConstIterator* iterator, std.StringConstIterator* _Right)
	{
		return *(long*)iterator == *(long*)_Right;
	}

	/// <summary>
	/// Const counterpart of IncrementIterator: advances one byte.
	/// </summary>
	internal unsafe static std.StringConstIterator* IteratorIncrement(std.StringConstIterator* iterator)
	{
		*(long*)iterator = *(long*)iterator + 1;
		return iterator;
	}

	internal unsafe static sbyte* IteratorPointer(std.StringConstIterator* iterator)
	{
		return *(sbyte**)iterator;
	}

	/// <summary>
	/// Same as InitIterator for the const iterator; _Pstring is not recorded.
	/// </summary>
	internal unsafe static std.StringConstIterator* InitCharIterator(std.StringConstIterator* iterator, sbyte* _Parg, std._Container_base0* _Pstring)
	{
		*(sbyte**)iterator = _Parg;
		return iterator;
	}

	internal unsafe static std.String* AssignString(std.String* target, std.String* _Right)
	{
		// Self-assignment must return early: ReleaseString(target) would otherwise act on the same object
		// that MoveStringContents then reads from.
		if (target == _Right)
		{
			return target;
		}

		ReleaseString(target);
		MoveStringContents(target, _Right);
		return target;
	}

	internal unsafe static ulong FindFirstNotOfChars(sbyte* _Haystack, ulong _Haystack_length, sbyte* _Needle, ulong _Needle_length)
	{
		// Returns a position within _Haystack (not a pointer) of the first character that is not
		// in _Needle.
		return __std_find_first_not_of_trivial_pos_1(_Haystack, _Haystack_length, _Needle, _Needle_length);
	}

	internal unsafe static std.String* PassThroughStringValue(std.String* _Val)
	{
		return _Val;
	}

	internal unsafe static void NoOpSwap(std.CharAllocator* _Left, std.CharAllocator* _Right)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysTrue(std.CharAllocator* _Lhs, std.CharAllocator* _Rhs)
	{
		return true;
	}

	internal unsafe static void NoOpIteratorAssign(std.StringConstIterator* iterator, std.StringConstIterator* _Right)
	{
	}

	/// <summary>
	/// Always returns the allocator passed in, whatever owner is.
	/// </summary>
	internal unsafe static std.CharAllocator* SelectAllocator(std.String* owner, std.CharAllocator* allocator)
	{
		return allocator;
	}

	internal unsafe static std.CharAllocator* PassThroughCharAllocator(std.CharAllocator* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// The cast to byte keeps the bit pattern, so a negative sbyte such as -1 is searched for as
	/// 255.
	/// </summary>
	internal unsafe static ulong FindLastNotChar(sbyte* _First, sbyte* _Last, sbyte _Ch)
	{
		return __std_find_last_not_ch_pos_1(_First, _Last, (byte)_Ch);
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, l.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, ar.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void ForwardProjection(double lat, double lon, double* x, double* y, double* gamma, double* k)
	{
		// Forward adds GetFalseEasting() to x and GetGridNorthingOffset() to y, and ReverseProjection removes the same
		// two offsets before its call. Both must change together or round trips drift.
		TransverseMercatorForward(GetGridProjection(), GetOriginLongitude(), lat, lon, x, y, gamma, k);
		*x = *x + GetFalseEasting();
		*y = GetGridNorthingOffset() + *y;
	}

	internal unsafe static void ReverseProjection(double x, double y, double* lat, double* lon, double* gamma, double* k)
	{
		// Only y is adjusted before the call; x has GetFalseEasting() removed inside the argument
		// list.
		y = y - GetGridNorthingOffset();
		TransverseMercatorReverse(GetGridProjection(), GetOriginLongitude(), x - GetFalseEasting(), y, lat, lon, gamma, k);
	}

	internal static double GetEquatorialRadiusConstant()
	{
		// Computed again by Math.Pow on every call; nothing caches it.
		return Math.Pow(10.0, -0.51598397) * 20923713.0;
	}

	internal static double GetFlatteningConstant()
	{
		return 0.0033408506415663415;
	}

	internal static double GetScaleFactorConstant()
	{
		return Math.Pow(10.0, -0.0001732);
	}

	internal static double GetOriginLatitude()
	{
		return 49.0;
	}

	internal static double GetOriginLongitude()
	{
		return -2.0;
	}

	internal static double GetFalseNorthing()
	{
		return -100000.0;
	}

	internal static double GetFalseEasting()
	{
		return 400000.0;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, am.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static double GetPolarMajorRadius(GeographicLib.PolarStereographic* projection)
	{
		return *(double*)projection;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, bg.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Reads the Rhumb as an Ellipsoid, which depends on the Ellipsoid lying at the start of the
	/// Rhumb.
	/// </summary>
	internal unsafe static double GetRhumbEllipsoidRadius(GeographicLib.Rhumb* rhumb)
	{
		return GetEllipsoidRadius((GeographicLib.Ellipsoid*)rhumb);
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, be.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// The degree is the first int of the coefficient block.
	/// </summary>
	internal unsafe static int GetCoeffDegree(GeographicLib.SphericalEngine.coeff* coefficients)
	{
		return *(int*)coefficients;
	}

	internal unsafe static double* GetStoredPointer(std.DoubleVectorIterator* holder)
	{
		return *(double**)holder;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, af.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Indexes a triangular table stored by order m, with n running from m to N for each m. For N =
	/// 3: m 0 uses 0 to 3, m 1 uses 4 to 6, m 2 uses 7 to 8 (for example n 2 gives 6 - 1 + 2 = 7),
	/// and m 3 uses 9.
	/// </summary>
	internal unsafe static int GetCoefficientIndex(GeographicLib.SphericalEngine.coeff* coefficients, int n, int m)
	{
		return *(int*)coefficients * m - (m - 1) * m / 2 + n;
	}

	internal unsafe static GeographicLib.SphericalEngine.coeff* AsSphericalCoeff(GeographicLib.SphericalHarmonic* harmonic)
	{
		return (GeographicLib.SphericalEngine.coeff*)harmonic;
	}

	/// <summary>
	/// Zeroing the first 8 bytes leaves the iterator with a null position.
	/// </summary>
	internal unsafe static std.DoubleVectorIterator* ClearPointer(std.DoubleVectorIterator* holder)
	{
		*(long*)holder = 0L;
		return holder;
	}

	/// <summary>
	/// Copies the vector's first pointer into the iterator, so the iterator starts at the vector's
	/// first element.
	/// </summary>
	internal unsafe static std.DoubleVectorIterator* CopyPointer(std.DoubleVector* source, std.DoubleVectorIterator* target)
	{
		*(long*)target = *(long*)source;
		return target;
	}

	internal unsafe static void PushBack(std.DoubleVector* vector, double* _Val)
	{
		EmplaceBack(vector, _Val);
	}

	/// <summary>
	/// Allocates the 24-byte vector through AllocateMemory and zeroes it before any push, so
	/// EmplaceBack starts from an empty vector. An empty array gives an empty vector; a null array
	/// throws at values.Length.
	/// </summary>
	internal unsafe static std.DoubleVector* CreateVector(double[] values)
	{
		std.DoubleVector* vector = (std.DoubleVector*)AllocateMemory(24uL);
		*vector = default;
		fixed (double* value = values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				PushBack(vector, value + i);
			}
		}

		return vector;
	}

	/// <summary>
	/// Builds a native spherical harmonic: the coefficient sets, each over a new C and a new S vector that are stored in
	/// the C and S tables, then a and norm. Each set's maximum degree and order are its N.
	/// </summary>
	internal unsafe static void* CreateHarmonic(std.DoubleVector** C, std.DoubleVector** S, double a, int norm, params (double[] C, double[] S, int N)[] sets)
	{
		// Reserves one coeff per set plus 16 trailing bytes. The tail holds a as a double,
		// followed by norm as an int.
		GeographicLib.SphericalEngine.coeff* coefficients = (GeographicLib.SphericalEngine.coeff*)AllocateMemory((ulong)(sets.Length * sizeof(GeographicLib.SphericalEngine.coeff) + 16));
		for (int i = 0; i < sets.Length; i++)
		{
			// C and S must each have room for sets.Length entries. The coeff entry stores each
			// vector's first pointer, so those vectors must stay alive as long as the returned
			// block.
			C[i] = CreateVector(sets[i].C);
			S[i] = CreateVector(sets[i].S);
			coefficients[i] = new GeographicLib.SphericalEngine.coeff { N = sets[i].N, nmx = sets[i].N, mmx = sets[i].N, C = C[i]->first, S = S[i]->first };
		}

		// The tail starts right after the last coeff, which is where a consumer expects a and
		// norm.
		double* tail = (double*)(coefficients + sets.Length);
		tail[0] = a;
		*(int*)(tail + 1) = norm;
		return coefficients;
	}

	/// <summary>Releases each vector of a table of count vectors, then the table.</summary>
	internal unsafe static void DestroyVectorTable(std.DoubleVector** table, int count)
	{
		// count must match the number of vectors created, for example sets.Length after
		// CreateHarmonic.
		for (int i = 0; i < count; i++)
		{
			DestroyDoubleVectorWithDelete(table[i], 1u);
		}

		// The table is released only after its vectors, because each vector pointer is read from
		// it.
		delete(table, (ulong)(count * sizeof(std.DoubleVector*)));
	}

	internal unsafe static std.hv* PassThroughHv(std.hv* _Val)
	{
		return _Val;
	}

	internal unsafe static std.DoubleAllocator* PassThroughDoubleAllocator(std.DoubleAllocator* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Same contract as ExchangePointer, for double pointers: returns the old value and stores the
	/// new one.
	/// </summary>
	internal unsafe static double* ExchangeDoublePointer(double** _Val, void** _New_val)
	{
		double* result = *_Val;
		*(long*)_Val = *(long*)_New_val;
		return result;
	}

	internal unsafe static double* PassThroughDoublePointer(double* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void AssignDouble(double* _Obj, double* value)
	{
		*_Obj = *value;
	}

	/// <summary>
	/// The allocator is ignored; the value is copied straight into *_Ptr.
	/// </summary>
	internal unsafe static void AssignDoubleAtPointer(std.DoubleAllocator* allocator, double* _Ptr, double* value)
	{
		*_Ptr = *value;
	}

	internal unsafe static double* DereferenceDoublePointer(double** _It)
	{
		return *_It;
	}

	internal unsafe static void NoOpDoubleRange(std.DoubleVector* vector, double* first, double* last)
	{
	}

	internal unsafe static double* PassThroughDoublePointerVal(double* _Val)
	{
		return _Val;
	}

	internal unsafe static double* PassThroughDoubleArg(double* _Arg)
	{
		return _Arg;
	}

	internal unsafe static double* PassThroughDoubleArgAlt(double* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void AssignDoubleThroughAllocator(std.DoubleAllocator* allocator, double* _Ptr, double* value)
	{
		*_Ptr = *value;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, ad.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static GeographicLib.SphericalEngine.coeff* AsSphericalCoeff(GeographicLib.SphericalHarmonic1* harmonic)
	{
		return (GeographicLib.SphericalEngine.coeff*)harmonic;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, ac.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static GeographicLib.SphericalEngine.coeff* AsSphericalCoeff(GeographicLib.SphericalHarmonic2* harmonic)
	{
		return (GeographicLib.SphericalEngine.coeff*)harmonic;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, bb.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static double GetTransverseMercatorRadius(GeographicLib.TransverseMercator* projection)
	{
		return *(double*)projection;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, bi.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, ax.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, ao.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Three steps: precision 0 or less gives 1/2, precision 1 gives 1/4, and any other precision
	/// gives 1/12. GetDigitsForResolution maps these back to 0, 1 and 2 digits.
	/// </summary>
	internal static double GetResolutionForPrecision(int prec)
	{
		int divisions;
		if (prec <= 0)
		{
			divisions = 2;
		}
		else if (prec != 1)
		{
			divisions = 12;
		}
		else
		{
			divisions = 4;
		}

		return 1.0 / divisions;
	}

	internal static int GetDigitsForResolution(double res)
	{
		// The sign of res is ignored. For example, -0.3 is treated as 0.3 and gives 1.
		res = Math.Abs(res);
		if (0.5 <= res)
		{
			return 0;
		}

		if (0.25 <= res)
		{
			return 1;
		}

		return 2;
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, r.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Returns the lowest precision whose GeorefResolution does not exceed res. Precision 1 is
	/// skipped because it gives the same resolution as 2. For example, res 0.01 fails at 0 (1.0)
	/// and 2 (about 0.0167) and is met at 3 (about 0.00167), so the result is 3. A res below every
	/// level gives 11.
	/// </summary>
	internal static int GetPrecisionForResolution(double res)
	{
		res = Math.Abs(res);
		for (int prec = 0; prec < 11; prec++)
		{
			if (prec != 1 && GeorefResolution(prec) <= res)
			{
				return prec;
			}
		}

		return 11;
	}

	internal static double GeorefResolution(int prec)
	{
		// 15 degrees below precision 0, 1 degree at 0, one minute at 1 and 2, then a tenth of the previous one for
		// each step above 2. A precision above 11 counts as 11.
		if (prec < 0)
		{
			return 15.0;
		}

		if (prec == 0)
		{
			return 1.0;
		}

		// For example, precision 4 gives 1/60 divided by 10^2, about 0.000167; precision 12 counts
		// as 11.
		return 1.0 / 60.0 / Math.Pow(10.0, Math.Max(Math.Min(prec, 11) - 2, 0));
	}

	internal static double RaiseToPower(double _Left, int _Right)
	{
		return Math.Pow(_Left, _Right);
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, q.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void RhumbDirect(GeographicLib.Rhumb* rhumb, double lat1, double lon1, double azi12, double s12, double* lat2, double* lon2, double* S12)
	{
		// Uses a fixed output mask, so every call requests the same set of results.
		RhumbDirectWithMask(rhumb, lat1, lon1, azi12, s12, 16768u, lat2, lon2, S12);
	}

	internal unsafe static void RhumbInverse(GeographicLib.Rhumb* rhumb, double lat1, double lon1, double lat2, double lon2, double* s12, double* azi12, double* S12)
	{
		// Inverse counterpart of RhumbDirect, also with a fixed mask.
		RhumbInverseWithMask(rhumb, lat1, lon1, lat2, lon2, 17920u, s12, azi12, S12);
	}

	internal unsafe static void RhumbLineDirect(GeographicLib.RhumbLine* line, double s12, double* lat2, double* lon2, double* S12)
	{
		RhumbLinePositionWithMask(line, s12, 16768u, lat2, lon2, S12);
	}

	internal unsafe static void* PlacementNew(ulong size, void* _Where, bo.__clr_placement_new_t tag)
	{
		return _Where;
	}

	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
	{
		// Widens count to ulong and forwards to the ulong overload.
		__ehvec_dtor(ptr, size, (ulong)count, destructor);
	}

	internal static void ThrowNestedModuleLoadError(Exception innerException, Exception nestedException)
	{
		// Always throws. The exception carries both the exception from loading and the one raised
		// while cleaning up.
		throw new CppRuntime.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadError(string errorMessage)
	{
		throw new CppRuntime.ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadError(string errorMessage, Exception innerException)
	{
		throw new CppRuntime.ModuleLoadException(errorMessage, innerException);
	}

	internal static void RegisterUninitializer(EventHandler handler)
	{
		CppRuntime.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		// True only when the stored reason value is above 1.
		return __scrt_native_dllmain_reason > 1u;
	}

	[SecuritySafeCritical]
	internal unsafe static int NoOpCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		// Always returns 0, whatever cookie is given.
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ShouldRunStartupCleanup()
	{
		// True if per-process start-up exists but has not completed, or if native start-up exists,
		// has not run and the native state is still uninitialized.
		return (HasPerProcess() && !perProcessInitialized)
			|| (HasNative() && !nativeInitialized && __scrt_current_native_startup_state == __scrt_native_startup_state.__scrt_native_startup_state___uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsRuntimeInitialized()
	{
		return runtimeInitialized;
	}

	internal static void ResetInitialized()
	{
		initialized = 0;
	}

	internal static void ResetUninitialized()
	{
		uninitialized = 0;
	}

	internal static void ResetFlag()
	{
		bje = false;
	}

	internal static void ResetRegistrationProgress()
	{
		registrationProgress = CppRuntime.Progress.NotStarted;
	}

	internal static void ResetAppDomainProgress()
	{
		appDomainProgress = CppRuntime.Progress.NotStarted;
	}

	internal static void ResetUnloadProgress()
	{
		unloadProgress = CppRuntime.Progress.NotStarted;
	}

	internal static void ResetInitializationProgress()
	{
		initializationProgress = CppRuntime.Progress.NotStarted;
	}

	[SecuritySafeCritical]
	internal unsafe static void ReportAppDomainInitFailure(CppRuntime.LanguageSupport* support)
	{
		// The message is set before the step runs, so if InitializeDefaultAppDomain throws,
		// InitializeModuleWithCleanup reports this stage's text.
		SetErrorMessage((gcroot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeDefaultAppDomain();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void ReportUnloadRegistrationFailure(CppRuntime.LanguageSupport* support)
	{
		// Same set-then-act order as ReportAppDomainInitFailure, for registering
		// UnloadEventHandler.
		SetErrorMessage((gcroot*)support, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUninitializer(UnloadEventHandler);
	}

	[SecurityCritical]
	internal static void OnAppExit()
	{
		_app_exit_callback();
	}

	[SecurityCritical]
	internal unsafe static int ExitCleanup(void* cookie)
	{
		// The exit callback runs first. perProcessInitialized is cleared whether or not native
		// cleanup follows.
		_exit_callback();
		perProcessInitialized = false;
		// _cexit runs only when nativeInitializedByModule is set, and the startup state is reset alongside it so a later
		// start sees an uninitialized runtime.
		if (nativeInitializedByModule)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.__scrt_native_startup_state___uninitialized;
			nativeInitializedByModule = false;
		}

		nativeInitialized = false;
		return 0;
	}

	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void UnloadEventHandler(object sender, EventArgs args)
	{
		// Exchange on uninitialized lets only the first caller run the body, even if several unload events
		// fire. Nothing runs while initialized is 0.
		if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
		{
			// The decrement comes before OnAppExit because it decides whether this caller is the
			// last user. Only the last user calls UninitializeModule().
			bool lastUser = Interlocked.Decrement(ref userCount) == 0;
			OnAppExit();
			if (lastUser)
			{
				UninitializeModule();
			}
		}
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void HandleUnloadException(CppRuntime.LanguageSupport* support, Exception innerException)
	{
		try
		{
			// Unlike UnloadEventHandler, this runs without the uninitialized guard, because it
			// undoes the userCount increment made in InitializeModuleWithCleanup.
			bool lastUser = Interlocked.Decrement(ref userCount) == 0;
			OnAppExit();
			if (lastUser)
			{
				UninitializeModule();
			}
		}
		catch (Exception nestedException)
		{
			// Any failure during cleanup is rethrown together with the exception that started it,
			// so neither is lost.
			ThrowNestedModuleLoadError(innerException, nestedException);
		}
		catch
		{
			ThrowNestedModuleLoadError(innerException, null);
		}
	}

	[SecurityCritical]
	internal unsafe static CppRuntime.LanguageSupport* AllocateHandle(CppRuntime.LanguageSupport* support)
	{
		// The support handle must hold a GCHandle before SetErrorMessage or GetErrorMessage can
		// use it.
		AllocateGcHandle((gcroot*)support);
		return support;
	}

	[SecurityCritical]
	internal unsafe static void FreeHandle(CppRuntime.LanguageSupport* support)
	{
		FreeGcHandle((gcroot*)support);
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	internal unsafe static void InitializeModuleWithCleanup(CppRuntime.LanguageSupport* support)
	{
		bool cleanupNeeded = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// This generic message is what gets reported unless a later step such as a Report
			// method replaces it before failing.
			SetErrorMessage((gcroot*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// The increment and the flag are set together in a finally of a constrained
				// region, so an asynchronous abort cannot leave userCount raised without cleanupNeeded
				// recording it.
				Interlocked.Increment(ref userCount);
				cleanupNeeded = true;
			}
			InitializeLanguageSupport(support);
		}
		catch (Exception ex)
		{
			// Undo the userCount increment only if it happened. The error thrown next carries whatever
			// message the support handle holds at that point, so a later SetErrorMessage changes
			// the text reported.
			if (cleanupNeeded)
			{
				HandleUnloadException(support, ex);
			}
			// Always throws, so this catch never returns normally.
			ThrowModuleLoadError(GetErrorMessage((gcroot*)support), ex);
		}
		catch
		{
			if (cleanupNeeded)
			{
				HandleUnloadException(support, null);
			}
			ThrowModuleLoadError(GetErrorMessage((gcroot*)support), null);
		}
	}

	[SecuritySafeCritical]
	internal unsafe static string GetErrorMessage(gcroot* handleHolder)
	{
		// The holder's first 8 bytes are a GCHandle IntPtr. If the holder is 0,
		// GCHandle.FromIntPtr throws InvalidOperationException.
		return (string)GCHandle.FromIntPtr(new IntPtr(*(long*)handleHolder)).Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static gcroot* SetErrorMessage(gcroot* handleHolder, string t)
	{
		// Replaces the target of the existing handle; no new handle is allocated, so
		// AllocateGcHandle must have run first.
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)handleHolder));
		handle.Target = t;
		return handleHolder;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeGcHandle(gcroot* handleHolder)
	{
		// Frees the handle, then zeroes the holder so that its freed value is no longer stored
		// there.
		GCHandle.FromIntPtr(new IntPtr(*(long*)handleHolder)).Free();
		*(long*)handleHolder = 0L;
	}

	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static gcroot* AllocateGcHandle(gcroot* handleHolder)
	{
		*(void**)handleHolder = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToPointer();
		return handleHolder;
	}

	internal unsafe static void* AllocateMemory(ulong _Size)
	{
		// A zero request becomes 1 byte so malloc is never asked for zero. A null result goes to
		// ThrowBadAlloc() before returning.
		if (_Size == 0)
		{
			_Size = 1;
		}

		void* ptr = malloc(_Size);
		if (ptr == null)
		{
			ThrowBadAlloc();
		}

		return ptr;
	}

	internal unsafe static void FreeMemory(void* _Ptr)
	{
		free(_Ptr);
	}

	internal unsafe static void FreeFacetRegistry(std._Fac_tidy_reg_t* registry)
	{
		// The first field of each node is the next pointer. It is read into the head before the
		// node is destroyed and freed, so the walk never touches freed memory. An empty list does
		// nothing.
		while (facetRegistryHead != null)
		{
			std._Fac_node* node = facetRegistryHead;
			facetRegistryHead = *(std._Fac_node**)facetRegistryHead;
			DestroyFacetNode(node);
			free(node);
		}
	}

	/// <summary>
	/// Bit 1 of flags chooses whether memory is released at all, and bit 4 chooses delete over free
	/// for the 16-byte node.
	/// </summary>
	internal unsafe static void* DestroyFacetNodeWithDelete(std._Fac_node* node, uint flags)
	{
		DestroyFacetNode(node);
		if ((flags & 1) != 0)
		{
			if ((flags & 4) == 0)
			{
				free(node);
			}
			else
			{
				delete(node, 16uL);
			}
		}

		return node;
	}

	internal unsafe static void RegisterAtExit()
	{
		// Registers FreeFacetRegistryAtExit through _atexit_m so that the facet list is released
		// at exit.
		_atexit_m(&FreeFacetRegistryAtExit);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ValueType GetStoredObject()
	{
		// A zero storedObjectHandle means nothing is stored, so null is returned instead of a boxed handle.
		if (storedObjectHandle != 0L)
		{
			// Returns the GCHandle boxed as a ValueType; the caller unboxes it to reach the
			// target.
			return GCHandle.FromIntPtr(new IntPtr(storedObjectHandle));
		}

		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void SetStoredObject(object value)
	{
		// storedObjectHandle is cleared before StoreObjectHandle stores the new value.
		storedObjectHandle = 0L;
		StoreObjectHandle(value);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasStoredObject()
	{
		// Tests the target and not the handle value, so a handle whose target is null counts as
		// nothing stored.
		return GetStoredObjectTarget() != null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void IncrementUsage()
	{
		// When nothing is stored, a fresh lock object is created and the count restarts, so the
		// first call after a release leaves usageCount at 1.
		if (!HasStoredObject())
		{
			SetStoredObject(new object());
			usageCount = 0;
		}

		usageCount++;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void DecrementUsage()
	{
		usageCount--;
		// FreeStoredObjectHandle() runs when the count returns to zero.
		if (usageCount == 0)
		{
			FreeStoredObjectHandle();
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EnterMonitor()
	{
		// Requires an earlier IncrementUsage so a target exists; Monitor.Enter throws on a null
		// argument.
		Monitor.Enter(GetStoredObjectTarget());
	}
}
