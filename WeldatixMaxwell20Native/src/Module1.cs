/*
 * Connects managed callers to a native scene library. It declares C runtime string and memory
 * routines, plus native entry points for scenes, objects, cameras, materials, layers, BSDFs,
 * coatings, reflectances and emitters, then wraps them in static methods. Wrapper structs such as
 * Object, Material, Camera and Maxwell hold the native Cmaxwell handle in their first
 * pointer-sized field, so the Impl methods cast the wrapper to a pointer-to-pointer and
 * dereference once before each native call. The lower-level entry points take void*, cast it to
 * the wrapper type and forward to an Impl method or a helper, often turning a native byte status
 * into bool. Teardown runs destruct, then Delete, then Release: Release frees the held handle
 * block with delete, and the Delete step frees the wrapper block too when bit 0 of its flags is
 * set.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	/// <summary>
	/// Binds to msvcrt.dll through the exact export symbol in EntryPoint; the '@' prefix lets the
	/// C# keyword new serve as the method name. Cdecl means the caller pops the arguments, which is
	/// the C runtime's convention. SetLastError makes the marshaller save the thread's last error
	/// after each call, readable through Marshal.GetLastWin32Error. SuppressUnmanagedCodeSecurity
	/// skips the runtime's unmanaged-code permission stack walk on every call.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "??2@YAPEAX_K@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* @new(ulong size);

	/// <summary>
	/// Receives both kinds of address in this class: the Release methods pass the handle block
	/// stored in a wrapper's first field, and the Delete methods pass the wrapper block itself when
	/// bit 0 of their flags is set.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "??3@YAXPEAX@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void delete(void* pointer);

	/// <summary>
	/// Compares at most count bytes of two NUL-terminated strings and returns a negative, zero or
	/// positive result. The count is declared as ulong, which is the width of size_t in a 64-bit
	/// process.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "strncmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int strncmp(sbyte* first, sbyte* second, ulong count);

	/// <summary>
	/// Counts the bytes before the first NUL, excluding the terminator. ReadString casts this ulong
	/// to int, so a string longer than int.MaxValue bytes would not fit that cast.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "strlen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ulong strlen(sbyte* text);

	/// <summary>
	/// Copies source, including its terminator, into destination and returns destination. No length
	/// check is made, so ReadString, Object_getName and Object_getUuid need a destination of at
	/// least strlen(source) + 1 bytes.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "strcpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* strcpy(sbyte* destination, sbyte* source);

	/// <summary>
	/// Returns an uninitialised block of size bytes, or null when the allocation fails.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* malloc(ulong size);

	/// <summary>
	/// Appends source at destination's terminator. The destination must already hold a
	/// NUL-terminated string and have room for both lengths plus one byte.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "strcat", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* strcat(sbyte* destination, sbyte* source);

	/// <summary>
	/// From here on, the declarations are marked Unmanaged with PreserveSig, so each native return
	/// value reaches C# exactly as returned and is never turned into an exception. Most return a
	/// byte status. The wrappers test it either as == 1 or as != 0, and these differ when the
	/// native side returns any other nonzero value: a status of 2 gives false under == 1 and true
	/// under != 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte CoatingSetThickness(Cmaxwell.Ccoating* coating, double first, double second);

	/// <summary>
	/// MarshalAs(UnmanagedType.U1) sends bool as a single byte holding 0 or 1, instead of the
	/// four-byte Win32 BOOL the marshaller uses by default. The same attribute appears on each
	/// plain bool parameter of the externs below.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte CoatingSetOption(Cmaxwell.Ccoating* coating, [MarshalAs(UnmanagedType.U1)] bool value);

	/// <summary>
	/// The caller supplies a Creflectance result slot, and the call returns a Creflectance pointer.
	/// The Get, Add and Create externs that return a Cmaxwell struct pointer all follow this
	/// result-slot form.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Creflectance* CoatingGetReflectance(Cmaxwell.Ccoating* coating, Cmaxwell.Creflectance* result);

	/// <summary>
	/// Writes its answer through the byte pointer and reports success separately in the returned
	/// status byte.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte BsdfGetState(Cmaxwell.Cbsdf* bsdf, byte* value);

	/// <summary>
	/// The index is a byte, so this call can only address coatings 0 to 255.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Ccoating* BsdfGetCoating(Cmaxwell.Cbsdf* bsdf, Cmaxwell.Ccoating* result, byte index);

	/// <summary>
	/// Adds a coating to the BSDF and fills the caller's Ccoating slot.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Ccoating* BsdfAddCoating(Cmaxwell.Cbsdf* bsdf, Cmaxwell.Ccoating* result);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte BsdfSetOptionA(Cmaxwell.Cbsdf* bsdf, [MarshalAs(UnmanagedType.U1)] bool value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte BsdfSetOptionB(Cmaxwell.Cbsdf* bsdf, [MarshalAs(UnmanagedType.U1)] bool value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Creflectance* BsdfGetReflectance(Cmaxwell.Cbsdf* bsdf, Cmaxwell.Creflectance* result);

	/// <summary>
	/// Unlike the double-pair setters that follow, this one takes two floats plus a single-byte
	/// flag.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ReflectanceSetFloatPair(Cmaxwell.Creflectance* reflectance, float first, float second, [MarshalAs(UnmanagedType.U1)] bool flag);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ReflectanceSetOption(Cmaxwell.Creflectance* reflectance, [MarshalAs(UnmanagedType.U1)] bool value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ReflectanceSetDouble(Cmaxwell.Creflectance* reflectance, double value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ReflectanceSetDoublePairA(Cmaxwell.Creflectance* reflectance, double first, double second);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ReflectanceSetDoublePairWithFlag(Cmaxwell.Creflectance* reflectance, double first, double second, [MarshalAs(UnmanagedType.U1)] bool flag);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ReflectanceSetDoublePairB(Cmaxwell.Creflectance* reflectance, double first, double second);

	/// <summary>
	/// The name is a NUL-terminated byte string, read through the sbyte pointer for the duration of
	/// the call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ReflectanceSetNamedDouble(Cmaxwell.Creflectance* reflectance, sbyte* name, double value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ReflectanceSetMode(Cmaxwell.Creflectance* reflectance, byte mode);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ReflectanceSetName(Cmaxwell.Creflectance* reflectance, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte EmitterSetDouble(Cmaxwell.CmaterialEmitter* emitter, double value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte EmitterSetMultiValue(Cmaxwell.CmaterialEmitter* emitter, Cmaxwell.CmultiValue* value);

	/// <summary>
	/// Both pair setters take their struct by pointer; the two Cpair types are nested in different
	/// Cmaxwell classes and are not interchangeable.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte EmitterSetPair(Cmaxwell.CmaterialEmitter* emitter, Cmaxwell.CmaterialEmitter.Cpair* pair);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte EmitterSetEmitterPair(Cmaxwell.CmaterialEmitter* emitter, Cmaxwell.CmultiValue.CemitterPair* pair);

	/// <summary>
	/// Passes the name, a colour as raw bytes and a double, each through a pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte EmitterSetNamedValue(Cmaxwell.CmaterialEmitter* emitter, sbyte* name, byte* color, double* value);

	/// <summary>
	/// Map setters exist for BSDFs, coatings, reflectances, layers and materials. Each takes a
	/// Cmaxwell.CmultiValue.Cmap by pointer, and the SetNamed forms add a NUL-terminated name
	/// first.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte BsdfSetNamedMapA(Cmaxwell.Cbsdf* bsdf, sbyte* name, Cmaxwell.CmultiValue.Cmap* map);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte BsdfMapA(Cmaxwell.Cbsdf* bsdf, Cmaxwell.CmultiValue.Cmap* map);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte BsdfSetNamedMapB(Cmaxwell.Cbsdf* bsdf, sbyte* name, Cmaxwell.CmultiValue.Cmap* map);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte BsdfMapB(Cmaxwell.Cbsdf* bsdf, Cmaxwell.CmultiValue.Cmap* map);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte CoatingMapA(Cmaxwell.Ccoating* coating, Cmaxwell.CmultiValue.Cmap* map);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte CoatingMapB(Cmaxwell.Ccoating* coating, Cmaxwell.CmultiValue.Cmap* map);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ReflectanceSetNamedMapA(Cmaxwell.Creflectance* reflectance, sbyte* name, Cmaxwell.CmultiValue.Cmap* map);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ReflectanceMapA(Cmaxwell.Creflectance* reflectance, Cmaxwell.CmultiValue.Cmap* map);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ReflectanceSetNamedMapB(Cmaxwell.Creflectance* reflectance, sbyte* name, Cmaxwell.CmultiValue.Cmap* map);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ReflectanceMapB(Cmaxwell.Creflectance* reflectance, Cmaxwell.CmultiValue.Cmap* map);

	/// <summary>
	/// The uuid is passed as a NUL-terminated string; ObjectSetUuidImpl accepts any nonzero status
	/// as success.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetUuid(Cmaxwell.Cobject* obj, sbyte* uuid);

	/// <summary>
	/// Takes the colour as a pointer to a Crgb.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetColorId(Cmaxwell.Cobject* obj, Crgb* color);

	/// <summary>
	/// This and the four Hide setters below each take a one-byte bool. Their Impl wrappers accept
	/// only a status of exactly 1 as success.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectExcludeOfCutPlanes(Cmaxwell.Cobject* obj, [MarshalAs(UnmanagedType.U1)] bool exclude);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetHideToGI(Cmaxwell.Cobject* obj, [MarshalAs(UnmanagedType.U1)] bool hide);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetHideToReflectionsRefractions(Cmaxwell.Cobject* obj, [MarshalAs(UnmanagedType.U1)] bool hide);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetHideToCamera(Cmaxwell.Cobject* obj, [MarshalAs(UnmanagedType.U1)] bool hide);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetHide(Cmaxwell.Cobject* obj, [MarshalAs(UnmanagedType.U1)] bool hide);

	/// <summary>
	/// The getters write into an aj through a pointer. The setters ObjectSetVectorA to C take the
	/// aj by value, so the struct is copied onto the call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetVectorA(Cmaxwell.Cobject* obj, aj* vector);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetVectorB(Cmaxwell.Cobject* obj, aj* vector);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetVectorA(Cmaxwell.Cobject* obj, aj vector);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetVectorB(Cmaxwell.Cobject* obj, aj vector);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetVectorC(Cmaxwell.Cobject* obj, aj vector);

	/// <summary>
	/// Takes base and pivot by value together with a time. The matching getter below fills both
	/// through pointers for a given time.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetBaseAndPivot(Cmaxwell.Cobject* obj, ap baseValue, ap pivot, double time);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetBaseAndPivot(Cmaxwell.Cobject* obj, ap* baseValue, ap* pivot, double time);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetVectorC(Cmaxwell.Cobject* obj, aj* vector);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetVectorD(Cmaxwell.Cobject* obj, aj* vector);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetVectorE(Cmaxwell.Cobject* obj, aj* vector);

	/// <summary>
	/// Object iteration works on a caller-owned Citerator: Create prepares it, First is the only
	/// call that is given the scene, Next continues from the iterator alone, and Destroy takes the
	/// iterator when the walk is done. First and Next each fill the caller's Cobject slot.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Cobject* ObjectIteratorNext(Cmaxwell.Cobject.Citerator* iterator, Cmaxwell.Cobject* result);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Cobject* ObjectIteratorFirst(Cmaxwell.Cobject.Citerator* iterator, Cmaxwell.Cobject* result, Cmaxwell* scene);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void ObjectIteratorDestroy(Cmaxwell.Cobject.Citerator* iterator);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Cobject.Citerator* ObjectIteratorCreate(Cmaxwell.Cobject.Citerator* iterator);

	/// <summary>
	/// Returns its comparison of the two objects as a byte.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectCompare(Cmaxwell.Cobject* obj, Cmaxwell.Cobject* other);

	/// <summary>
	/// The count getters A to E write a uint through the pointer and return a status.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetCountA(Cmaxwell.Cobject* obj, uint* count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetCountB(Cmaxwell.Cobject* obj, uint* count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetCountC(Cmaxwell.Cobject* obj, uint* count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Cobject* ObjectGetRelated(Cmaxwell.Cobject* obj, Cmaxwell.Cobject* result);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectQueryFlagA(Cmaxwell.Cobject* obj, byte* value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectQueryFlagB(Cmaxwell.Cobject* obj, byte* value);

	/// <summary>
	/// Sets nine floats for one triangle in one UVW channel: a u, v, w triple for each of the three
	/// corners, in corner order.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetTriangleUVW(Cmaxwell.Cobject* obj, uint iTriangle, uint iChannel, float u1, float v1, float w1, float u2, float v2, float w2, float u3, float v3, float w3);

	/// <summary>
	/// Writes the index of the new channel into *index; the id is a single byte.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectAddChannelUVW(Cmaxwell.Cobject* obj, uint* index, byte id);

	/// <summary>
	/// Returns three vertex indexes and three normal indexes through pointers.
	/// Object_getFaceNormalBuffer keeps only n1 to n3.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetTriangle(Cmaxwell.Cobject* obj, uint iTriangle, uint* v1, uint* v2, uint* v3, uint* n1, uint* n2, uint* n3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetCountD(Cmaxwell.Cobject* obj, uint* count);

	/// <summary>
	/// Reads one vertex by vertex index and position index into the caller's aj.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetVertex(Cmaxwell.Cobject* obj, uint index, uint position, aj* vertex);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetCountE(Cmaxwell.Cobject* obj, uint* count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetMaterial(Cmaxwell.Cobject* obj, Cmaxwell.Cmaterial* material);

	/// <summary>
	/// Returns a pointer to a native string rather than copying it; Object_getUuid copies it into a
	/// caller buffer with strcpy.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* ObjectGetUuid(Cmaxwell.Cobject* obj);

	/// <summary>
	/// Returns the name through a pointer-to-pointer, so the caller receives an address, not a
	/// copy.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectGetName(Cmaxwell.Cobject* obj, sbyte** name);

	/// <summary>
	/// The material is passed by value, so the Cmaterial struct is copied onto the call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetTriangleMaterial(Cmaxwell.Cobject* obj, uint iTriangle, Cmaxwell.Cmaterial material);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetMaterial(Cmaxwell.Cobject* obj, Cmaxwell.Cmaterial material);

	/// <summary>
	/// Takes two corner coordinates and a NUL-terminated region type.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte CameraSetScreenRegion(Cmaxwell.Ccamera* camera, uint x1, uint y1, uint x2, uint y2, sbyte* pType);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte CameraSetActive(Cmaxwell.Ccamera* camera);

	/// <summary>
	/// Returns a string pointer and fills every other camera value through out-pointers; the
	/// diaphragm type comes back through a pointer-to-pointer. Camera_getValues exposes
	/// projectionType as uint* and adds a name buffer, but it routes through pb rather than calling
	/// this directly.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* CameraGetValues(Cmaxwell.Ccamera* camera, uint* nSteps, double* shutter, double* filmWidth, double* filmHeight, double* iso, sbyte** pDiaphragmType, double* angle, uint* nBlades, uint* fps, uint* xRes, uint* yRes, double* pixelAspect, byte* projectionType);

	/// <summary>
	/// Reads the values of one camera step by index. The matching setter below adds a byte telling
	/// whether the focal length needs correction.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte CameraGetStep(Cmaxwell.Ccamera* camera, uint iStep, aj* origin, aj* focalPoint, aj* up, double* focalLength, double* fStop, double* stepTime);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte CameraSetStep(Cmaxwell.Ccamera* camera, uint iStep, aj origin, aj focalPoint, aj up, double focalLength, double fStop, double stepTime, byte focalLengthNeedCorrection);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte LayerFreeEmitter(Cmaxwell.CmaterialLayer* layer);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.CmaterialEmitter* LayerCreateEmitter(Cmaxwell.CmaterialLayer* layer, Cmaxwell.CmaterialEmitter* result);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.CmaterialEmitter* LayerGetEmitter(Cmaxwell.CmaterialLayer* layer, Cmaxwell.CmaterialEmitter* result);

	/// <summary>
	/// As with coatings, the BSDF index is a byte, so only BSDFs 0 to 255 can be addressed.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Cbsdf* LayerGetBsdf(Cmaxwell.CmaterialLayer* layer, Cmaxwell.Cbsdf* result, byte index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte LayerGetState(Cmaxwell.CmaterialLayer* layer, byte* value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Cbsdf* LayerAddBsdf(Cmaxwell.CmaterialLayer* layer, Cmaxwell.Cbsdf* result);

	/// <summary>
	/// Takes offset and height plus two one-byte flags. MaterialLayerSetBumpImpl only has these
	/// four values to forward.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte LayerSetBump(Cmaxwell.CmaterialLayer* layer, double offset, double height, [MarshalAs(UnmanagedType.U1)] bool absoluteHeight, [MarshalAs(UnmanagedType.U1)] bool automaticGain);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte LayerSetName(Cmaxwell.CmaterialLayer* layer, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte LayerGetMode(Cmaxwell.CmaterialLayer* layer, byte* mode);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte LayerSetMode(Cmaxwell.CmaterialLayer* layer, byte mode);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialSetColorId(Cmaxwell.Cmaterial* material, Crgb* color);

	/// <summary>
	/// A C# bool occupies one byte, so the native side writes a single byte here, matching the U1
	/// form used by the setter.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialGetEnabled(Cmaxwell.Cmaterial* material, bool* enabled);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialSetEnabled(Cmaxwell.Cmaterial* material, [MarshalAs(UnmanagedType.U1)] bool enabled);

	/// <summary>
	/// Writes a layer index and an enabled flag through pointers in one call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialGetLayerDisplacement(Cmaxwell.Cmaterial* material, uint* index, bool* enabled);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialSetLayerDisplacement(Cmaxwell.Cmaterial* material, uint index);

	/// <summary>
	/// Again a byte index: layers 0 to 255.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.CmaterialLayer* MaterialGetLayer(Cmaxwell.Cmaterial* material, Cmaxwell.CmaterialLayer* result, byte index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialGetState(Cmaxwell.Cmaterial* material, byte* value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.CmaterialLayer* MaterialAddLayer(Cmaxwell.Cmaterial* material, Cmaxwell.CmaterialLayer* result);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialGetMatteShadow(Cmaxwell.Cmaterial* material, bool* enabled);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialSetMatteShadow(Cmaxwell.Cmaterial* material, [MarshalAs(UnmanagedType.U1)] bool enabled);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialGetMatte(Cmaxwell.Cmaterial* material, bool* enabled);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialSetMatte(Cmaxwell.Cmaterial* material, [MarshalAs(UnmanagedType.U1)] bool enabled);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialGetDispersion(Cmaxwell.Cmaterial* material, bool* enabled);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialSetDispersion(Cmaxwell.Cmaterial* material, [MarshalAs(UnmanagedType.U1)] bool enabled);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialIsEmpty(Cmaxwell.Cmaterial* material, bool* empty);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialSetEmpty(Cmaxwell.Cmaterial* material);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialBelongToScene(Cmaxwell.Cmaterial* material, byte* value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialForceToWriteIntoScene(Cmaxwell.Cmaterial* material);

	/// <summary>
	/// Returns a native string pointer. MaterialGetNameImpl hands it on without copying.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* MaterialGetName(Cmaxwell.Cmaterial* material);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialFree(Cmaxwell.Cmaterial* material);

	/// <summary>
	/// Fills the caller's Cmaterial slot with the copy.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Cmaterial* MaterialCreateCopy(Cmaxwell.Cmaterial* material, Cmaxwell.Cmaterial* result);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte LayerMapA(Cmaxwell.CmaterialLayer* layer, Cmaxwell.CmultiValue.Cmap* map);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte LayerMapB(Cmaxwell.CmaterialLayer* layer, Cmaxwell.CmultiValue.Cmap* map);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte LayerMapC(Cmaxwell.CmaterialLayer* layer, Cmaxwell.CmultiValue.Cmap* map);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialSetNamedMapA(Cmaxwell.Cmaterial* material, sbyte* name, Cmaxwell.CmultiValue.Cmap* map);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte MaterialSetNamedMapB(Cmaxwell.Cmaterial* material, sbyte* name, Cmaxwell.CmultiValue.Cmap* map);

	/// <summary>
	/// Writes the colour for the given temperature into the Crgb.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneGetCorrelatedColorTemperature(Cmaxwell* scene, Crgb* color, double temperature);

	/// <summary>
	/// Camera iteration follows the same Create, First with scene, Next, Destroy form as object
	/// iteration.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Ccamera* CameraIteratorNext(Cmaxwell.Ccamera.Citerator* iterator, Cmaxwell.Ccamera* result);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Ccamera* CameraIteratorFirst(Cmaxwell.Ccamera.Citerator* iterator, Cmaxwell.Ccamera* result, Cmaxwell* scene);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void CameraIteratorDestroy(Cmaxwell.Ccamera.Citerator* iterator);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Ccamera.Citerator* CameraIteratorCreate(Cmaxwell.Ccamera.Citerator* iterator);

	/// <summary>
	/// The scene count getters A to D write a uint through the pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneGetCountA(Cmaxwell* scene, uint* count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneGetCountB(Cmaxwell* scene, uint* count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneGetCountC(Cmaxwell* scene, uint* count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneGetCountD(Cmaxwell* scene, uint* count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneSetToneMapping(Cmaxwell* scene, double monitorGamma, double burn);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneWriteMxs(Cmaxwell* scene, sbyte* path);

	/// <summary>
	/// ReadOptionsConstruct prepares a CoptionsReadMXS block whose first 16-bit flag word is zero.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneReadMxs(Cmaxwell* scene, sbyte* path, Cmaxwell.CoptionsReadMXS* options);

	/// <summary>
	/// Passes the value as an untyped pointer together with its size. MaxwellSetRenderParameterImpl
	/// calls it with a size of 0.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneSetRenderParameter(Cmaxwell* scene, sbyte* name, uint size, void* value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Cmaterial* SceneAddMaterial(Cmaxwell* scene, Cmaxwell.Cmaterial* result, Cmaxwell.Cmaterial* material);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Cmaterial* SceneFindMaterial(Cmaxwell* scene, Cmaxwell.Cmaterial* result, sbyte* name);

	/// <summary>
	/// The addToScene flag travels as one byte.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Cmaterial* SceneCreateMaterial(Cmaxwell* scene, Cmaxwell.Cmaterial* result, sbyte* name, [MarshalAs(UnmanagedType.U1)] bool addToScene);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Cmaterial* SceneLoadMaterial(Cmaxwell* scene, Cmaxwell.Cmaterial* result, sbyte* name);

	/// <summary>
	/// Returns the bitmap file name through a pointer-to-pointer and every other setting through
	/// its own pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneGetEnvironmentLayer(Cmaxwell* scene, sbyte* layerName, sbyte** bitmapFileName, byte* state, bool* sphericalMapping, bool* interpolate, double* intensity, double* uTile, double* vTile, double* uTileOffset, double* vTileOffset);

	/// <summary>
	/// State is a byte; MaxwellSetEnvironmentLayerImpl builds it as 1 or 0 from its useSkyActive
	/// bool.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneSetEnvironmentLayer(Cmaxwell* scene, sbyte* layerName, sbyte* bitmapFileName, byte state, [MarshalAs(UnmanagedType.U1)] bool sphericalMapping, [MarshalAs(UnmanagedType.U1)] bool interpolate, double intensity, double uTile, double vTile, double uTileOffset, double vTileOffset);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneIsEnvironmentEnabled(Cmaxwell* scene, bool* enabled);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneEnableEnvironment(Cmaxwell* scene, [MarshalAs(UnmanagedType.U1)] bool enable);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneSetActiveSky(Cmaxwell* scene, sbyte* activeSky);

	/// <summary>
	/// Zenith and horizon colours are passed as Crgb pointers, luminance and control as doubles.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneSetSkyConstant(Cmaxwell* scene, double luminance, Crgb* zenith, Crgb* horizon, double control);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneSetPhysicalSkyAtmosphere(Cmaxwell* scene, double intensity, double ozone, double water, double angstromTurbidity, double wavelengthTurbidity, double aerosolAlbedo, double asymmetryFactor, double planetReflectance);

	/// <summary>
	/// sunActive is a plain byte, not a marshalled bool; setPhysicalSkySun converts its bool to 1
	/// or 0 before it reaches here.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneSetPhysicalSkySun(Cmaxwell* scene, byte sunActive, double sunTemperature, double sunPowerScaleFactor);

	/// <summary>
	/// Returns nothing and writes the converted colour into the Crgb8.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void RgbToRgb8(Crgb* color, Crgb8* result);

	/// <summary>
	/// Fills an HDR colour, an 8-bit colour and a direction in one call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneGetSkyColor(Cmaxwell* scene, Crgb* hdrRgb, Crgb8* ldrRgb, aj* direction);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneGetSunAngles(Cmaxwell* scene, double* zenith, double* azimuth);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneGetSunDirection(Cmaxwell* scene, aj* direction);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneSetSunDirection(Cmaxwell* scene, aj direction);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneSetSunAngles(Cmaxwell* scene, double zenith, double azimuth);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneGetSkyValue(Cmaxwell* scene, double* value);

	/// <summary>
	/// Unlike the other sky setters, it mixes a signed int (sm) with an unsigned dayOfYear.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneSetPhysicalSkyGeometry(Cmaxwell* scene, double longitude, double latitude, int sm, uint dayOfYear, double timeOfDay, double basisRotation);

	/// <summary>
	/// The camera name and diaphragm type are NUL-terminated strings; the remaining values are
	/// passed by value, ending with a byte projectionType.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Ccamera* SceneAddCamera(Cmaxwell* scene, Cmaxwell.Ccamera* result, sbyte* name, uint nSteps, double shutter, double filmWidth, double filmHeight, double iso, sbyte* diaphragmType, double angle, uint nBlades, uint fps, uint xRes, uint yRes, double pixelAspect, byte projectionType);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneSetRenderOutput(Cmaxwell* scene, sbyte* pType, sbyte* pPath, byte* outputBitDepthMode);

	/// <summary>
	/// Creates an object named name from baseObject and fills the caller's Cobject slot.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Cobject* SceneCreateInstance(Cmaxwell* scene, Cmaxwell.Cobject* result, sbyte* name, Cmaxwell.Cobject* baseObject);

	/// <summary>
	/// The three v and three n values are indexes into the object's vertex and normal lists, read
	/// back by ObjectGetTriangle.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetTriangle(Cmaxwell.Cobject* obj, uint iTriangle, uint v1, uint v2, uint v3, uint n1, uint n2, uint n3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetVertex(Cmaxwell.Cobject* obj, uint index, uint position, aj* vertex);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte ObjectSetNormal(Cmaxwell.Cobject* obj, uint index, uint position, aj* normal);

	/// <summary>
	/// Takes the vertex, normal and triangle counts plus the number of positions per vertex up
	/// front. The index and position arguments of ObjectSetVertex and ObjectSetNormal are measured
	/// against these counts.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe Cmaxwell.Cobject* SceneCreateMesh(Cmaxwell* scene, Cmaxwell.Cobject* result, sbyte* name, uint nVertexes, uint nNormals, uint nTriangles, uint nPositionsPerVertex);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* SceneGetText(Cmaxwell* scene);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneCheckState(Cmaxwell* scene);

	/// <summary>
	/// Both free calls return nothing; MaxwellClearImpl runs them in sequence on the same handle.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void SceneFreeScene(Cmaxwell* scene);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void SceneFreeGeometry(Cmaxwell* scene);

	/// <summary>
	/// The return value is marshalled as a one-byte bool. The call takes no scene, so the answer
	/// depends only on the extension string.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool IsTextureExtensionSupported(sbyte* extension);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte SceneSetName(Cmaxwell* scene, sbyte* name);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe float SceneGetMxsVersion(Cmaxwell* scene);

	/// <summary>
	/// No buffer length is passed, so the caller's buffer must be large enough for whatever the
	/// native side writes.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void GetEngineVersion(sbyte* version);

	/// <summary>
	/// Reinterprets the Crgb as an ai and runs ColorTripleConstruct on it. ColorTripleConstruct
	/// returns its argument without writing, and the same address comes back so the call can sit
	/// inside an expression.
	/// </summary>
	unsafe internal static Crgb* RgbConstruct(Crgb* color)
	{
		ColorTripleConstruct((ai*)color);
		return color;
	}

	/// <summary>
	/// Same form as RgbConstruct, with Cxyz viewed as aj and passed through VectorConstruct.
	/// </summary>
	unsafe internal static Cxyz* XyzConstruct(Cxyz* vector)
	{
		VectorConstruct((aj*)vector);
		return vector;
	}

	/// <summary>
	/// The coating, emitter, reflectance, BSDF and layer constructors view their struct as a
	/// CmaterialPointer and pass it to mz. The camera, group, object and material constructors use
	/// a Cpointer view and my instead.
	/// </summary>
	unsafe internal static Cmaxwell.Ccoating* CoatingConstruct(Cmaxwell.Ccoating* coating)
	{
		mz((Cmaxwell.CmaterialPointer*)coating);
		return coating;
	}

	unsafe internal static Cmaxwell.CmaterialEmitter* EmitterConstruct(Cmaxwell.CmaterialEmitter* emitter)
	{
		mz((Cmaxwell.CmaterialPointer*)emitter);
		return emitter;
	}

	/// <summary>
	/// Frees only the block whose address sits in the wrapper's first field; the wrapper's own
	/// memory is left to MaterialEmitterDelete.
	/// </summary>
	unsafe internal static void MaterialEmitterRelease(WeldatixMaxwell20Native.MaterialEmitter* emitter)
	{
		delete(*(void**)emitter);
	}

	unsafe internal static Cmaxwell.Creflectance* ReflectanceConstruct(Cmaxwell.Creflectance* reflectance)
	{
		mz((Cmaxwell.CmaterialPointer*)reflectance);
		return reflectance;
	}

	/// <summary>
	/// Passes the held handle, read from the wrapper's first pointer-sized field, to delete; the
	/// wrapper block itself is untouched.
	/// </summary>
	unsafe internal static void ReflectanceRelease(WeldatixMaxwell20Native.Reflectance* reflectance)
	{
		delete(*(void**)reflectance);
	}

	unsafe internal static WeldatixMaxwell20Native.ColorChannelParam* ReflectanceGetColorChannelImpl(WeldatixMaxwell20Native.Reflectance* reflectance, sbyte* name)
	{
		return null;
	}

	unsafe internal static void ReflectanceGetValuesImpl(WeldatixMaxwell20Native.Reflectance* reflectance, byte* values)
	{
	}

	unsafe internal static void BsdfGetValuesImpl(WeldatixMaxwell20Native.Bsdf* bsdf, byte* values)
	{
	}

	unsafe internal static void CoatingRelease(WeldatixMaxwell20Native.Coating* coating)
	{
		delete(*(void**)coating);
	}

	unsafe internal static void CoatingGetValuesImpl(WeldatixMaxwell20Native.Coating* coating, byte* values)
	{
	}

	unsafe internal static ai* ColorTripleConstruct(ai* color)
	{
		return color;
	}

	unsafe internal static aj* VectorConstruct(aj* vector)
	{
		return vector;
	}

	unsafe internal static void ListRelease(al* list)
	{
		op(list);
	}

	unsafe internal static WeldatixMaxwell20Native.Color* ColorConstruct(WeldatixMaxwell20Native.Color* color)
	{
		return color;
	}

	unsafe internal static void ColorRelease(WeldatixMaxwell20Native.Color* color)
	{
	}

	/// <summary>
	/// Views the camera as a Cpointer and passes it to my before returning the same address.
	/// </summary>
	unsafe internal static Cmaxwell.Ccamera* CameraConstruct(Cmaxwell.Ccamera* camera)
	{
		my((Cmaxwell.Cpointer*)camera);
		return camera;
	}

	/// <summary>
	/// Frees the native handle block held in the wrapper; the wrapper's own block is CameraDelete's
	/// concern.
	/// </summary>
	unsafe internal static void CameraRelease(WeldatixMaxwell20Native.Camera* camera)
	{
		delete(*(void**)camera);
	}

	/// <summary>
	/// Reads the native camera handle from the wrapper's first field. Any nonzero status counts as
	/// success here, whereas CameraSetScreenRegionImpl requires exactly 1.
	/// </summary>
	unsafe internal static bool CameraSetActiveImpl(WeldatixMaxwell20Native.Camera* camera)
	{
		return CameraSetActive(*(Cmaxwell.Ccamera**)camera) != 0;
	}

	/// <summary>
	/// Only a status of exactly 1 yields true, so a status of 2 is reported as false.
	/// </summary>
	unsafe internal static bool CameraSetScreenRegionImpl(WeldatixMaxwell20Native.Camera* camera, uint x1, uint y1, uint x2, uint y2, sbyte* pType)
	{
		return CameraSetScreenRegion(*(Cmaxwell.Ccamera**)camera, x1, y1, x2, y2, pType) == 1;
	}

	unsafe internal static Cmaxwell.Cgroup* GroupConstruct(Cmaxwell.Cgroup* group)
	{
		my((Cmaxwell.Cpointer*)group);
		return group;
	}

	unsafe internal static void GroupRelease(WeldatixMaxwell20Native.Group* group)
	{
		delete(*(void**)group);
	}

	/// <summary>
	/// Same Cpointer and my form as CameraConstruct.
	/// </summary>
	unsafe internal static Cmaxwell.Cobject* ObjectConstruct(Cmaxwell.Cobject* obj)
	{
		my((Cmaxwell.Cpointer*)obj);
		return obj;
	}

	unsafe internal static void ObjectRelease(WeldatixMaxwell20Native.Object* obj)
	{
		delete(*(void**)obj);
	}

	/// <summary>
	/// Returns the wrapper's own address, not the native handle inside it. ObjectGetNativeImpl is
	/// the method that dereferences to the Cobject; Object_getMaxwellClassPtr goes through this
	/// one.
	/// </summary>
	unsafe internal static void* ObjectGetPointerImpl(WeldatixMaxwell20Native.Object* obj)
	{
		return obj;
	}

	/// <summary>
	/// Returns the native string pointer as is. Copying into a caller buffer happens in
	/// Object_getUuid.
	/// </summary>
	unsafe internal static sbyte* ObjectGetUuidImpl(WeldatixMaxwell20Native.Object* obj)
	{
		return ObjectGetUuid(*(Cmaxwell.Cobject**)obj);
	}

	unsafe internal static Cmaxwell.Cmaterial* MaterialConstruct(Cmaxwell.Cmaterial* material)
	{
		my((Cmaxwell.Cpointer*)material);
		return material;
	}

	unsafe internal static void ObjectCreateChannelsUVWImpl(WeldatixMaxwell20Native.Object* obj, uint nChannelsUVW)
	{
	}

	/// <summary>
	/// The int indexes are cast to uint without a check, so -1 arrives as 4294967295. Any nonzero
	/// native status counts as success.
	/// </summary>
	unsafe internal static bool ObjectSetTriangleUVWImpl(WeldatixMaxwell20Native.Object* obj, int iTriangle, int iChannel, float u1, float v1, float w1, float u2, float v2, float w2, float u3, float v3, float w3)
	{
		return ObjectSetTriangleUVW(*(Cmaxwell.Cobject**)obj, (uint)iTriangle, (uint)iChannel, u1, v1, w1, u2, v2, w2, u3, v3, w3) != 0;
	}

	unsafe internal static void ObjectGetCausticsImpl(WeldatixMaxwell20Native.Object* obj, bool* doDirectCausticsReflection, bool* doDirectCausticsRefraction, bool* doIndirectCausticsReflection, bool* doIndirectCausticsRefraction)
	{
	}

	/// <summary>
	/// Reads the Cobject handle from the wrapper. Success is a status of exactly 1, as in the three
	/// Hide wrappers and ObjectExcludeOfCutPlanesImpl that follow.
	/// </summary>
	unsafe internal static bool ObjectSetHideImpl(WeldatixMaxwell20Native.Object* obj, bool hide)
	{
		return ObjectSetHide(*(Cmaxwell.Cobject**)obj, hide) == 1;
	}

	unsafe internal static bool ObjectSetHideToCameraImpl(WeldatixMaxwell20Native.Object* obj, bool hide)
	{
		return ObjectSetHideToCamera(*(Cmaxwell.Cobject**)obj, hide) == 1;
	}

	unsafe internal static bool ObjectSetHideToReflectionsRefractionsImpl(WeldatixMaxwell20Native.Object* obj, bool hide)
	{
		return ObjectSetHideToReflectionsRefractions(*(Cmaxwell.Cobject**)obj, hide) == 1;
	}

	unsafe internal static bool ObjectSetHideToGIImpl(WeldatixMaxwell20Native.Object* obj, bool hide)
	{
		return ObjectSetHideToGI(*(Cmaxwell.Cobject**)obj, hide) == 1;
	}

	unsafe internal static bool ObjectExcludeOfCutPlanesImpl(WeldatixMaxwell20Native.Object* obj, bool exclude)
	{
		return ObjectExcludeOfCutPlanes(*(Cmaxwell.Cobject**)obj, exclude) == 1;
	}

	/// <summary>
	/// Unlike the Hide wrappers, any nonzero status counts as success.
	/// </summary>
	unsafe internal static bool ObjectSetUuidImpl(WeldatixMaxwell20Native.Object* obj, sbyte* uuid)
	{
		return ObjectSetUuid(*(Cmaxwell.Cobject**)obj, uuid) != 0;
	}

	unsafe internal static Cmaxwell.Cbsdf* BsdfConstruct(Cmaxwell.Cbsdf* bsdf)
	{
		mz((Cmaxwell.CmaterialPointer*)bsdf);
		return bsdf;
	}

	/// <summary>
	/// Copies one NUL-terminated string from a packed buffer and moves the caller's cursor past it.
	/// For a buffer holding "ab", NUL, "cd", NUL: strlen gives 2, strcpy copies three bytes
	/// including the terminator, and *buffer advances by 3 to the start of "cd". The destination
	/// must have room for length + 1 bytes.
	/// </summary>
	unsafe internal static void ReadString(byte** buffer, sbyte* @string)
	{
		int length = (int)strlen((sbyte*)*buffer);
		strcpy(@string, (sbyte*)*buffer);
		*buffer += length + 1;
	}

	/// <summary>
	/// Frees the held handle block; MaterialDelete decides whether the wrapper block goes too.
	/// </summary>
	unsafe internal static void MaterialRelease(WeldatixMaxwell20Native.Material* material)
	{
		delete(*(void**)material);
	}

	/// <summary>
	/// Calls the native MaterialFree on the held handle and requires a status of 1. This differs
	/// from MaterialRelease, which passes the held handle to delete.
	/// </summary>
	unsafe internal static bool MaterialFreeImpl(WeldatixMaxwell20Native.Material* material)
	{
		return MaterialFree(*(Cmaxwell.Cmaterial**)material) == 1;
	}

	/// <summary>
	/// Returns the native pointer without copying, unlike Object_getName, which copies into a
	/// caller buffer.
	/// </summary>
	unsafe internal static sbyte* MaterialGetNameImpl(WeldatixMaxwell20Native.Material* material)
	{
		return MaterialGetName(*(Cmaxwell.Cmaterial**)material);
	}

	unsafe internal static sbyte* MaterialGetFileNameImpl(WeldatixMaxwell20Native.Material* material)
	{
		return null;
	}

	unsafe internal static bool MaterialForceToWriteIntoSceneImpl(WeldatixMaxwell20Native.Material* material)
	{
		return MaterialForceToWriteIntoScene(*(Cmaxwell.Cmaterial**)material) == 1;
	}

	/// <summary>
	/// Requires status 1, as does MaterialForceToWriteIntoSceneImpl above.
	/// </summary>
	unsafe internal static bool MaterialSetEmptyImpl(WeldatixMaxwell20Native.Material* material)
	{
		return MaterialSetEmpty(*(Cmaxwell.Cmaterial**)material) == 1;
	}

	/// <summary>
	/// This setter and the four that follow return nothing and drop the native status byte.
	/// </summary>
	unsafe internal static void MaterialSetDispersionImpl(WeldatixMaxwell20Native.Material* material, bool @set)
	{
		MaterialSetDispersion(*(Cmaxwell.Cmaterial**)material, @set);
	}

	unsafe internal static void MaterialSetMatteImpl(WeldatixMaxwell20Native.Material* material, bool enabled)
	{
		MaterialSetMatte(*(Cmaxwell.Cmaterial**)material, enabled);
	}

	unsafe internal static void MaterialSetMatteShadowImpl(WeldatixMaxwell20Native.Material* material, bool enabled)
	{
		MaterialSetMatteShadow(*(Cmaxwell.Cmaterial**)material, enabled);
	}

	/// <summary>
	/// Forwards the uint index unchanged; Material_setLayerDisplacement has already cast it from
	/// int.
	/// </summary>
	unsafe internal static void MaterialSetLayerDisplacementImpl(WeldatixMaxwell20Native.Material* material, uint index)
	{
		MaterialSetLayerDisplacement(*(Cmaxwell.Cmaterial**)material, index);
	}

	unsafe internal static void MaterialSetEnabledImpl(WeldatixMaxwell20Native.Material* material, bool enabled)
	{
		MaterialSetEnabled(*(Cmaxwell.Cmaterial**)material, enabled);
	}

	unsafe internal static void MaterialSetColorImpl(WeldatixMaxwell20Native.Material* material, WeldatixMaxwell20Native.Color* color)
	{
	}

	unsafe internal static void MaterialGetValuesImpl(WeldatixMaxwell20Native.Material* material, byte* values)
	{
	}

	/// <summary>
	/// Uses the CmaterialPointer and mz form, like the coating and BSDF constructors.
	/// </summary>
	unsafe internal static Cmaxwell.CmaterialLayer* MaterialLayerConstruct(Cmaxwell.CmaterialLayer* layer)
	{
		mz((Cmaxwell.CmaterialPointer*)layer);
		return layer;
	}

	unsafe internal static void MaterialLayerRelease(WeldatixMaxwell20Native.MaterialLayer* layer)
	{
		delete(*(void**)layer);
	}

	/// <summary>
	/// Passes the mode byte through and requires a status of exactly 1.
	/// </summary>
	unsafe internal static bool MaterialLayerSetModeImpl(WeldatixMaxwell20Native.MaterialLayer* layer, byte mode)
	{
		return LayerSetMode(*(Cmaxwell.CmaterialLayer**)layer, mode) == 1;
	}

	unsafe internal static void MaterialLayerGetValuesImpl(WeldatixMaxwell20Native.MaterialLayer* layer, byte* values)
	{
	}

	unsafe internal static void MaterialLayerSetTextureChannelImpl(WeldatixMaxwell20Native.MaterialLayer* layer, WeldatixMaxwell20Native.TextureChannelParam* param)
	{
	}

	/// <summary>
	/// Only offset, height and the two flags reach LayerSetBump; gain and smoothness are not passed
	/// on, and the status byte is dropped.
	/// </summary>
	unsafe internal static void MaterialLayerSetBumpImpl(WeldatixMaxwell20Native.MaterialLayer* layer, double gain, double offset, double height, double smoothness, bool absoluteHeight, bool automaticGain)
	{
		LayerSetBump(*(Cmaxwell.CmaterialLayer**)layer, offset, height, absoluteHeight, automaticGain);
	}

	unsafe internal static void MaterialLayerGetBumpImpl(WeldatixMaxwell20Native.MaterialLayer* layer, double* gain, double* offset, double* height, double* smoothness, bool* absoluteHeight, bool* automaticGain)
	{
	}

	/// <summary>
	/// Success means a status of exactly 1. MaterialLayer_freeEmitter discards this bool.
	/// </summary>
	unsafe internal static bool MaterialLayerFreeEmitterImpl(WeldatixMaxwell20Native.MaterialLayer* layer)
	{
		return LayerFreeEmitter(*(Cmaxwell.CmaterialLayer**)layer) == 1;
	}

	/// <summary>
	/// Order matters: FlagsConstruct first writes zero into the 16-bit flag word, and only then can
	/// FlagsAdd OR a mask into it. Otherwise FlagsAdd would combine the mask with whatever bytes
	/// were already there. The mask added here is 0, so the word stays 0.
	/// </summary>
	unsafe internal static Cmaxwell.CoptionsReadMXS* ReadOptionsConstruct(Cmaxwell.CoptionsReadMXS* options)
	{
		FlagsConstruct((ak*)options);
		FlagsAdd((ak*)options, 0);
		return options;
	}

	/// <summary>
	/// Dereferences the wrapper's first field to get the native Cobject handle, in contrast to
	/// ObjectGetPointerImpl.
	/// </summary>
	unsafe internal static Cmaxwell.Cobject* ObjectGetNativeImpl(WeldatixMaxwell20Native.Object* obj)
	{
		return *(Cmaxwell.Cobject**)obj;
	}

	/// <summary>
	/// Ignores all four arguments and always returns 1.
	/// </summary>
	unsafe internal static byte SilentCallback(byte isError, sbyte* pMethod, sbyte* pError, void* pValue)
	{
		return 1;
	}

	/// <summary>
	/// When eu is non-null, passes it to ti along with the error flag and both strings; pValue is
	/// never used. The method returns 1 whether or not ti ran.
	/// </summary>
	unsafe internal static byte ForwardingCallback(byte isError, sbyte* pMethod, sbyte* pError, void* pValue)
	{
		if (eu != null)
		{
			ti(eu, isError, pMethod, pError);
		}
		return 1;
	}

	/// <summary>
	/// The maxwell argument is not used, because the native GetEngineVersion takes no scene handle.
	/// </summary>
	unsafe internal static void MaxwellGetEngineVersionImpl(WeldatixMaxwell20Native.Maxwell* maxwell, sbyte* ver)
	{
		GetEngineVersion(ver);
	}

	/// <summary>
	/// Unlike the engine version, this value is read from the scene handle held in the wrapper.
	/// </summary>
	unsafe internal static float MaxwellGetMxsVersionImpl(WeldatixMaxwell20Native.Maxwell* maxwell)
	{
		return SceneGetMxsVersion(*(Cmaxwell**)maxwell);
	}

	/// <summary>
	/// The maxwell argument is ignored; support depends only on the extension string.
	/// </summary>
	unsafe internal static bool MaxwellIsTextureExtensionSupportedImpl(WeldatixMaxwell20Native.Maxwell* maxwell, sbyte* pExtension)
	{
		return IsTextureExtensionSupported(pExtension);
	}

	unsafe internal static void MaxwellFreeGeometryImpl(WeldatixMaxwell20Native.Maxwell* maxwell)
	{
		SceneFreeGeometry(*(Cmaxwell**)maxwell);
	}

	unsafe internal static void MaxwellFreeSceneImpl(WeldatixMaxwell20Native.Maxwell* maxwell)
	{
		SceneFreeScene(*(Cmaxwell**)maxwell);
	}

	/// <summary>
	/// Runs SceneFreeGeometry and then SceneFreeScene on the same handle, matching what
	/// freeGeometry and then freeScene would do.
	/// </summary>
	unsafe internal static void MaxwellClearImpl(WeldatixMaxwell20Native.Maxwell* maxwell)
	{
		SceneFreeGeometry(*(Cmaxwell**)maxwell);
		SceneFreeScene(*(Cmaxwell**)maxwell);
	}

	unsafe internal static bool MaxwellReadParticlesImpl(WeldatixMaxwell20Native.Maxwell* maxwell, sbyte* pName)
	{
		return false;
	}

	/// <summary>
	/// A status of exactly 1 is the only result reported as true.
	/// </summary>
	unsafe internal static bool MaxwellCheckStateImpl(WeldatixMaxwell20Native.Maxwell* maxwell)
	{
		return SceneCheckState(*(Cmaxwell**)maxwell) == 1;
	}

	unsafe internal static Cmaxwell.Cgroup* MaxwellGetGroupImpl(WeldatixMaxwell20Native.Maxwell* maxwell, sbyte* pName)
	{
		return null;
	}

	unsafe internal static void MaxwellResetImpl(WeldatixMaxwell20Native.Maxwell* maxwell)
	{
	}

	/// <summary>
	/// Passes the bit-depth mode by pointer, unchanged, and requires status 1.
	/// </summary>
	unsafe internal static bool MaxwellSetRenderOutputImpl(WeldatixMaxwell20Native.Maxwell* maxwell, sbyte* pType, sbyte* pPath, byte* outputBitDepthMode)
	{
		return SceneSetRenderOutput(*(Cmaxwell**)maxwell, pType, pPath, outputBitDepthMode) == 1;
	}

	unsafe internal static WeldatixMaxwell20Native.Camera* MaxwellGetActiveCameraImpl(WeldatixMaxwell20Native.Maxwell* maxwell)
	{
		return null;
	}

	/// <summary>
	/// The setter accepts any nonzero status, while MaxwellGetSunAnglesImpl below accepts only 1.
	/// </summary>
	unsafe internal static bool MaxwellSetSunAnglesImpl(WeldatixMaxwell20Native.Maxwell* maxwell, double zenith, double azimuth)
	{
		return SceneSetSunAngles(*(Cmaxwell**)maxwell, zenith, azimuth) != 0;
	}

	unsafe internal static bool MaxwellGetSunAnglesImpl(WeldatixMaxwell20Native.Maxwell* maxwell, double* zenith, double* azimuth)
	{
		return SceneGetSunAngles(*(Cmaxwell**)maxwell, zenith, azimuth) == 1;
	}

	/// <summary>
	/// Receives sunActive already converted to a byte by setPhysicalSkySun.
	/// </summary>
	unsafe internal static bool MaxwellSetPhysicalSkySunImpl(WeldatixMaxwell20Native.Maxwell* maxwell, byte sunActive, double sunTemperature, double sunPowerScaleFactor)
	{
		return SceneSetPhysicalSkySun(*(Cmaxwell**)maxwell, sunActive, sunTemperature, sunPowerScaleFactor) != 0;
	}

	unsafe internal static bool MaxwellSetPhysicalSkyAtmosphereImpl(WeldatixMaxwell20Native.Maxwell* maxwell, double intensity, double ozone, double water, double angstromTurbidity, double wavelengthTurbidity, double aerosolAlbedo, double asymmetryFactor, double planetReflectance)
	{
		// Forwards all eight atmosphere values in order; any nonzero status counts as success.
		return SceneSetPhysicalSkyAtmosphere(*(Cmaxwell**)maxwell, intensity, ozone, water, angstromTurbidity, wavelengthTurbidity, aerosolAlbedo, asymmetryFactor, planetReflectance) != 0;
	}

	/// <summary>
	/// The sky name is forwarded as a NUL-terminated string; success is status 1.
	/// </summary>
	unsafe internal static bool MaxwellSetActiveSkyImpl(WeldatixMaxwell20Native.Maxwell* maxwell, sbyte* pActiveSky)
	{
		return SceneSetActiveSky(*(Cmaxwell**)maxwell, pActiveSky) == 1;
	}

	unsafe internal static bool MaxwellEnableEnvironmentImpl(WeldatixMaxwell20Native.Maxwell* maxwell, bool enable)
	{
		return SceneEnableEnvironment(*(Cmaxwell**)maxwell, enable) == 1;
	}

	/// <summary>
	/// useSkyActive becomes the byte state 1 or 0. The status from SceneSetEnvironmentLayer is
	/// discarded, so this method returns true whatever the native call reports.
	/// </summary>
	unsafe internal static bool MaxwellSetEnvironmentLayerImpl(WeldatixMaxwell20Native.Maxwell* maxwell, sbyte* pLayerName, sbyte* pBitmapFileName, bool useSkyActive, bool sphericalMapping, bool interpolate, double intensity, double uTile, double vTile, double uTileOffset, double vTileOffset)
	{
		SceneSetEnvironmentLayer(*(Cmaxwell**)maxwell, pLayerName, pBitmapFileName, (byte)(useSkyActive ? 1 : 0), sphericalMapping, interpolate, intensity, uTile, vTile, uTileOffset, vTileOffset);
		return true;
	}

	/// <summary>
	/// The string value goes through the untyped value pointer with a size of 0. The native status
	/// is dropped and true is returned.
	/// </summary>
	unsafe internal static bool MaxwellSetRenderParameterImpl(WeldatixMaxwell20Native.Maxwell* maxwell, sbyte* paramenterName, sbyte* val)
	{
		SceneSetRenderParameter(*(Cmaxwell**)maxwell, paramenterName, 0u, val);
		return true;
	}

	/// <summary>
	/// Writes the scene to path and reports success only for status 1.
	/// </summary>
	unsafe internal static bool MaxwellWriteMxsImpl(WeldatixMaxwell20Native.Maxwell* maxwell, sbyte* path)
	{
		return SceneWriteMxs(*(Cmaxwell**)maxwell, path) == 1;
	}

	/// <summary>
	/// Both tone-mapping values go by value; success is status 1.
	/// </summary>
	unsafe internal static bool MaxwellSetToneMappingImpl(WeldatixMaxwell20Native.Maxwell* maxwell, double monitorGamma, double burn)
	{
		return SceneSetToneMapping(*(Cmaxwell**)maxwell, monitorGamma, burn) == 1;
	}

	unsafe internal static bool MaxwellGetToneMappingImpl(WeldatixMaxwell20Native.Maxwell* maxwell, double* monitorGamma, double* burn)
	{
		return SceneSetToneMapping(*(Cmaxwell**)maxwell, *monitorGamma, *burn) == 1;
	}

	/// <summary>
	/// Writes a 16-bit zero over the first two bytes of the ak; any bytes after those are left
	/// untouched.
	/// </summary>
	unsafe internal static ak* FlagsConstruct(ak* flags)
	{
		*(short*)flags = 0;
		return flags;
	}

	/// <summary>
	/// ORs mask into the 16-bit word, so bits already set stay set and adding a bit twice has no
	/// further effect. For example, 0x0001 with mask 0x0004 becomes 0x0005.
	/// </summary>
	unsafe internal static void FlagsAdd(ak* flags, ushort mask)
	{
		*(ushort*)flags = (ushort)(*(ushort*)flags | mask);
	}

	/// <summary>
	/// Frees the held handle block; BsdfDelete decides about the wrapper block.
	/// </summary>
	unsafe internal static void BsdfRelease(WeldatixMaxwell20Native.Bsdf* bsdf)
	{
		delete(*(void**)bsdf);
	}

	/// <summary>
	/// A null pointer is skipped. Otherwise it deletes with flags 1, so both the held handle block
	/// and the wrapper block are freed.
	/// </summary>
	unsafe internal static void Reflectance_destruct(void* reflectanceP)
	{
		WeldatixMaxwell20Native.Reflectance* reflectance = (WeldatixMaxwell20Native.Reflectance*)reflectanceP;
		if (reflectance != null)
		{
			ReflectanceDelete(reflectance, 1u);
		}
	}

	/// <summary>
	/// Release must run before the wrapper is freed, because it reads the handle from the wrapper's
	/// first field; after delete(reflectance) that field can no longer be read. Bit 0 of flags
	/// decides whether the wrapper block is freed. When it is set, the returned address points at
	/// freed memory and must not be dereferenced.
	/// </summary>
	unsafe internal static void* ReflectanceDelete(WeldatixMaxwell20Native.Reflectance* reflectance, uint flags)
	{
		ReflectanceRelease(reflectance);
		if ((flags & 1u) != 0u)
		{
			delete(reflectance);
		}
		return reflectance;
	}

	/// <summary>
	/// Works in two steps: it fetches a channel for id through ReflectanceGetColorChannelImpl, then
	/// hands that channel and the caller's colorChannel buffer to rj.
	/// </summary>
	unsafe internal static void Reflectance_GetColorChannel(void* reflectanceP, sbyte* id, byte* colorChannel)
	{
		WeldatixMaxwell20Native.ColorChannelParam* channel = ReflectanceGetColorChannelImpl((WeldatixMaxwell20Native.Reflectance*)reflectanceP, id);
		rj(channel, colorChannel);
	}

	unsafe internal static void Reflectance_getValues(void* reflectanceP, byte* values)
	{
	}

	/// <summary>
	/// Casts the untyped pointer to a Reflectance wrapper and hands the value buffer to nv.
	/// </summary>
	unsafe internal static void Reflectance_setValues(void* reflectanceP, byte* values)
	{
		nv((WeldatixMaxwell20Native.Reflectance*)reflectanceP, values);
	}

	/// <summary>
	/// Same null check and flags 1 as Reflectance_destruct.
	/// </summary>
	unsafe internal static void Bsdf_destruct(void* bsdfP)
	{
		WeldatixMaxwell20Native.Bsdf* bsdf = (WeldatixMaxwell20Native.Bsdf*)bsdfP;
		if (bsdf != null)
		{
			BsdfDelete(bsdf, 1u);
		}
	}

	/// <summary>
	/// Same order as ReflectanceDelete: release the held handle first, then free the wrapper block
	/// only when bit 0 of flags is set.
	/// </summary>
	unsafe internal static void* BsdfDelete(WeldatixMaxwell20Native.Bsdf* bsdf, uint flags)
	{
		BsdfRelease(bsdf);
		if ((flags & 1u) != 0u)
		{
			delete(bsdf);
		}
		return bsdf;
	}

	/// <summary>
	/// Returns nw's result as an untyped pointer; the caller must know to treat it as a reflectance
	/// wrapper.
	/// </summary>
	unsafe internal static void* Bsdf_getReflectance(void* bsdfP)
	{
		return nw((WeldatixMaxwell20Native.Bsdf*)bsdfP);
	}

	/// <summary>
	/// Works in two steps: nx looks up the double channel named id, then rh writes that channel
	/// into the caller's buffer.
	/// </summary>
	unsafe internal static void Bsdf_getDoubleChannel(void* bsdfP, sbyte* id, byte* buffer)
	{
		WeldatixMaxwell20Native.DoubleChannelParam* channel = nx((WeldatixMaxwell20Native.Bsdf*)bsdfP, id);
		rh(channel, buffer);
	}

	unsafe internal static void* Bsdf_addCoating(void* bsdfP)
	{
		return ob((WeldatixMaxwell20Native.Bsdf*)bsdfP);
	}

	/// <summary>
	/// Takes the coating index as an int and passes it to oc unchanged.
	/// </summary>
	unsafe internal static void* Bsdf_getCoating(void* bsdfP, int index)
	{
		return oc((WeldatixMaxwell20Native.Bsdf*)bsdfP, index);
	}

	unsafe internal static int Bsdf_getNumCoatings(void* bsdfP)
	{
		return od((WeldatixMaxwell20Native.Bsdf*)bsdfP);
	}

	unsafe internal static void Bsdf_getValues(void* bsdfP, byte* values)
	{
	}

	unsafe internal static void Bsdf_setValues(void* bsdfP, byte* values)
	{
		oa((WeldatixMaxwell20Native.Bsdf*)bsdfP, values);
	}

	/// <summary>
	/// A null pointer is skipped; otherwise both blocks are freed through CoatingDelete with flags
	/// 1.
	/// </summary>
	unsafe internal static void Coating_destruct(void* coatingP)
	{
		WeldatixMaxwell20Native.Coating* coating = (WeldatixMaxwell20Native.Coating*)coatingP;
		if (coating != null)
		{
			CoatingDelete(coating, 1u);
		}
	}

	/// <summary>
	/// Releases the held handle before possibly freeing the wrapper block that holds it.
	/// </summary>
	unsafe internal static void* CoatingDelete(WeldatixMaxwell20Native.Coating* coating, uint flags)
	{
		CoatingRelease(coating);
		if ((flags & 1u) != 0u)
		{
			delete(coating);
		}
		return coating;
	}

	/// <summary>
	/// Returns of's result untyped.
	/// </summary>
	unsafe internal static void* Coating_getReflectance(void* coatingP)
	{
		return of((WeldatixMaxwell20Native.Coating*)coatingP);
	}

	unsafe internal static void Coating_getValues(byte* values)
	{
	}

	/// <summary>
	/// Casts to a Coating wrapper and passes the value buffer to oh.
	/// </summary>
	unsafe internal static void Coating_setValues(void* coatingP, byte* values)
	{
		oh((WeldatixMaxwell20Native.Coating*)coatingP, values);
	}

	/// <summary>
	/// Null is skipped; otherwise CameraDelete runs with flags 1.
	/// </summary>
	unsafe internal static void Camera_destruct(void* cameraP)
	{
		WeldatixMaxwell20Native.Camera* camera = (WeldatixMaxwell20Native.Camera*)cameraP;
		if (camera != null)
		{
			CameraDelete(camera, 1u);
		}
	}

	/// <summary>
	/// Release reads the camera handle from the wrapper, so it has to run before the wrapper block
	/// is deleted.
	/// </summary>
	unsafe internal static void* CameraDelete(WeldatixMaxwell20Native.Camera* camera, uint flags)
	{
		CameraRelease(camera);
		if ((flags & 1u) != 0u)
		{
			delete(camera);
		}
		return camera;
	}

	/// <summary>
	/// Origin, focal point and up arrive as float pointers and go to oz along with the focal values
	/// and correction flag.
	/// </summary>
	unsafe internal static bool Camera_setStep(void* cameraP, uint iStep, float* origin, float* focalPoint, float* up, double focalLength, double fStop, bool focalLengthNeedCorrection)
	{
		return oz((WeldatixMaxwell20Native.Camera*)cameraP, iStep, origin, focalPoint, up, focalLength, fStop, focalLengthNeedCorrection);
	}

	unsafe internal static bool Camera_getStep(void* cameraP, uint iStep, float* origin, float* focalPoint, float* up, double* focalLength, double* fStop)
	{
		return pa((WeldatixMaxwell20Native.Camera*)cameraP, iStep, origin, focalPoint, up, focalLength, fStop);
	}

	/// <summary>
	/// Exposes projectionType as uint* and adds a name buffer, unlike the native CameraGetValues,
	/// which uses a byte* for projectionType. All of it is handed to pb.
	/// </summary>
	unsafe internal static bool Camera_getValues(void* cameraP, uint* nSteps, sbyte* name, double* shutter, double* filmWidth, double* filmHeight, double* iso, sbyte* pDiaphragmType, double* angle, uint* nBlades, uint* fps, uint* xRes, uint* yRes, double* pixelAspect, uint* projectionType)
	{
		return pb((WeldatixMaxwell20Native.Camera*)cameraP, nSteps, name, shutter, filmWidth, filmHeight, iso, pDiaphragmType, angle, nBlades, fps, xRes, yRes, pixelAspect, projectionType);
	}

	/// <summary>
	/// Reports true for any nonzero native status, through CameraSetActiveImpl.
	/// </summary>
	unsafe internal static bool Camera_setActive(void* cameraP)
	{
		return CameraSetActiveImpl((WeldatixMaxwell20Native.Camera*)cameraP);
	}

	/// <summary>
	/// Reports true only for status 1, through CameraSetScreenRegionImpl.
	/// </summary>
	unsafe internal static bool Camera_setScreenRegion(void* cameraP, uint x1, uint y1, uint x2, uint y2, sbyte* pType)
	{
		return CameraSetScreenRegionImpl((WeldatixMaxwell20Native.Camera*)cameraP, x1, y1, x2, y2, pType);
	}

	/// <summary>
	/// Null is skipped; otherwise GroupDelete runs with flags 1.
	/// </summary>
	unsafe internal static void Group_destruct(void* groupP)
	{
		WeldatixMaxwell20Native.Group* group = (WeldatixMaxwell20Native.Group*)groupP;
		if (group != null)
		{
			GroupDelete(group, 1u);
		}
	}

	/// <summary>
	/// Releases the held handle first, then frees the wrapper block when bit 0 of flags is set.
	/// </summary>
	unsafe internal static void* GroupDelete(WeldatixMaxwell20Native.Group* group, uint flags)
	{
		GroupRelease(group);
		if ((flags & 1u) != 0u)
		{
			delete(group);
		}
		return group;
	}

	/// <summary>
	/// Null is skipped; otherwise ObjectDelete runs with flags 1.
	/// </summary>
	unsafe internal static void Object_destruct(void* objectP)
	{
		WeldatixMaxwell20Native.Object* obj = (WeldatixMaxwell20Native.Object*)objectP;
		if (obj != null)
		{
			ObjectDelete(obj, 1u);
		}
	}

	/// <summary>
	/// Release reads the Cobject handle from the wrapper, so it comes before the wrapper block is
	/// freed.
	/// </summary>
	unsafe internal static void* ObjectDelete(WeldatixMaxwell20Native.Object* obj, uint flags)
	{
		ObjectRelease(obj);
		if ((flags & 1u) != 0u)
		{
			delete(obj);
		}
		return obj;
	}

	/// <summary>
	/// Yields the wrapper address itself, because ObjectGetPointerImpl returns its argument
	/// unchanged.
	/// </summary>
	unsafe internal static void* Object_getMaxwellClassPtr(void* objectP)
	{
		return ObjectGetPointerImpl((WeldatixMaxwell20Native.Object*)objectP);
	}

	/// <summary>
	/// Both untyped pointers are reinterpreted as wrappers before pl runs; matP must point to a
	/// Material wrapper.
	/// </summary>
	unsafe internal static bool Object_setMaterial(void* objectP, void* matP)
	{
		return pl((WeldatixMaxwell20Native.Object*)objectP, (WeldatixMaxwell20Native.Material*)matP);
	}

	unsafe internal static bool Object_setTriangleMaterial(void* objectP, uint iTriangle, void* matP)
	{
		return pm((WeldatixMaxwell20Native.Object*)objectP, iTriangle, (WeldatixMaxwell20Native.Material*)matP);
	}

	/// <summary>
	/// Copies the string pn returns into the caller's buffer with strcpy, so the buffer must hold
	/// the name plus its terminator.
	/// </summary>
	unsafe internal static void Object_getName(void* objectP, sbyte* name)
	{
		sbyte* objectName = pn((WeldatixMaxwell20Native.Object*)objectP);
		strcpy(name, objectName);
	}

	/// <summary>
	/// The buffer parameter is called name, but it receives the uuid. Its size must cover the uuid
	/// string plus the terminator.
	/// </summary>
	unsafe internal static void Object_getUuid(void* objectP, sbyte* name)
	{
		sbyte* uuid = ObjectGetUuidImpl((WeldatixMaxwell20Native.Object*)objectP);
		strcpy(name, uuid);
	}

	unsafe internal static void* Object_getMaterial(void* objectP)
	{
		return pp((WeldatixMaxwell20Native.Object*)objectP);
	}

	/// <summary>
	/// pr fills the caller's float array, which must already be large enough.
	/// </summary>
	unsafe internal static void Object_getVertexesBuffer(void* objectP, float* arr)
	{
		pr((WeldatixMaxwell20Native.Object*)objectP, arr);
	}

	unsafe internal static void Object_getBuffer(byte* arr)
	{
	}

	/// <summary>
	/// ps fills the caller's uint array with face vertex data.
	/// </summary>
	unsafe internal static void Object_getFaceVertexBuffer(void* objectP, uint* arr)
	{
		ps((WeldatixMaxwell20Native.Object*)objectP, arr);
	}

	/// <summary>
	/// Fills arr with three normal indexes per triangle, taking the triangle count from
	/// Object_getNumTriangles. A count of 0 or less leaves arr untouched. ObjectGetTriangle's
	/// status is not checked.
	/// </summary>
	unsafe internal static void Object_getFaceNormalBuffer(void* objectP, uint* arr)
	{
		int count = Object_getNumTriangles(objectP);
		// Scratch targets for the three vertex indexes, which ObjectGetTriangle fills on each pass
		// and this method does not return.
		uint v1, v2, v3;
		for (int i = 0; i < count; i++)
		{
			// Triangle i writes its normals at arr[3i] to arr[3i+2]. With two triangles, triangle
			// 1 fills arr[3], arr[4] and arr[5], so arr needs six uints. The handle is read
			// straight from the object's first field rather than through an Impl method.
			ObjectGetTriangle(*(Cmaxwell.Cobject**)objectP, (uint)i, &v1, &v2, &v3, arr + i * 3, arr + i * 3 + 1, arr + i * 3 + 2);
		}
	}

	unsafe internal static void Object_createChannelsUVW(void* objectP, uint nChannelsUVW)
	{
	}

	/// <summary>
	/// Returns pv's int result to the caller.
	/// </summary>
	unsafe internal static int Object_addChannelUVW(void* objectP)
	{
		return pv((WeldatixMaxwell20Native.Object*)objectP);
	}

	/// <summary>
	/// Forwards to ObjectSetTriangleUVWImpl, where the int indexes become uint.
	/// </summary>
	unsafe internal static bool Object_setTriangleUVW(void* objectP, int iTriangle, int iChannel, float u1, float v1, float w1, float u2, float v2, float w2, float u3, float v3, float w3)
	{
		return ObjectSetTriangleUVWImpl((WeldatixMaxwell20Native.Object*)objectP, iTriangle, iChannel, u1, v1, w1, u2, v2, w2, u3, v3, w3);
	}

	unsafe internal static bool Object_isMesh(void* objectP)
	{
		return px((WeldatixMaxwell20Native.Object*)objectP);
	}

	unsafe internal static bool Object_isInstance(void* objectP)
	{
		return py((WeldatixMaxwell20Native.Object*)objectP);
	}

	unsafe internal static void* Object_getInstanced(void* objectP)
	{
		return pz((WeldatixMaxwell20Native.Object*)objectP);
	}

	unsafe internal static int Object_getNumVertexes(void* objectP)
	{
		return qa((WeldatixMaxwell20Native.Object*)objectP);
	}

	/// <summary>
	/// Object_getFaceNormalBuffer uses this value as its loop bound.
	/// </summary>
	unsafe internal static int Object_getNumTriangles(void* objectP)
	{
		return qb((WeldatixMaxwell20Native.Object*)objectP);
	}

	unsafe internal static int Object_getNumNormals(void* objectP)
	{
		return qc((WeldatixMaxwell20Native.Object*)objectP);
	}

	unsafe internal static int Object_getNumPositionsPerVertex(void* objectP)
	{
		return qd((WeldatixMaxwell20Native.Object*)objectP);
	}

	unsafe internal static int Object_getNumChannelsUVW(void* objectP)
	{
		return qe((WeldatixMaxwell20Native.Object*)objectP);
	}

	/// <summary>
	/// Each of the eight float pointers receives one point or axis: four for the base and four for
	/// the pivot.
	/// </summary>
	unsafe internal static bool Object_getBaseAndPivot(void* objectP, float* base_origin, float* base_xAxis, float* base_yAxis, float* base_zAxis, float* pivot_origin, float* pivot_xAxis, float* pivot_yAxis, float* pivot_zAxis)
	{
		return qk((WeldatixMaxwell20Native.Object*)objectP, base_origin, base_xAxis, base_yAxis, base_zAxis, pivot_origin, pivot_xAxis, pivot_yAxis, pivot_zAxis);
	}

	unsafe internal static void* Object_getParent(void* objectP)
	{
		return qf((WeldatixMaxwell20Native.Object*)objectP);
	}

	unsafe internal static void Object_getCaustics(void* objectP, bool* doDirectCausticsReflection, bool* doDirectCausticsRefraction, bool* doIndirectCausticsReflection, bool* doIndirectCausticsRefraction)
	{
	}

	/// <summary>
	/// The position, rotation and scale getters and setters each pass one float vector through to
	/// their own helper.
	/// </summary>
	unsafe internal static bool Object_getPosition(void* objectP, float* vector)
	{
		return qh((WeldatixMaxwell20Native.Object*)objectP, vector);
	}

	unsafe internal static bool Object_getRotation(void* objectP, float* vector)
	{
		return qi((WeldatixMaxwell20Native.Object*)objectP, vector);
	}

	unsafe internal static bool Object_getScale(void* objectP, float* vector)
	{
		return qj((WeldatixMaxwell20Native.Object*)objectP, vector);
	}

	unsafe internal static bool Object_getPivotPosition(void* objectP, float* vector)
	{
		return qp((WeldatixMaxwell20Native.Object*)objectP, vector);
	}

	unsafe internal static bool Object_getPivotRotation(void* objectP, float* vector)
	{
		return qq((WeldatixMaxwell20Native.Object*)objectP, vector);
	}

	unsafe internal static bool Object_setPosition(void* objectP, float* vector)
	{
		return qm((WeldatixMaxwell20Native.Object*)objectP, vector);
	}

	unsafe internal static bool Object_setRotation(void* objectP, float* vector)
	{
		return qn((WeldatixMaxwell20Native.Object*)objectP, vector);
	}

	unsafe internal static bool Object_setScale(void* objectP, float* vector)
	{
		return qo((WeldatixMaxwell20Native.Object*)objectP, vector);
	}

	/// <summary>
	/// Mirrors Object_getBaseAndPivot, with the same eight pointers going to ql as inputs.
	/// </summary>
	unsafe internal static bool Object_setBaseAndPivot(void* objectP, float* base_origin, float* base_xAxis, float* base_yAxis, float* base_zAxis, float* pivot_origin, float* pivot_xAxis, float* pivot_yAxis, float* pivot_zAxis)
	{
		return ql((WeldatixMaxwell20Native.Object*)objectP, base_origin, base_xAxis, base_yAxis, base_zAxis, pivot_origin, pivot_xAxis, pivot_yAxis, pivot_zAxis);
	}

	/// <summary>
	/// This and the next four setters forward to the matching Impl method, where only status 1
	/// means success.
	/// </summary>
	unsafe internal static bool Object_setHide(void* objectP, bool hide)
	{
		return ObjectSetHideImpl((WeldatixMaxwell20Native.Object*)objectP, hide);
	}

	unsafe internal static bool Object_setHideToCamera(void* objectP, bool hide)
	{
		return ObjectSetHideToCameraImpl((WeldatixMaxwell20Native.Object*)objectP, hide);
	}

	unsafe internal static bool Object_setHideToReflectionsRefractions(void* objectP, bool hide)
	{
		return ObjectSetHideToReflectionsRefractionsImpl((WeldatixMaxwell20Native.Object*)objectP, hide);
	}

	unsafe internal static bool Object_setHideToGI(void* objectP, bool hide)
	{
		return ObjectSetHideToGIImpl((WeldatixMaxwell20Native.Object*)objectP, hide);
	}

	unsafe internal static bool Object_excludeOfCutPlanes(void* objectP, bool exclude)
	{
		return ObjectExcludeOfCutPlanesImpl((WeldatixMaxwell20Native.Object*)objectP, exclude);
	}

	/// <summary>
	/// qw receives the three colour bytes; the method returns true no matter what qw did.
	/// </summary>
	unsafe internal static bool Object_setColorId(void* objectP, byte R, byte G, byte B)
	{
		qw((WeldatixMaxwell20Native.Object*)objectP, R, G, B);
		return true;
	}

	/// <summary>
	/// Success is any nonzero status, through ObjectSetUuidImpl.
	/// </summary>
	unsafe internal static bool Object_setUuid(void* objectP, sbyte* uuid)
	{
		return ObjectSetUuidImpl((WeldatixMaxwell20Native.Object*)objectP, uuid);
	}

	/// <summary>
	/// Null is skipped; otherwise MaterialDelete runs with flags 1.
	/// </summary>
	unsafe internal static void Material_destruct(void* materialP)
	{
		WeldatixMaxwell20Native.Material* material = (WeldatixMaxwell20Native.Material*)materialP;
		if (material != null)
		{
			MaterialDelete(material, 1u);
		}
	}

	/// <summary>
	/// Releases the held material handle before the optional free of the wrapper block.
	/// </summary>
	unsafe internal static void* MaterialDelete(WeldatixMaxwell20Native.Material* material, uint flags)
	{
		MaterialRelease(material);
		if ((flags & 1u) != 0u)
		{
			delete(material);
		}
		return material;
	}

	/// <summary>
	/// Returns rm's result untyped; the copy is a separate wrapper that needs its own
	/// Material_destruct.
	/// </summary>
	unsafe internal static void* Material_createCopy(void* materialP)
	{
		return rm((WeldatixMaxwell20Native.Material*)materialP);
	}

	/// <summary>
	/// Goes through the native MaterialFree, which is separate from the delete-based teardown in
	/// Material_destruct.
	/// </summary>
	unsafe internal static bool Material_free(void* materialP)
	{
		return MaterialFreeImpl((WeldatixMaxwell20Native.Material*)materialP);
	}

	/// <summary>
	/// Returns the native name pointer without copying it.
	/// </summary>
	unsafe internal static sbyte* Material_getName(void* materialP)
	{
		return MaterialGetNameImpl((WeldatixMaxwell20Native.Material*)materialP);
	}

	unsafe internal static sbyte* Material_getFileName(void* materialP)
	{
		return MaterialGetFileNameImpl((WeldatixMaxwell20Native.Material*)materialP);
	}

	unsafe internal static bool Material_forceToWriteIntoScene(void* materialP)
	{
		return MaterialForceToWriteIntoSceneImpl((WeldatixMaxwell20Native.Material*)materialP);
	}

	unsafe internal static bool Material_isEmpty(void* materialP)
	{
		return rr((WeldatixMaxwell20Native.Material*)materialP);
	}

	unsafe internal static bool Material_setEmpty(void* materialP)
	{
		return MaterialSetEmptyImpl((WeldatixMaxwell20Native.Material*)materialP);
	}

	/// <summary>
	/// sh receives the three colour bytes; the method returns true regardless.
	/// </summary>
	unsafe internal static bool Material_setColorId(void* materialP, byte R, byte G, byte B)
	{
		sh((WeldatixMaxwell20Native.Material*)materialP, R, G, B);
		return true;
	}

	unsafe internal static bool Material_belongToScene(void* materialP)
	{
		return rt((WeldatixMaxwell20Native.Material*)materialP);
	}

	/// <summary>
	/// The setters for dispersion, matte and matte shadow return nothing. Their getters read back
	/// through rv, rx and rz.
	/// </summary>
	unsafe internal static void Material_setDispersion(void* materialP, bool @set)
	{
		MaterialSetDispersionImpl((WeldatixMaxwell20Native.Material*)materialP, @set);
	}

	unsafe internal static bool Material_getDispersion(void* materialP)
	{
		return rv((WeldatixMaxwell20Native.Material*)materialP);
	}

	unsafe internal static void Material_setMatte(void* materialP, bool enabled)
	{
		MaterialSetMatteImpl((WeldatixMaxwell20Native.Material*)materialP, enabled);
	}

	unsafe internal static bool Material_getMatte(void* materialP)
	{
		return rx((WeldatixMaxwell20Native.Material*)materialP);
	}

	unsafe internal static void Material_setMatteShadow(void* materialP, bool enabled)
	{
		MaterialSetMatteShadowImpl((WeldatixMaxwell20Native.Material*)materialP, enabled);
	}

	unsafe internal static bool Material_getMatteShadow(void* materialP)
	{
		return rz((WeldatixMaxwell20Native.Material*)materialP);
	}

	unsafe internal static void* Material_addLayer(void* materialP)
	{
		return sa((WeldatixMaxwell20Native.Material*)materialP);
	}

	/// <summary>
	/// The uint index is cast to int, so values above int.MaxValue become negative: 2147483648
	/// arrives as -2147483648.
	/// </summary>
	unsafe internal static void* Material_getLayer(void* materialP, uint index)
	{
		return sc((WeldatixMaxwell20Native.Material*)materialP, (int)index);
	}

	unsafe internal static bool Material_freeLayer(void* materialP, uint index)
	{
		return true;
	}

	unsafe internal static int Material_getNumLayer(void* materialP)
	{
		return sb((WeldatixMaxwell20Native.Material*)materialP);
	}

	/// <summary>
	/// The int index is cast to uint, so -1 reaches the native call as 4294967295.
	/// </summary>
	unsafe internal static void Material_setLayerDisplacement(void* materialP, int index)
	{
		MaterialSetLayerDisplacementImpl((WeldatixMaxwell20Native.Material*)materialP, (uint)index);
	}

	/// <summary>
	/// Whatever se returns is cast to int before being handed back.
	/// </summary>
	unsafe internal static int Material_getLayerDisplacement(void* materialP)
	{
		return (int)se((WeldatixMaxwell20Native.Material*)materialP);
	}

	unsafe internal static void Material_setValues(void* materialP, byte* values)
	{
		sk((WeldatixMaxwell20Native.Material*)materialP, values);
	}

	/// <summary>
	/// Null is skipped; otherwise MaterialEmitterDelete runs with flags 1.
	/// </summary>
	unsafe internal static void MaterialEmitter_destruct(void* materialEmitterP)
	{
		WeldatixMaxwell20Native.MaterialEmitter* emitter = (WeldatixMaxwell20Native.MaterialEmitter*)materialEmitterP;
		if (emitter != null)
		{
			MaterialEmitterDelete(emitter, 1u);
		}
	}

	/// <summary>
	/// Releases the held emitter handle, then frees the wrapper block only when bit 0 of flags is
	/// set.
	/// </summary>
	unsafe internal static void* MaterialEmitterDelete(WeldatixMaxwell20Native.MaterialEmitter* emitter, uint flags)
	{
		MaterialEmitterRelease(emitter);
		if ((flags & 1u) != 0u)
		{
			delete(emitter);
		}
		return emitter;
	}

	unsafe internal static void MaterialEmitter_setValues(void* materialEmitterP, byte* values)
	{
		nn((WeldatixMaxwell20Native.MaterialEmitter*)materialEmitterP, values);
	}

	/// <summary>
	/// Null is skipped; otherwise MaterialLayerDelete runs with flags 1.
	/// </summary>
	unsafe internal static void MaterialLayer_destruct(void* materialLayerP)
	{
		WeldatixMaxwell20Native.MaterialLayer* layer = (WeldatixMaxwell20Native.MaterialLayer*)materialLayerP;
		if (layer != null)
		{
			MaterialLayerDelete(layer, 1u);
		}
	}

	/// <summary>
	/// Releases before freeing, because MaterialLayerRelease reads the handle from the wrapper.
	/// </summary>
	unsafe internal static void* MaterialLayerDelete(WeldatixMaxwell20Native.MaterialLayer* layer, uint flags)
	{
		MaterialLayerRelease(layer);
		if ((flags & 1u) != 0u)
		{
			delete(layer);
		}
		return layer;
	}

	/// <summary>
	/// Forwards to MaterialLayerGetValuesImpl with the caller's buffer.
	/// </summary>
	unsafe internal static void MaterialLayer_getValues(void* materialLayerP, byte* values)
	{
		MaterialLayerGetValuesImpl((WeldatixMaxwell20Native.MaterialLayer*)materialLayerP, values);
	}

	unsafe internal static void MaterialLayer_setValues(void* materialLayerP, byte* values)
	{
		st((WeldatixMaxwell20Native.MaterialLayer*)materialLayerP, values);
	}

	unsafe internal static void* MaterialLayer_createEmitter(void* materialLayerP)
	{
		return tb((WeldatixMaxwell20Native.MaterialLayer*)materialLayerP);
	}

	unsafe internal static void* MaterialLayer_getEmitter(void* materialLayerP)
	{
		return tc((WeldatixMaxwell20Native.MaterialLayer*)materialLayerP);
	}

	/// <summary>
	/// The bool from MaterialLayerFreeEmitterImpl is discarded, so the caller learns nothing about
	/// success.
	/// </summary>
	unsafe internal static void MaterialLayer_freeEmitter(void* materialLayerP)
	{
		MaterialLayerFreeEmitterImpl((WeldatixMaxwell20Native.MaterialLayer*)materialLayerP);
	}

	unsafe internal static void* MaterialLayer_addBSDF(void* materialLayerP)
	{
		return sy((WeldatixMaxwell20Native.MaterialLayer*)materialLayerP);
	}

	unsafe internal static int MaterialLayer_getNumBSDFs(void* materialLayerP)
	{
		return sz((WeldatixMaxwell20Native.MaterialLayer*)materialLayerP);
	}

	unsafe internal static void* MaterialLayer_getBSDF(void* materialLayerP, int index)
	{
		return ta((WeldatixMaxwell20Native.MaterialLayer*)materialLayerP, index);
	}

	/// <summary>
	/// Unlike the other destruct methods, it has no null check and passes flags 0, so tm runs but
	/// the wrapper block itself is not passed to delete.
	/// </summary>
	unsafe internal static void Maxwell_destruct(void* maxwellP)
	{
		MaxwellDelete((WeldatixMaxwell20Native.Maxwell*)maxwellP, 0u);
	}

	/// <summary>
	/// tm runs on the wrapper first; the wrapper block is deleted only when bit 0 of flags is set.
	/// </summary>
	unsafe internal static void* MaxwellDelete(WeldatixMaxwell20Native.Maxwell* maxwell, uint flags)
	{
		tm(maxwell);
		if ((flags & 1u) != 0u)
		{
			delete(maxwell);
		}
		return maxwell;
	}

	unsafe internal static bool haveError(void* maxwellP)
	{
		return tp((WeldatixMaxwell20Native.Maxwell*)maxwellP);
	}

	unsafe internal static void clearError(void* maxwellP)
	{
		tq((WeldatixMaxwell20Native.Maxwell*)maxwellP);
	}

	/// <summary>
	/// The buffer parameter is called ver, but it is the destination tr writes the error
	/// description into.
	/// </summary>
	unsafe internal static void errorDesc(void* maxwellP, sbyte* ver)
	{
		tr((WeldatixMaxwell20Native.Maxwell*)maxwellP, ver);
	}

	/// <summary>
	/// The maxwell pointer travels along, but the version comes from the scene-independent
	/// GetEngineVersion.
	/// </summary>
	unsafe internal static void get_EngineVersion(void* maxwellP, sbyte* ver)
	{
		MaxwellGetEngineVersionImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, ver);
	}

	unsafe internal static float get_MxsVersion(void* maxwellP)
	{
		return MaxwellGetMxsVersionImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP);
	}

	unsafe internal static bool isTextureExtensionSupported(void* maxwellP, sbyte* pExtension)
	{
		return MaxwellIsTextureExtensionSupportedImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, pExtension);
	}

	unsafe internal static void freeGeometry(void* maxwellP)
	{
		MaxwellFreeGeometryImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP);
	}

	unsafe internal static void freeScene(void* maxwellP)
	{
		MaxwellFreeSceneImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP);
	}

	unsafe internal static bool readParticlesFromDisk(void* maxwellP, sbyte* pName)
	{
		return MaxwellReadParticlesImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, pName);
	}

	/// <summary>
	/// Each array comes with its element count, and all of them, together with the faceNormals
	/// flag, are handed to tz.
	/// </summary>
	unsafe internal static void* createMesh(void* maxwellP, sbyte* objectName, float* vertexList, int vertexList_length, float* normalList, int normalList_length, int* triList, int triList_length, int* triNormalList, int triNormalList_length, bool faceNormals)
	{
		return tz((WeldatixMaxwell20Native.Maxwell*)maxwellP, objectName, vertexList, vertexList_length, normalList, normalList_length, triList, triList_length, triNormalList, triNormalList_length, faceNormals);
	}

	/// <summary>
	/// The base object stays an untyped pointer, while the origin and three axes are double arrays
	/// handed to ua.
	/// </summary>
	unsafe internal static void* createMeshInstance(void* maxwellP, void* objectBaseP, sbyte* objectName, double* _origin, double* _xAxis, double* _yAxis, double* _zAxis)
	{
		return ua((WeldatixMaxwell20Native.Maxwell*)maxwellP, objectBaseP, objectName, _origin, _xAxis, _yAxis, _zAxis);
	}

	unsafe internal static void setResolution(void* maxwellP, uint xRes, uint yRes)
	{
	}

	/// <summary>
	/// nSteps is cast from int to uint, so -1 becomes 4294967295 before uc sees it.
	/// </summary>
	unsafe internal static void* addCamera(void* maxwellP, sbyte* pName, int nSteps, double shutter, double filmWidth, double filmHeight, double iso, sbyte* pDiaphragmType, double angle, uint nBlades, uint fps, uint xRes, uint yRes, double pixelAspect)
	{
		return uc((WeldatixMaxwell20Native.Maxwell*)maxwellP, pName, (uint)nSteps, shutter, filmWidth, filmHeight, iso, pDiaphragmType, angle, nBlades, fps, xRes, yRes, pixelAspect);
	}

	unsafe internal static void* getActiveCamera(void* maxwellP)
	{
		return MaxwellGetActiveCameraImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP);
	}

	unsafe internal static int getNumCameras(void* maxwellP)
	{
		return ve((WeldatixMaxwell20Native.Maxwell*)maxwellP);
	}

	/// <summary>
	/// Returns vh's result for the given index as an untyped pointer.
	/// </summary>
	unsafe internal static void* getCamera(void* maxwellP, int idx)
	{
		return vh((WeldatixMaxwell20Native.Maxwell*)maxwellP, idx);
	}

	/// <summary>
	/// Forwards the geometry unchanged to ue, including the signed sm and the unsigned dayOfYear.
	/// </summary>
	unsafe internal static bool setPhysicalSkyGeometry(void* maxwellP, double longitude, double latitude, int sm, uint dayOfYear, double timeOfDay, double basisRotation)
	{
		return ue((WeldatixMaxwell20Native.Maxwell*)maxwellP, longitude, latitude, sm, dayOfYear, timeOfDay, basisRotation);
	}

	unsafe internal static bool setPhysicalSkySunAngles(void* maxwellP, double zenith, double azimuth)
	{
		return MaxwellSetSunAnglesImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, zenith, azimuth);
	}

	unsafe internal static bool setPhysicalSkySunDirection(void* maxwellP, float* direction)
	{
		return ug((WeldatixMaxwell20Native.Maxwell*)maxwellP, direction);
	}

	unsafe internal static bool getPhysicalSkySunDirection(void* maxwellP, float* direction)
	{
		return uh((WeldatixMaxwell20Native.Maxwell*)maxwellP, direction);
	}

	unsafe internal static bool getPhysicalSkySunAngles(void* maxwellP, double* zenith, double* azimuth)
	{
		return MaxwellGetSunAnglesImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, zenith, azimuth);
	}

	unsafe internal static bool getSkyColor(void* maxwellP, byte* hdrRgb, byte* ldrRgb, float* direction)
	{
		return uj((WeldatixMaxwell20Native.Maxwell*)maxwellP, hdrRgb, ldrRgb, direction);
	}

	/// <summary>
	/// Turns the bool into the byte 1 or 0 that the native SceneSetPhysicalSkySun expects.
	/// </summary>
	unsafe internal static bool setPhysicalSkySun(void* maxwellP, bool sunActive, double sunTemperature, double sunPowerScaleFactor)
	{
		return MaxwellSetPhysicalSkySunImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, sunActive ? ((byte)1) : ((byte)0), sunTemperature, sunPowerScaleFactor);
	}

	unsafe internal static bool setPhysicalSkyAtmosphere(void* maxwellP, double intensity, double ozone, double water, double angstromTurbidity, double wavelengthTurbidity, double aerosolAlbedo, double asymmetryFactor, double planetReflectance)
	{
		return MaxwellSetPhysicalSkyAtmosphereImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, intensity, ozone, water, angstromTurbidity, wavelengthTurbidity, aerosolAlbedo, asymmetryFactor, planetReflectance);
	}

	/// <summary>
	/// The colour comes as raw bytes and goes to um with the radiance scalar and useSun flag.
	/// </summary>
	unsafe internal static bool setSkyConstant(void* maxwellP, byte* color, double radianceScalar, bool useSun)
	{
		return um((WeldatixMaxwell20Native.Maxwell*)maxwellP, color, radianceScalar, useSun);
	}

	unsafe internal static bool setActiveSky(void* maxwellP, sbyte* pActiveSky)
	{
		return MaxwellSetActiveSkyImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, pActiveSky);
	}

	unsafe internal static bool enableEnvironment(void* maxwellP, bool enable)
	{
		return MaxwellEnableEnvironmentImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, enable);
	}

	unsafe internal static bool isEnvironmentEnabled(void* maxwellP)
	{
		return uq((WeldatixMaxwell20Native.Maxwell*)maxwellP);
	}

	/// <summary>
	/// Through MaxwellSetEnvironmentLayerImpl, this always returns true.
	/// </summary>
	unsafe internal static bool setEnvironmentLayer(void* maxwellP, sbyte* pLayerName, sbyte* pBitmapFileName, bool useSkyActive, bool sphericalMapping, bool interpolate, double intensity, double uTile, double vTile, double uTileOffset, double vTileOffset)
	{
		return MaxwellSetEnvironmentLayerImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, pLayerName, pBitmapFileName, useSkyActive, sphericalMapping, interpolate, intensity, uTile, vTile, uTileOffset, vTileOffset);
	}

	unsafe internal static void* readMaterial(void* maxwellP, sbyte* pFileName)
	{
		return ut((WeldatixMaxwell20Native.Maxwell*)maxwellP, pFileName);
	}

	unsafe internal static void* createMaterial(void* maxwellP, sbyte* pMaterialName, bool addToScene)
	{
		return uu((WeldatixMaxwell20Native.Maxwell*)maxwellP, pMaterialName, addToScene);
	}

	unsafe internal static void* getMaterial(void* maxwellP, sbyte* pMaterialName)
	{
		return uv((WeldatixMaxwell20Native.Maxwell*)maxwellP, pMaterialName);
	}

	/// <summary>
	/// Registers the native material handle, read from the wrapper's first field, through uw,
	/// ignores uw's result and returns the same wrapper pointer it was given.
	/// </summary>
	unsafe internal static void* addMaterial(void* maxwellP, void* materialPtr)
	{
		uw((WeldatixMaxwell20Native.Maxwell*)maxwellP, *(Cmaxwell.Cmaterial**)materialPtr);
		return materialPtr;
	}

	/// <summary>
	/// The string form goes through SceneSetRenderParameter and always returns true. The bool,
	/// double and int forms below each pass their typed value to ux instead.
	/// </summary>
	unsafe internal static bool setRenderParameter_s(void* maxwellP, sbyte* paramenterName, sbyte* val)
	{
		return MaxwellSetRenderParameterImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, paramenterName, val);
	}

	unsafe internal static bool setRenderParameter_b(void* maxwellP, sbyte* paramenterName, bool val)
	{
		return ux((WeldatixMaxwell20Native.Maxwell*)maxwellP, paramenterName, val);
	}

	unsafe internal static bool setRenderParameter_d(void* maxwellP, sbyte* paramenterName, double val)
	{
		return ux((WeldatixMaxwell20Native.Maxwell*)maxwellP, paramenterName, val);
	}

	unsafe internal static bool setRenderParameter_i(void* maxwellP, sbyte* paramenterName, int val)
	{
		return ux((WeldatixMaxwell20Native.Maxwell*)maxwellP, paramenterName, val);
	}

	unsafe internal static bool writeMXS(void* maxwellP, sbyte* path)
	{
		return MaxwellWriteMxsImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, path);
	}

	unsafe internal static bool setToneMapping(void* maxwellP, double monitorGamma, double burn)
	{
		return MaxwellSetToneMappingImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, monitorGamma, burn);
	}

	unsafe internal static bool getToneMapping(void* maxwellP, double* monitorGamma, double* burn)
	{
		return MaxwellGetToneMappingImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP, monitorGamma, burn);
	}

	/// <summary>
	/// Hands the path and thread count to uy and returns nothing, so the caller has to rely on the
	/// error methods to learn the outcome.
	/// </summary>
	unsafe internal static void readMXS(void* maxwellP, sbyte* path, int threadsNumber)
	{
		uy((WeldatixMaxwell20Native.Maxwell*)maxwellP, path, threadsNumber);
	}

	/// <summary>
	/// getNumObjects and getNumClusters return the int counts from vd and vf.
	/// </summary>
	unsafe internal static int getNumObjects(void* maxwellP)
	{
		return vd((WeldatixMaxwell20Native.Maxwell*)maxwellP);
	}

	unsafe internal static int getNumClusters(void* maxwellP)
	{
		return vf((WeldatixMaxwell20Native.Maxwell*)maxwellP);
	}

	unsafe internal static void* getLayer(void* maxwellP, int idx)
	{
		return vg((WeldatixMaxwell20Native.Maxwell*)maxwellP, idx);
	}

	/// <summary>
	/// Goes through MaxwellClearImpl, which frees geometry before scene.
	/// </summary>
	unsafe internal static void clear(void* maxwellP)
	{
		MaxwellClearImpl((WeldatixMaxwell20Native.Maxwell*)maxwellP);
	}

	/// <summary>
	/// The three colour components come back through separate byte pointers filled by vi.
	/// </summary>
	unsafe internal static bool getCorrelatedColorTemperature(void* maxwellP, double temperature, byte* R, byte* G, byte* B)
	{
		return vi((WeldatixMaxwell20Native.Maxwell*)maxwellP, temperature, R, G, B);
	}
}
