/*
 * Forwards calls from code holding opaque void* handles to native material-layer, scene and MXI
 * image functions. Each wrapper reinterprets its handle as the matching native struct pointer
 * (MaterialLayer, Maxwell or CmaxwellMxi) and hands the remaining arguments to one native call,
 * casting a returned pointer back to void*. No wrapper keeps state, so each call depends only on
 * the handle and arguments it receives, and a handle must refer to a live native object of the
 * right kind. A few wrappers reshape data on the way: a bool becomes a byte, an int becomes a uint
 * or an enum, native status ints are compared with 1, and a preview buffer is repacked into caller
 * memory.
 */
using System;
using System.Runtime.InteropServices;
using WeldatixMaxwell3Native;

internal partial class Module1
{
    //CsharpWrapper functions
    internal static unsafe void* MaterialLayer_createEmitter(void* materialLayerP)
    {
        // The cast is not checked, so any void* is accepted; a handle to some other native type is
        // silently reinterpreted as a MaterialLayer, and the same holds for every cast in this
        // class.
        MaterialLayer* thisP = (MaterialLayer*)materialLayerP;
        // The native emitter pointer leaves untyped, so callers keep it as an opaque handle just
        // like the layer handle that produced it.
        return (void*)materialLayerCreateEmitter(thisP);
    }

    internal static unsafe void* MaterialLayer_getEmitter(void* materialLayerP)
    {
        MaterialLayer* thisP = (MaterialLayer*)materialLayerP;
        // Same pattern as MaterialLayer_createEmitter: the layer handle is cast, and whatever
        // pointer native code returns, null included, is passed back unchanged.
        return (void*)materialLayerGetEmitter(thisP);
    }

    internal static unsafe void MaterialLayer_freeEmitter(void* materialLayerP)
    {
        MaterialLayer* thisP = (MaterialLayer*)materialLayerP;
        materialLayerFreeEmitter(thisP);
    }

    internal static unsafe void* MaterialLayer_addBSDF(void* materialLayerP)
    {
        MaterialLayer* thisP = (MaterialLayer*)materialLayerP;
        // The new BSDF's native pointer is returned as void*; nothing is recorded on the managed
        // side, so MaterialLayer_getNumBSDFs is the only way to learn how many exist.
        return (void*)materialLayerAddBSDF(thisP);
    }

    internal static unsafe int MaterialLayer_getNumBSDFs(void* materialLayerP)
    {
        MaterialLayer* thisP = (MaterialLayer*)materialLayerP;
        // Pair with MaterialLayer_getBSDF: the count comes straight from native code and nothing
        // here checks an index against it.
        return materialLayerGetNumBSDFs(thisP);
    }

    internal static unsafe void* MaterialLayer_getBSDF(void* materialLayerP, int index)
    {
        MaterialLayer* thisP = (MaterialLayer*)materialLayerP;
        // index is forwarded without a range check, so a negative or too-large value reaches
        // native code as is.
        return (void*)materialLayerGetBSDF(thisP, index);
    }

    //CMaxwell Functions

