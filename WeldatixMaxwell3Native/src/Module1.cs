/*
 * Exposes native scene objects (coatings, cameras, objects, materials, emitters, layers and BSDFs)
 * through static functions that take untyped pointers, cast each one to its typed wrapper, and
 * forward the call and its arguments to a helper. Each function returns that helper's result,
 * either as is or lightly converted. Nothing is kept between calls: the caller supplies every
 * object pointer, and each call acts only on the object it is given. Boolean results and flags
 * cross the boundary as single bytes. Each *_destruct function tears an object down and frees it,
 * so it must be the last call made with that pointer, and strings come back either copied into a
 * caller buffer or as a raw pointer.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    internal static unsafe void vn(void* bsdfP, byte* values)
    {
    }

    /// <summary>
    /// Reinterprets the opaque handle as a Bsdf pointer and hands the raw value block to nu. The
    /// layout of values is whatever nu reads, and nothing here checks the handle for null or the
    /// block for length.
    /// </summary>
    internal static unsafe void Bsdf_setValues(void* bsdfP, byte* values)
    {
        var ptr1 = (WeldatixMaxwell3Native.Bsdf*)(void*)bsdfP;
        nu(ptr1, values);
    }

    /// <summary>
    /// Frees a coating. A null handle does nothing; otherwise vo tears the coating down and deletes
    /// it, because the flag 1 has its low bit set. Afterwards the handle is dangling, so calling
    /// this twice on the same handle would delete the same memory twice.
    /// </summary>
    internal static unsafe void Coating_destruct(void* coatingP)
    {
        WeldatixMaxwell3Native.Coating* ptr2;
        void* local1;
        var ptr1 = (WeldatixMaxwell3Native.Coating*)(void*)coatingP;
        ptr2 = ptr1;
        if (ptr2 != null)
            local1 = vo(ptr2, 1U);
        else
            local1 = null;
    }

    /// <summary>
    /// Runs ny on the coating, then deletes it only when bit 0 of t is set. With t = 1, 1 &amp; 1 =
    /// 1 and the storage is freed; with t = 0 the result is 0, so the object is torn down but its
    /// storage is kept. The same address is returned in both cases, and after a delete it no longer
    /// points at live memory.
    /// </summary>
    internal static unsafe void* vo(WeldatixMaxwell3Native.Coating* d, uint t)
    {
        // Teardown has to run before delete, because in the reverse order ny would act on freed
        // memory.
        ny(d);
        if (((int)t & 1) > 0)
            delete(d);
        return (void*)d;
    }

    /// <summary>
    /// Returns nz's pointer widened to void*. No copy is made and no ownership changes hands here.
    /// </summary>
    internal static unsafe void* Coating_getReflectance(void* coatingP)
    {
        void* result;
        var ptr1 = (WeldatixMaxwell3Native.Coating*)(void*)coatingP;
        result = (void*)nz(ptr1);
        return result;
    }

    internal static unsafe void Coating_getValues(byte* values)
    {
    }

    /// <summary>
    /// Same shape as Bsdf_setValues: the coating handle is cast without a check and the value block
    /// goes to ob as is.
    /// </summary>
    internal static unsafe void Coating_setValues(void* coatingP, byte* values)
    {
        var ptr1 = (WeldatixMaxwell3Native.Coating*)(void*)coatingP;
        ob(ptr1, values);
    }

    /// <summary>
    /// Same null-guarded teardown as Coating_destruct, routed through vp with the delete flag set.
    /// </summary>
    internal static unsafe void Camera_destruct(void* cameraP)
    {
        WeldatixMaxwell3Native.Camera* ptr2;
        void* local1;
        var ptr1 = (WeldatixMaxwell3Native.Camera*)(void*)cameraP;
        ptr2 = ptr1;
        if (ptr2 != null)
            local1 = vp(ptr2, 1U);
        else
            local1 = null;
    }

    /// <summary>
    /// Calls ot and then deletes the camera only when bit 0 of t is set. Camera_destruct always
    /// passes 1, so the camera is always freed on that path.
    /// </summary>
    internal static unsafe void* vp(WeldatixMaxwell3Native.Camera* d, uint t)
    {
        ot(d);
        if (((int)t & 1) > 0)
            delete(d);
        return (void*)d;
    }

    /// <summary>
    /// Forwards one step's camera settings to ou. origin, focalPoint and up are raw float pointers
    /// passed through untouched, so their length is whatever ou reads. Under the U1 marshalling,
    /// both the correction flag and the result cross as one byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Camera_setStep(void* cameraP, uint iStep, float* origin, float* focalPoint, float* up, double focalLength, double fStop, [MarshalAs(UnmanagedType.U1)] bool focalLengthNeedCorrection)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Camera*)(void*)cameraP;
        result = ou(ptr1, iStep, origin, focalPoint, up, focalLength, fStop, focalLengthNeedCorrection);
        return result;
    }

    /// <summary>
    /// Mirrors Camera_setStep, except that focalLength and fStop are passed by pointer rather than
    /// by value. All five pointers reach ov unchanged and with no null check.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Camera_getStep(void* cameraP, uint iStep, float* origin, float* focalPoint, float* up, double* focalLength, double* fStop)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Camera*)(void*)cameraP;
        result = ov(ptr1, iStep, origin, focalPoint, up, focalLength, fStop);
        return result;
    }

    /// <summary>
    /// Passes the orthographic values for step iStep to ow with no range checks and returns ow's
    /// success flag as a single byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Camera_setOrthoValues(void* cameraP, uint iStep, double orthoX, double orthoY, double orthoZoom, double focalLength, double fStop)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Camera*)(void*)cameraP;
        result = ow(ptr1, iStep, orthoX, orthoY, orthoZoom, focalLength, fStop);
        return result;
    }

    /// <summary>
    /// Hands fourteen caller-supplied locations straight to ox. name and pDiaphragmType are
    /// character buffers whose size nothing here checks, and no pointer is tested for null before
    /// the call.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Camera_getValues(void* cameraP, uint* nSteps, sbyte* name, double* shutter, double* filmWidth, double* filmHeight, double* iso, sbyte* pDiaphragmType, double* angle, uint* nBlades, uint* fps, uint* xRes, uint* yRes, double* pixelAspect, uint* projectionType)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Camera*)(void*)cameraP;
        result = ox(ptr1, nSteps, name, shutter, filmWidth, filmHeight, iso, pDiaphragmType, angle, nBlades, fps, xRes, yRes, pixelAspect, projectionType);
        return result;
    }

    /// <summary>
    /// Reports oy's result for the camera. No other camera state is touched here.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Camera_setActive(void* cameraP)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Camera*)(void*)cameraP;
        result = oy(ptr1);
        return result;
    }

    /// <summary>
    /// The corner coordinates and the region type string reach oz exactly as given. Nothing here
    /// checks that x1 is at most x2 or that y1 is at most y2.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Camera_setScreenRegion(void* cameraP, uint x1, uint y1, uint x2, uint y2, sbyte* pType)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Camera*)(void*)cameraP;
        result = oz(ptr1, x1, y1, x2, y2, pType);
        return result;
    }

    /// <summary>
    /// Forwards both shift values to pa unchanged and returns its flag.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Camera_setShiftLens(void* cameraP, double xShift, double yShift)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Camera*)(void*)cameraP;
        result = pa(ptr1, xShift, yShift);
        return result;
    }

    /// <summary>
    /// Null-guarded teardown for objects, through vq with the delete flag set. As with the other
    /// destruct functions, the handle must not be used afterwards.
    /// </summary>
    internal static unsafe void Object_destruct(void* objectP)
    {
        WeldatixMaxwell3Native.Object* ptr2;
        void* local1;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        ptr2 = ptr1;
        if (ptr2 != null)
            local1 = vq(ptr2, 1U);
        else
            local1 = null;
    }

    /// <summary>
    /// Calls pd, then deletes the object only when bit 0 of t is set. For example, t = 1 frees it
    /// and t = 2 does not, because 2 &amp; 1 = 0.
    /// </summary>
    internal static unsafe void* vq(WeldatixMaxwell3Native.Object* d, uint t)
    {
        pd(d);
        if (((int)t & 1) > 0)
            delete(d);
        return (void*)d;
    }

    /// <summary>
    /// Returns pe's pointer as an untyped handle, with no copy made here.
    /// </summary>
    internal static unsafe void* Object_getMaxwellClassPtr(void* objectP)
    {
        void* result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = (void*)pe(ptr1);
        return result;
    }

    /// <summary>
    /// The material handle is cast to a Material pointer without any type or null check. A handle
    /// of another wrapper type would therefore be passed to pg unnoticed.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_setMaterial(void* objectP, void* matP)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        var ptr2 = (WeldatixMaxwell3Native.Material*)(void*)matP;
        result = pg(ptr1, ptr2);
        return result;
    }

    /// <summary>
    /// Turns ph's bool into the result through an int. If ph returns true, it equals local1, local2
    /// becomes 1 and the result is true; if it returns false, the result is false. The net result
    /// is simply ph's value.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_setTriangleMaterial(void* objectP, uint iTriangle, void* matP)
    {
        var local1 = true;
        bool result;
        var ptr2 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)matP;
        int local2;
        if (ph(ptr2, iTriangle, ptr1) == local1)
            local2 = 1;
        else
            local2 = 0;
        result = local2 != 0;
        return result;
    }

    /// <summary>
    /// Copies the null-terminated string from pi into the caller's name buffer with strcpy. strcpy
    /// writes up to and including the terminator with no length limit, so the buffer must hold the
    /// string length plus one byte; a 5-character name needs 6 bytes.
    /// </summary>
    internal static unsafe void Object_getName(void* objectP, sbyte* name)
    {
        sbyte* ptr2;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        ptr2 = pi(ptr1);
        strcpy(name, ptr2);
    }

    /// <summary>
    /// Same copy rule as Object_getName, applied to pj's string. The output parameter is named name
    /// even though it receives the uuid.
    /// </summary>
    internal static unsafe void Object_getUuid(void* objectP, sbyte* name)
    {
        sbyte* ptr2;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        ptr2 = pj(ptr1);
        strcpy(name, ptr2);
    }

    /// <summary>
    /// Returns pk's material pointer as an untyped handle, without copying it.
    /// </summary>
    internal static unsafe void* Object_getMaterial(void* objectP)
    {
        void* result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = (void*)pk(ptr1);
        return result;
    }

    /// <summary>
    /// The caller's float buffer goes to pm as is. No count travels with it, so sizing it is the
    /// caller's job.
    /// </summary>
    internal static unsafe void Object_getVertexesBuffer(void* objectP, float* arr)
    {
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        pm(ptr1, arr);
    }

    internal static unsafe void vr(byte* arr)
    {
    }

    /// <summary>
    /// Passes the caller's uint buffer to pn unchanged. No size is passed along with it.
    /// </summary>
    internal static unsafe void Object_getFaceVertexBuffer(void* objectP, uint* arr)
    {
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        pn(ptr1, arr);
    }

    internal static unsafe void Object_getFaceNormalBuffer(void* objectP, uint* arr)
    {
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        pn(ptr1, arr);
    }

    internal static unsafe void Object_createChannelsUVW(void* objectP, uint nChannelsUVW)
    {
    }

    /// <summary>
    /// Returns pq's int unchanged, so any sign or meaning of that value comes from pq.
    /// </summary>
    internal static unsafe int Object_addChannelUVW(void* objectP)
    {
        int result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = pq(ptr1);
        return result;
    }

    /// <summary>
    /// Forwards nine coordinates in three (u, v, w) groups, in parameter order, together with the
    /// triangle and channel indices. The indices are signed ints and are not range-checked before
    /// pr is called.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_setTriangleUVW(void* objectP, int iTriangle, int iChannel, float u1, float v1, float w1, float u2, float v2, float w2, float u3, float v3, float w3)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = pr(ptr1, iTriangle, iChannel, u1, v1, w1, u2, v2, w2, u3, v3, w3);
        return result;
    }

    /// <summary>
    /// Returns ps's answer, marshalled as a single byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_isMesh(void* objectP)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = ps(ptr1);
        return result;
    }

    /// <summary>
    /// Returns pt's answer, marshalled as a single byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_isInstance(void* objectP)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = pt(ptr1);
        return result;
    }

    /// <summary>
    /// Returns pu's pointer as an untyped handle.
    /// </summary>
    internal static unsafe void* Object_getInstanced(void* objectP)
    {
        void* result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = (void*)pu(ptr1);
        return result;
    }

    /// <summary>
    /// Each count getter from here on returns its helper's int unchanged. Nothing is cached, so
    /// every call asks the helper again.
    /// </summary>
    internal static unsafe int Object_getNumVertexes(void* objectP)
    {
        int result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = pv(ptr1);
        return result;
    }

    internal static unsafe int Object_getNumTriangles(void* objectP)
    {
        int result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = pw(ptr1);
        return result;
    }

    internal static unsafe int Object_getNumNormals(void* objectP)
    {
        int result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = px(ptr1);
        return result;
    }

    internal static unsafe int Object_getNumPositionsPerVertex(void* objectP)
    {
        int result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = py(ptr1);
        return result;
    }

    internal static unsafe int Object_getNumChannelsUVW(void* objectP)
    {
        int result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = pz(ptr1);
        return result;
    }

    /// <summary>
    /// Passes eight float pointers, four for the base and four for the pivot, straight to qf. None
    /// of them is checked for null.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_getBaseAndPivot(void* objectP, float* base_origin, float* base_xAxis, float* base_yAxis, float* base_zAxis, float* pivot_origin, float* pivot_xAxis, float* pivot_yAxis, float* pivot_zAxis)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qf(ptr1, base_origin, base_xAxis, base_yAxis, base_zAxis, pivot_origin, pivot_xAxis, pivot_yAxis, pivot_zAxis);
        return result;
    }

    /// <summary>
    /// Returns qa's pointer as an untyped handle.
    /// </summary>
    internal static unsafe void* Object_getParent(void* objectP)
    {
        void* result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = (void*)qa(ptr1);
        return result;
    }

    internal static unsafe void vs(void* objectP, bool* doDirectCausticsReflection, bool* doDirectCausticsRefraction, bool* doIndirectCausticsReflection, bool* doIndirectCausticsRefraction)
    {
    }

    /// <summary>
    /// Each position, rotation and scale getter takes one float pointer and returns its helper's
    /// flag. The setters further down use different helpers (qh, qi, qj) from these getters (qc,
    /// qd, qe).
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_getPosition(void* objectP, float* vector)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qc(ptr1, vector);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_getRotation(void* objectP, float* vector)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qd(ptr1, vector);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_getScale(void* objectP, float* vector)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qe(ptr1, vector);
        return result;
    }

    /// <summary>
    /// The pivot getters follow the same single-pointer pattern, through qk and ql.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_getPivotPosition(void* objectP, float* vector)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qk(ptr1, vector);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_getPivotRotation(void* objectP, float* vector)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = ql(ptr1, vector);
        return result;
    }

    /// <summary>
    /// Passes the caller's float vector to qh without copying it here.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_setPosition(void* objectP, float* vector)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qh(ptr1, vector);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_setRotation(void* objectP, float* vector)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qi(ptr1, vector);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_setScale(void* objectP, float* vector)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qj(ptr1, vector);
        return result;
    }

    /// <summary>
    /// Setter counterpart of Object_getBaseAndPivot, but it goes through qg rather than qf. The
    /// same eight pointers are passed through unchecked.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_setBaseAndPivot(void* objectP, float* base_origin, float* base_xAxis, float* base_yAxis, float* base_zAxis, float* pivot_origin, float* pivot_xAxis, float* pivot_yAxis, float* pivot_zAxis)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qg(ptr1, base_origin, base_xAxis, base_yAxis, base_zAxis, pivot_origin, pivot_xAxis, pivot_yAxis, pivot_zAxis);
        return result;
    }

    /// <summary>
    /// Each hide and exclude call from here on takes its flag as a single byte and returns its
    /// helper's flag unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_setHide(void* objectP, [MarshalAs(UnmanagedType.U1)] bool hide)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qm(ptr1, hide);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_setHideToCamera(void* objectP, [MarshalAs(UnmanagedType.U1)] bool hide)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qn(ptr1, hide);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_setHideToReflectionsRefractions(void* objectP, [MarshalAs(UnmanagedType.U1)] bool hide)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qo(ptr1, hide);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_setHideToGI(void* objectP, [MarshalAs(UnmanagedType.U1)] bool hide)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qp(ptr1, hide);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_excludeOfCutPlanes(void* objectP, [MarshalAs(UnmanagedType.U1)] bool exclude)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qq(ptr1, exclude);
        return result;
    }

    /// <summary>
    /// Ignores anything qr produces and always returns true, so a false result never comes from
    /// this function. Each channel is a byte from 0 to 255.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_setColorId(void* objectP, byte R, byte G, byte B)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        qr(ptr1, R, G, B);
        result = true;
        return result;
    }

    /// <summary>
    /// Hands the caller's uuid pointer to qs directly, without copying it here.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Object_setUuid(void* objectP, sbyte* uuid)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Object*)(void*)objectP;
        result = qs(ptr1, uuid);
        return result;
    }

    /// <summary>
    /// Null-guarded teardown for materials, through vt with the delete flag set.
    /// </summary>
    internal static unsafe void Material_destruct(void* materialP)
    {
        WeldatixMaxwell3Native.Material* ptr2;
        void* local1;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        ptr2 = ptr1;
        if (ptr2 != null)
            local1 = vt(ptr2, 1U);
        else
            local1 = null;
    }

    /// <summary>
    /// Calls rg, then deletes the material only when bit 0 of t is set.
    /// </summary>
    internal static unsafe void* vt(WeldatixMaxwell3Native.Material* d, uint t)
    {
        rg(d);
        if (((int)t & 1) > 0)
            delete(d);
        return (void*)d;
    }

    /// <summary>
    /// Returns rh's pointer for the source material as an untyped handle.
    /// </summary>
    internal static unsafe void* Material_createCopy(void* materialP)
    {
        void* result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = (void*)rh(ptr1);
        return result;
    }

    /// <summary>
    /// Unlike Material_destruct, this has no null guard and no delete of its own. It only reports
    /// what ri returns.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_free(void* materialP)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = ri(ptr1);
        return result;
    }

    /// <summary>
    /// Returns rj's string pointer directly instead of copying it into a caller buffer as
    /// Object_getName does.
    /// </summary>
    internal static unsafe sbyte* Material_getName(void* materialP)
    {
        sbyte* result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = rj(ptr1);
        return result;
    }

    /// <summary>
    /// Same direct return as Material_getName, here taken from rk.
    /// </summary>
    internal static unsafe sbyte* Material_getFileName(void* materialP)
    {
        sbyte* result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = rk(ptr1);
        return result;
    }

    /// <summary>
    /// Uses the same bool-through-int step as Object_setTriangleMaterial, so the result equals rl's
    /// value.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_forceToWriteIntoScene(void* materialP)
    {
        var local1 = true;
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        int local2;
        if (rl(ptr1) == local1)
            local2 = 1;
        else
            local2 = 0;
        result = local2 != 0;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_isEmpty(void* materialP)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = rm(ptr1);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_setEmpty(void* materialP)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = rn(ptr1);
        return result;
    }

    /// <summary>
    /// Always returns true, whatever happens inside sc.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_setColorId(void* materialP, byte R, byte G, byte B)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        sc(ptr1, R, G, B);
        result = true;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_belongToScene(void* materialP)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = ro(ptr1);
        return result;
    }

    /// <summary>
    /// Neither this setter nor the two matte setters below returns a success flag. Each only
    /// forwards its one-byte flag.
    /// </summary>
    internal static unsafe void Material_setDispersion(void* materialP, [MarshalAs(UnmanagedType.U1)] bool set)
    {
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        rp(ptr1, set);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_getDispersion(void* materialP)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = rq(ptr1);
        return result;
    }

    internal static unsafe void Material_setMatte(void* materialP, [MarshalAs(UnmanagedType.U1)] bool enabled)
    {
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        rr(ptr1, enabled);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_getMatte(void* materialP)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = rs(ptr1);
        return result;
    }

    internal static unsafe void Material_setMatteShadow(void* materialP, [MarshalAs(UnmanagedType.U1)] bool enabled)
    {
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        rt(ptr1, enabled);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_getMatteShadow(void* materialP)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = ru(ptr1);
        return result;
    }

    /// <summary>
    /// Returns rv's pointer as the handle for the new layer.
    /// </summary>
    internal static unsafe void* Material_addLayer(void* materialP)
    {
        void* result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = (void*)rv(ptr1);
        return result;
    }

    /// <summary>
    /// The uint index is cast to int for rx. In an unchecked context, 2147483648 becomes
    /// -2147483648, so any index above int.MaxValue reaches rx as a negative number.
    /// </summary>
    internal static unsafe void* Material_getLayer(void* materialP, uint index)
    {
        void* result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = (void*)rx(ptr1, (int)index);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_freeLayer(void* materialP, uint index)
    {
        bool result;
        result = true;
        return result;
    }

    /// <summary>
    /// Returns rw's count unchanged.
    /// </summary>
    internal static unsafe int Material_getNumLayer(void* materialP)
    {
        int result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = rw(ptr1);
        return result;
    }

    /// <summary>
    /// The signed index is cast to uint for ry. In an unchecked context, -1 becomes 4294967295, so
    /// negative inputs reach ry as very large indices.
    /// </summary>
    internal static unsafe void Material_setLayerDisplacement(void* materialP, int index)
    {
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        ry(ptr1, (uint)index);
    }

    /// <summary>
    /// Converts rz's uint to int. In an unchecked context, 4294967295 comes back as -1, so a value
    /// above int.MaxValue is reported as negative.
    /// </summary>
    internal static unsafe int Material_getLayerDisplacement(void* materialP)
    {
        uint local1;
        int result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        local1 = rz(ptr1);
        result = (int)local1;
        return result;
    }

    /// <summary>
    /// The value block goes to sf as is, with no length check here.
    /// </summary>
    internal static unsafe void Material_setValues(void* materialP, byte* values)
    {
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        sf(ptr1, values);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_enableDisplacement(void* materialP, [MarshalAs(UnmanagedType.U1)] bool enable)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = sg(ptr1, enable);
        return result;
    }

    /// <summary>
    /// The parameter block is a raw byte pointer passed to sh without inspection.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_setDisplacementMap(void* materialP, byte* param)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = sh(ptr1, param);
        return result;
    }

    /// <summary>
    /// The three byte codes are cast straight to their enum types. C# does not validate enum casts,
    /// so a byte with no matching member still reaches si as an undefined value. minLOD and maxLOD
    /// are passed without any check that minLOD is at most maxLOD.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_setDisplacementCommonParameters(void* materialP, byte displacementType, double subdivisionLevel, double smoothness, double offset, byte displacementSubdivisionType, byte displacementInterpolationUV, uint minLOD, uint maxLOD)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = si(ptr1, (maxwellrender.DisplacementType)displacementType, subdivisionLevel, smoothness, offset, (maxwellrender.DisplacementSubdivisionType)displacementSubdivisionType, (maxwellrender.DisplacementInterpolationUV)displacementInterpolationUV, minLOD, maxLOD);
        return result;
    }

    /// <summary>
    /// Both flags cross as single bytes, and the height goes to sj unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_setHeightMapDisplacementParameters(void* materialP, double height, [MarshalAs(UnmanagedType.U1)] bool absoluteHeight, [MarshalAs(UnmanagedType.U1)] bool adaptive)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = sj(ptr1, height, absoluteHeight, adaptive);
        return result;
    }

    /// <summary>
    /// scale is a raw float pointer whose length is whatever sk reads.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Material_setVectorDisplacementParameters(void* materialP, float* scale)
    {
        bool result;
        var ptr1 = (WeldatixMaxwell3Native.Material*)(void*)materialP;
        result = sk(ptr1, scale);
        return result;
    }

    /// <summary>
    /// Null-guarded teardown for emitters, through vu with the delete flag set.
    /// </summary>
    internal static unsafe void MaterialEmitter_destruct(void* materialEmitterP)
    {
        WeldatixMaxwell3Native.MaterialEmitter* ptr2;
        void* local1;
        var ptr1 = (WeldatixMaxwell3Native.MaterialEmitter*)(void*)materialEmitterP;
        ptr2 = ptr1;
        if (ptr2 != null)
            local1 = vu(ptr2, 1U);
        else
            local1 = null;
    }

    /// <summary>
    /// Calls ng, then deletes the emitter only when bit 0 of t is set.
    /// </summary>
    internal static unsafe void* vu(WeldatixMaxwell3Native.MaterialEmitter* d, uint t)
    {
        ng(d);
        if (((int)t & 1) > 0)
            delete(d);
        return (void*)d;
    }

    /// <summary>
    /// The value block goes to nh unchanged.
    /// </summary>
    internal static unsafe void MaterialEmitter_setValues(void* materialEmitterP, byte* values)
    {
        var ptr1 = (WeldatixMaxwell3Native.MaterialEmitter*)(void*)materialEmitterP;
        nh(ptr1, values);
    }

    /// <summary>
    /// Null-guarded teardown for layers, through vv with the delete flag set.
    /// </summary>
    internal static unsafe void MaterialLayer_destruct(void* materialLayerP)
    {
        WeldatixMaxwell3Native.MaterialLayer* ptr2;
        void* local1;
        var ptr1 = (WeldatixMaxwell3Native.MaterialLayer*)(void*)materialLayerP;
        ptr2 = ptr1;
        if (ptr2 != null)
            local1 = vv(ptr2, 1U);
        else
            local1 = null;
    }

    /// <summary>
    /// Calls so, then deletes the layer only when bit 0 of t is set.
    /// </summary>
    internal static unsafe void* vv(WeldatixMaxwell3Native.MaterialLayer* d, uint t)
    {
        so(d);
        if (((int)t & 1) > 0)
            delete(d);
        return (void*)d;
    }

    /// <summary>
    /// Casts the handle to a MaterialLayer pointer and passes values to ss. This is a different
    /// helper from the st used by MaterialLayer_setValues.
    /// </summary>
    internal static unsafe void vw(void* materialLayerP, byte* values)
    {
        var ptr1 = (WeldatixMaxwell3Native.MaterialLayer*)(void*)materialLayerP;
        ss(ptr1, values);
    }

    /// <summary>
    /// The value block goes to st unchanged, with no null check on the layer handle.
    /// </summary>
    internal static unsafe void MaterialLayer_setValues(void* materialLayerP, byte* values)
    {
        var ptr1 = (WeldatixMaxwell3Native.MaterialLayer*)(void*)materialLayerP;
        st(ptr1, values);
    }
}