    internal static unsafe void Maxwell_destruct(void* maxwellP)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // A null handle is not filtered here as it is in Mxi_destruct; it goes straight to
        // maxwellFree together with the fixed second argument.
        maxwellFree(thisP, 0);
    }

    /// <summary>
    /// U1 makes the bool cross the boundary as a single byte, 1 for true and 0 for false, instead
    /// of the default four-byte Win32 BOOL; every U1 return in this class works the same way.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool haveError(void* maxwellP)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return maxwellHaveError(thisP);
    }

    internal static unsafe void clearError(void* maxwellP)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        maxwellClearError(thisP);
    }

    internal static unsafe void errorDesc(void* maxwellP, sbyte* ver)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // The wrapper allocates nothing: ver goes to native code as is, so the caller owns that
        // buffer and its size, as in get_EngineVersion and get_SDKVersion below.
        maxwellErrorDesc(thisP, ver);
    }

    internal static unsafe void get_EngineVersion(void* maxwellP, sbyte* ver)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        maxwellGetEngineVersion(thisP, ver);
    }

    internal static unsafe void get_SDKVersion(void* maxwellP, sbyte* ver)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        maxwellGetSDKVersion(thisP, ver);
    }

    internal static unsafe float get_MxsVersion(void* maxwellP)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return maxwellGetMxsVersion(thisP);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool isTextureExtensionSupported(void* maxwellP, sbyte* pExtension)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // pExtension is a raw sbyte pointer, so the caller must supply a native char string; no
        // managed string conversion happens here.
        return maxwellIsTextureExtensionSupported(thisP, pExtension);
    }

    internal static unsafe void freeGeometry(void* maxwellP)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        maxwellFreeGeometry(thisP);
    }

    internal static unsafe void freeScene(void* maxwellP)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        maxwellFreeScene(thisP);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool readParticlesFromDisk(void* maxwellP, sbyte* pName)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // pName is passed through as a raw pointer, and the native bool result is returned
        // unchanged.
        return maxwellReadParticlesFromDisk(thisP, pName);
    }

    internal static unsafe void* createMesh(void* maxwellP, sbyte* objectName, float* vertexList, int vertexList_length, float* normalList, int normalList_length, int* triList, int triList_length, int* triNormalList, int triNormalList_length, [MarshalAs(UnmanagedType.U1)] bool faceNormals)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // Fully qualified because using System brings System.Object into scope, so a bare Object
        // would be ambiguous. Each list travels with its own length, and the lengths are not
        // checked against each other here.
        WeldatixMaxwell3Native.Object* tmp = maxwellCreateMesh(thisP, objectName, vertexList, vertexList_length, normalList, normalList_length, triList, triList_length, triNormalList, triNormalList_length, faceNormals);
        return (void*)tmp;
    }

    internal static unsafe void* createMeshInstance(void* maxwellP, void* objectBaseP, sbyte* objectName, double* _origin, double* _xAxis, double* _yAxis, double* _zAxis)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // objectBaseP is handed over as a bare void* without any cast, unlike the Maxwell handle,
        // and the origin and three axis pointers go through unchanged.
        WeldatixMaxwell3Native.Object* tmp = maxwellCreateMeshInstance(thisP, objectBaseP, objectName, _origin, _xAxis, _yAxis, _zAxis);
        return (void*)tmp;
    }

    internal static unsafe void setResolution(void* maxwellP, uint xRes, uint yRes)
    {
    }

    internal static unsafe void* addCamera(void* maxwellP, sbyte* pName, int nSteps, double shutter, double filmWidth, double filmHeight, double iso, sbyte* pDiaphragmType, double angle, uint nBlades, uint fps, uint xRes, uint yRes, double pixelAspect, byte projectionType)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // nSteps is reinterpreted as uint, so a negative value wraps instead of being rejected: -1
        // becomes 4294967295. Every other camera value, projectionType included as a raw byte,
        // passes through unchanged.
        return (void*)maxwellAddCamera(thisP, pName, (uint)nSteps, shutter, filmWidth, filmHeight, iso, pDiaphragmType, angle, nBlades, fps, xRes, yRes, pixelAspect, projectionType);
    }

    internal static unsafe void* getActiveCamera(void* maxwellP)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return (void*)maxwellGetActiveCamera(thisP);
    }

    internal static unsafe int getNumCameras(void* maxwellP)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // Pair with getCamera: this count is not used to bound idx anywhere in this class.
        return maxwellGetNumCameras(thisP);
    }

    internal static unsafe void* getCamera(void* maxwellP, int idx)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // idx is forwarded unchecked, so a negative or out-of-range index reaches native code.
        return (void*)maxwellGetCamera(thisP, idx);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setPhysicalSkyGeometry(void* maxwellP, double longitude, double latitude, int sm, uint dayOfYear, double timeOfDay, double basisRotation)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // sm travels as a plain int and dayOfYear as a uint; neither is range-checked here.
        return maxwellSetPhysicalSkyGeometry(thisP, longitude, latitude, sm, dayOfYear, timeOfDay, basisRotation);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setPhysicalSkySunAngles(void* maxwellP, double zenith, double azimuth)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return maxwellSetPhysicalSkySunAngles(thisP, zenith, azimuth);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setPhysicalSkySunDirection(void* maxwellP, float* direction)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // direction is a bare float pointer with no length, so the caller's array must be at least
        // as long as native code reads.
        return maxwellSetPhysicalSkySunDirection(thisP, direction);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool getPhysicalSkySunDirection(void* maxwellP, float* direction)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // Uses the same pointer shape as the setter; the bool is the native call's own result,
        // returned unchanged.
        return maxwellGetPhysicalSkySunDirection(thisP, direction);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool getPhysicalSkySunAngles(void* maxwellP, double* zenith, double* azimuth)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // zenith and azimuth go through as pointers so native code can write them; pass the
        // addresses of live doubles.
        return maxwellGetPhysicalSkySunAngles(thisP, zenith, azimuth);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool getSkyColor(void* maxwellP, byte* hdrRgb, byte* ldrRgb, float* direction)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // All three buffers are raw pointers with no lengths, so their sizes are entirely the
        // caller's responsibility.
        return maxwellGetSkyColor(thisP, hdrRgb, ldrRgb, direction);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setPhysicalSkySun(void* maxwellP, [MarshalAs(UnmanagedType.U1)] bool sunActive, double sunTemperature, double sunPowerScaleFactor)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // The managed bool is turned into an explicit byte, 1 for true and 0 for false, for this
        // native call, whereas most other bool parameters in this class are passed directly.
        return maxwellSetPhysicalSkySun(thisP, (byte)(sunActive ? 1 : 0), sunTemperature, sunPowerScaleFactor);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setPhysicalSkyAtmosphere(void* maxwellP, double intensity, double ozone, double water, double angstromTurbidity, double wavelengthTurbidity, double aerosolAlbedo, double asymmetryFactor, double planetReflectance)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return maxwellSetPhysicalSkyAtmosphere(thisP, intensity, ozone, water, angstromTurbidity, wavelengthTurbidity, aerosolAlbedo, asymmetryFactor, planetReflectance);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setSkyConstant(void* maxwellP, byte* color, double radianceScalar, [MarshalAs(UnmanagedType.U1)] bool useSun)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // color is a raw byte pointer and useSun a direct bool; radianceScalar is not
        // range-checked here.
        return maxwellSetSkyConstant(thisP, color, radianceScalar, useSun);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setActiveSky(void* maxwellP, sbyte* pActiveSky)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // pActiveSky is a raw native string pointer; which values native code accepts cannot be
        // checked here.
        return maxwellSetActiveSky(thisP, pActiveSky);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool enableEnvironment(void* maxwellP, [MarshalAs(UnmanagedType.U1)] bool enable)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return maxwellEnableEnvironment(thisP, enable);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool isEnvironmentEnabled(void* maxwellP)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return maxwellIsEnvironmentEnabled(thisP);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setEnvironmentWeight(void* maxwellP, double weight)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // Comparing with true leaves the value unchanged, so this returns exactly the native
        // result.
        return maxwellSetEnvironmentWeight(thisP, weight) == true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setEnvironmentLayer(void* maxwellP, int layerType, sbyte* pBitmapFileName, [MarshalAs(UnmanagedType.U1)] bool useSkyActive, [MarshalAs(UnmanagedType.U1)] bool sphericalMapping, [MarshalAs(UnmanagedType.U1)] bool interpolate, double intensity, double uTile, double vTile, double uTileOffset, double vTileOffset)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // layerType is a plain int with no range check, and the bitmap file name is a raw pointer.
        return maxwellSetEnvironmentLayer(thisP, layerType, pBitmapFileName, useSkyActive, sphericalMapping, interpolate, intensity, uTile, vTile, uTileOffset, vTileOffset);
    }

    internal static unsafe void* readMaterial(void* maxwellP, sbyte* pFileName)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // A null return from native code comes back as a null void*, with no managed exception
        // raised.
        return (void*)maxwellReadMaterial(thisP, pFileName);
    }

    internal static unsafe void* createMaterial(void* maxwellP, sbyte* pMaterialName, [MarshalAs(UnmanagedType.U1)] bool addToScene)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // addToScene is forwarded as a U1 bool; the new material's pointer is returned either way.
        return (void*)maxwellCreateMaterial(thisP, pMaterialName, addToScene);
    }

    internal static unsafe void* getMaterial(void* maxwellP, sbyte* pMaterialName)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return (void*)maxwellGetMaterial(thisP, pMaterialName);
    }

    internal static unsafe void* addMaterial(void* maxwellP, void* materialPtr)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        Material* material = (Material*)materialPtr;
        // Native code receives the pointer yielded by getMaterialP, not materialPtr itself, while
        // the wrapper returns the original materialPtr unchanged, so the caller keeps the same
        // handle.
        maxwellAddMaterial(thisP, material->getMaterialP());
        return materialPtr;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setRenderParameter_s(void* maxwellP, sbyte* paramenterName, sbyte* val)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // The four setRenderParameter variants differ only in the value type; the suffix (s, b, d,
        // i) fixes which maxwellSetRenderParameter overload C# binds to at compile time.
        return maxwellSetRenderParameter(thisP, paramenterName, val);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setRenderParameter_b(void* maxwellP, sbyte* paramenterName, [MarshalAs(UnmanagedType.U1)] bool val)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return maxwellSetRenderParameter(thisP, paramenterName, val);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setRenderParameter_d(void* maxwellP, sbyte* paramenterName, double val)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return maxwellSetRenderParameter(thisP, paramenterName, val);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setRenderParameter_i(void* maxwellP, sbyte* paramenterName, int val)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return maxwellSetRenderParameter(thisP, paramenterName, val);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool writeMXS(void* maxwellP, sbyte* path)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // path is a raw native string pointer; the bool is the native call's own result.
        return maxwellWriteMXS(thisP, path);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool setToneMapping(void* maxwellP, double monitorGamma, double burn)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return maxwellSetToneMapping(thisP, monitorGamma, burn);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool getToneMapping(void* maxwellP, double* monitorGamma, double* burn)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // Both values go through as pointers so native code can write them; pass the addresses of
        // live doubles.
        return maxwellGetToneMapping(thisP, monitorGamma, burn);
    }

    internal static unsafe void readMXS(void* maxwellP, sbyte* path, int d)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // The int is cast to MaxwellLoadOptions without validation; in C# an int that matches no
        // named member is still a legal enum value, so it reaches native code unchanged. This
        // wrapper returns nothing.
        maxwellReadMXS(thisP, path, (MaxwellLoadOptions)d);
    }

    internal static unsafe int getNumObjects(void* maxwellP)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return maxwellGetNumObjects(thisP);
    }
    internal static unsafe int getNumClusters(void* maxwellP)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        return maxwellGetNumClusters(thisP);
    }
    internal static unsafe void* getLayer(void* maxwellP, int idx)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // idx is forwarded unchecked, with the same range caveat as getCamera.
        return (void*)maxwellGetLayer(thisP, idx);
    }

    internal static unsafe void clear(void* maxwellP)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        maxwellClear(thisP);
    }

    //correct color temperature
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool getCorrelatedColorTemperature(void* maxwellP, double temperature, byte* R, byte* G, byte* B)
    {
        Maxwell* thisP = (Maxwell*)maxwellP;
        // temperature goes in by value, and R, G and B are byte pointers that native code can
        // fill.
        return maxwellGetCorrelatedColorTemperature(thisP, temperature, R, G, B);
    }

    internal static unsafe uint Cerror_getType(Cerror* thisP)
    {
        // Exposes the ErrorType value as a plain uint, so managed callers need no knowledge of the
        // enum type.
        return (uint)thisP->type;
    }
    
    [return:MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Cerror_haveError(Cerror* thisP)
    {
        // Any type other than eError_noerror counts as an error, so a newly added error kind reads
        // as true without any change here.
        return (thisP->type != ErrorType.eError_noerror ? true : false);
    }

    //CMXI Functions
    internal static unsafe void Mxi_destruct(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        // A null handle is skipped, making the call a no-op; any non-null handle is passed to
        // mxiFree.
        if (thisP != null)
        {
            mxiFree(thisP, 1);
        }
    }

    internal static unsafe double Mxi_xRes(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        // The resolution comes back as a double, as do the other numeric Mxi getters below.
        return mxiXRes(thisP);
    }
    internal static unsafe double Mxi_yRes(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        return mxiYRes(thisP);
    }
    internal static unsafe double Mxi_getIso(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        return mxiGetIso(thisP);
    }
    internal static unsafe void Mxi_setIso(void* mxiP, double iso)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        // iso is forwarded without a range check; the same holds for the shutter, f-stop,
        // devignetting and scattering setters that follow.
        mxiSetIso(thisP,   iso);
    }

    internal static unsafe double Mxi_getShutter(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        return mxiGetShutter(thisP);
    }
    internal static unsafe void Mxi_setShutter(void* mxiP, double shutter)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        mxiSetShutter(thisP, shutter);
    }

    internal static unsafe double Mxi_getFstop(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        return mxiGetFstop(thisP);
    }
    internal static unsafe void Mxi_setFstop(void* mxiP, double fStop)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        mxiSetFstop(thisP, fStop);
    }
    
    [return:MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Mxi_isDevignettingEnabled(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        return mxiIsDevignettingEnabled(thisP);
    }
    
    internal static unsafe void Mxi_setDevignettingEnabled(void* mxiP, [MarshalAs(UnmanagedType.U1)] bool enabled)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        mxiSetDevignettingEnabled(thisP, enabled);
    }

    internal static unsafe double Mxi_getDevignetting(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        return mxiGetDevignetting(thisP);
    }
    internal static unsafe void Mxi_setDevignetting(void* mxiP, double devignetting)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        mxiSetDevignetting(thisP, devignetting);
    }
    
    [return:MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Mxi_isScatteringEnabled(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        return mxiIsScatteringEnabled(thisP);
    }
    internal static unsafe void Mxi_setScatteringEnabled(void* mxiP, [MarshalAs(UnmanagedType.U1)] bool enabled)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        mxiSetScatteringEnabled(thisP, enabled);
    }

    internal static unsafe double Mxi_getScattering(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        return mxiGetScattering(thisP);
    }
    internal static unsafe void Mxi_setScattering(void* mxiP, double scattering)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        mxiSetScattering(thisP, scattering);
    }

    internal static unsafe byte Mxi_getMultilightType(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        // The raw byte is returned as is; it is not mapped to any enum here.
        return mxiGetMultiLightType(thisP);
    }
    internal static unsafe UInt32 Mxi_getLightsCount(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        // Returned as UInt32 straight from native code; Mxi_updateLightInPreview does not check
        // its lightIndex against this count.
        return mxiGetLightsCount(thisP);
    }
    internal static unsafe UInt32 Mxi_getLightBuffersCount(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        return mxiGetLightBuffersCount(thisP);
    }

    [return:MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Mxi_getConstantSkyLuminance(void* mxiP, double* value)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        // Only a native result of exactly 1 maps to true, so 0, 2 or -1 all come back false; the
        // three luminance and weight getters below follow the same rule, and each passes value to
        // native code as a pointer.
        return (mxiGetConstantSkyLuminance(thisP, value) == 1)?true:false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Mxi_getPhysicalSkyLuminance(void* mxiP, double* value)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        return (mxiGetPhysicalSkyLuminance(thisP, value) == 1)?true:false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Mxi_getSunPowerFactor(void* mxiP, double* value)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        return (mxiGetSunPowerFactor(thisP, value) == 1) ? true : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Mxi_getEnvironmentWeight(void* mxiP, double* value)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        return (mxiGetEnvironmentWeight(thisP, value) == 1) ? true : false;
    }

    internal static unsafe void Mxi_updateDisplay(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        mxiUpdateDisplay(thisP);
    }

    internal static unsafe void Mxi_updatePreview(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        mxiUpdatePreview(thisP);
    }

    internal static unsafe void Mxi_updateLightInPreview(void* mxiP, UInt32 lightIndex)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        // lightIndex is forwarded unchecked to the native preview update.
        mxiUpdateLightInPreview(thisP, lightIndex);
    }

    internal static unsafe void Mxi_updateAllLightsInPreview(void* mxiP)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        mxiUpdateAllLightsInPreview(thisP);
    }

    internal static unsafe void Mxi_getPreviewResolution(void* mxiP, uint xRes, uint yRes, uint* xResPreview, uint* yResPreview)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        // xRes and yRes go in by value, and the preview dimensions come back through xResPreview
        // and yResPreview, which must point to writable uints.
        mxiGetPreviewResolution(thisP, xRes, yRes, xResPreview, yResPreview);
    }
    internal static unsafe void Mxi_getRenderPreviewBuffer(void* mxiP, byte* o_pRGB, uint pixelCount)
    {
        CmaxwellMxi* thisP = (CmaxwellMxi*)mxiP;
        // The native buffer is read directly, with no null or length check, so pixelCount must not
        // exceed the number of Crgb8 entries it holds.
        Crgb8* buff = mxiGetRenderPreviewBuffer(thisP);
        // i is an int compared with the uint pixelCount; C# widens both to long for the
        // comparison, so the test itself never wraps.
        for (int i = 0; i < pixelCount; ++i)
        {
            // Each pixel fills three consecutive bytes, blue first, then green, then red: pixel 2
            // lands at o_pRGB[6], [7] and [8], so o_pRGB must hold at least pixelCount*3 bytes.
            o_pRGB[i * 3] = buff[i].B;
            o_pRGB[i * 3 + 1] = buff[i].G;
            o_pRGB[i * 3 + 2] = buff[i].R;
        }       
    }
    
}
