/*
 * Static unsafe helpers that work on raw pointers to wrapper structs and the native objects they
 * hold. Initializers fill in default fields. Derived structs are cast to their base so the base
 * initializer (mt, then mu) runs before the derived fields are set. Destructors delete the native
 * pointer a wrapper holds. Accessors cast that pointer, call the native function and turn its
 * integer result into a bool. Channel parameters and colors are read from or written to byte
 * buffers in a fixed field order, and the void*-taking entry points cast an untyped handle back to
 * its wrapper type before doing any of this.
 */
using static Module1;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1 {
    /// <summary>
    /// Resets a base pointer record to empty by clearing mm and zeroing mn; oo later treats mn == 0
    /// as the empty state, and op and the accessors read mn as the native pointer.
    /// </summary>
    internal static unsafe Cmaxwell.Cpointer* mt(Cmaxwell.Cpointer* d) {
        d->mm = null;
        d->mn = 0;
        return d;
    }
    /// <summary>
    /// Runs the base reset first through a pointer cast, so this relies on the derived struct
    /// starting with the same fields as the base.
    /// </summary>
    internal static unsafe Cmaxwell.CmaterialPointer* mu(Cmaxwell.CmaterialPointer* d) {
        mt((Cmaxwell.Cpointer*)(d));
        d->mp = null;
        return d;
    }
    /// <summary>
    /// Initializes both colour members before assigning them, so that mx and mz run on mr and ms
    /// before od and of overwrite their components.
    /// </summary>
    internal static unsafe Cmaxwell.CemitterPair* mw(Cmaxwell.CemitterPair* d) {
        mx(&d->mr);
        mz(&d->ms);
        // mr.nc takes its components through od, which narrows each double to float, while ms.ng
        // keeps full double precision through of.
        od(&d->mr.nc, 1.0, 1.0, 1.0);
        of(&d->ms.ng, 1.0, 1.0, 1.0);
        // Fixed defaults for the remaining scalar fields; the four fields my through nb all start
        // at 100.
        d->mv = 6500;
        d->mw = 40;
        d->mx = 17.6;
        d->my = 100;
        d->mz = 100;
        d->na = 100;
        d->nb = 100;
        return d;
    }
    /// <summary>
    /// Passes the inner nc member to oc, which returns it unchanged, so mx only returns its
    /// argument.
    /// </summary>
    internal static unsafe Crgb* mx(Crgb* d) {
        oc(&d->nc);
        return d;
    }
    internal static unsafe Cxyz* mz(Cxyz* d) {
        oe(&d->ng);
        return d;
    }
    /// <summary>
    /// Defaults for a texture channel: unused, no texture string, index -1, alpha and linear build
    /// flags on, tiling 1 in both directions, every offset and vary value 0 and intensity 1.
    /// </summary>
    internal static unsafe WeldatixMaxwell3Native.TextureChannelParam* na(WeldatixMaxwell3Native.TextureChannelParam* d)
    {
        d->isUsed = 0;
        d->textureStr = null;
        // -1 marks that no index has been assigned yet, since a valid index would be zero or
        // positive.
        d->index = -1;
        d->buildHasAlpha = 1;
        d->buildLinear = 1;
        d->vTile = 1.0;
        d->uTile = 1.0;
        d->vOffset = 0.0;
        d->uOffset = 0.0;
        d->vOffsetVaryTilt = 0.0;
        d->uOffsetVaryTilt = 0.0;
        d->vOffsetVary = 0.0;
        d->uOffsetVary = 0.0;
        d->intensity = 1.0;
        return d;
    }
    /// <summary>
    /// A double channel starts with the texture channel defaults through a base cast, so its extra
    /// value field must come after the texture fields in memory.
    /// </summary>
    internal static unsafe WeldatixMaxwell3Native.DoubleChannelParam* nb(WeldatixMaxwell3Native.DoubleChannelParam* d)
    {
        na((WeldatixMaxwell3Native.TextureChannelParam*)(d));
        d->value = 0.0;
        return d;
    }
    /// <summary>
    /// Coating, emitter, reflectance, bsdf and layer records use this same pattern: they only run
    /// the material-pointer reset through a cast and add no fields of their own.
    /// </summary>
    internal static unsafe Cmaxwell.Ccoating* nd(Cmaxwell.Ccoating* d)
    {
        mu((Cmaxwell.CmaterialPointer*)(d));
        return d;
    }
    internal static unsafe Cmaxwell.CmaterialEmitter* nf(Cmaxwell.CmaterialEmitter* d)
    {
        mu((Cmaxwell.CmaterialPointer*)(d));
        return d;
    }
    /// <summary>
    /// Frees the native object in ni by deleting it through its base type; the ni field itself is
    /// not cleared.
    /// </summary>
    internal static unsafe void ng(WeldatixMaxwell3Native.MaterialEmitter* d)
    {
        delete((Cmaxwell.Cbase*)(d->ni));
        return ;
    }
    internal static unsafe Cmaxwell.Creflectance* nj(Cmaxwell.Creflectance* d)
    {
        mu((Cmaxwell.CmaterialPointer*)(d));
        return d;
    }
    /// <summary>
    /// Deletes the native reflectance held in mp; the field keeps its old value afterwards, so this
    /// must run only once per wrapper.
    /// </summary>
    internal static unsafe void nk(WeldatixMaxwell3Native.Reflectance* d)
    {
        delete(((Cmaxwell.Creflectance*)(d->mp)));
        return ;
    }
    internal static unsafe WeldatixMaxwell3Native.ColorChannelParam* nl(WeldatixMaxwell3Native.Reflectance* d, sbyte* name)
    {
        WeldatixMaxwell3Native.ColorChannelParam* dp = null;
        return dp;
    }
    internal static unsafe void nn(Cmaxwell.Cattribute* d)
    {
        aah(&d->textureMap);
        return ;
    }
    internal static unsafe void no(WeldatixMaxwell3Native.Reflectance* d, byte* values)
    {
        return ;
    }
    internal static unsafe void nt(WeldatixMaxwell3Native.Bsdf* d, byte* values)
    {
        return ;
    }
    /// <summary>
    /// Deletes the coating's mn pointer as a Bsdf wrapper, unlike the other destructors, which
    /// delete a native type.
    /// </summary>
    internal static unsafe void ny(WeldatixMaxwell3Native.Coating* d)
    {
        delete(((WeldatixMaxwell3Native.Bsdf*)(d->mn)));
        return ;
    }
    internal static unsafe void oa(WeldatixMaxwell3Native.Coating* d, byte* values)
    {
        return ;
    }
    internal static unsafe s* oc(s* d)
    {
        return d;
    }
    /// <summary>
    /// Each component is narrowed from double to float, so values beyond float precision are
    /// rounded; for example 0.1 is stored as the nearest float.
    /// </summary>
    internal static unsafe void od(s* d, double vx, double vy, double vz)
    {
        d->x = ((float)(vx));
        d->y = ((float)(vy));
        d->z = ((float)(vz));
        return ;
    }
    internal static unsafe void od(s* d, s* v)
    {
        d->x = v->x;
        d->y = v->y;
        d->z = v->z;
        return ;
    }
    internal static unsafe z* oe(z* d)
    {
        return d;
    }
    /// <summary>
    /// Stores the three components as doubles with no narrowing, unlike the float overload of od.
    /// </summary>
    internal static unsafe void of(z* d, double vx, double vy, double vz)
    {
        d->x = vx;
        d->y = vy;
        d->z = vz;
        return ;
    }
    internal static unsafe void of(z* d, z* v)
    {
        d->x = v->x;
        d->y = v->y;
        d->z = v->z;
        return ;
    }
    /// <summary>
    /// Frees mp only when both mq and mp are nonzero. mr and mq are always zeroed afterwards, so
    /// calling this again is harmless: with mq now 0, nothing is deleted.
    /// </summary>
    internal static unsafe void oi(ae* d)
    {
        // When mq is zero, mp is not deleted, and it is also not cleared.
        if (d->mq != 0)
            if (d->mp != 0)
            {
                delete(d->mp);
                d->mp = 0;
            }
        d->mr = 0;
        d->mq = 0;
        return ;
    }
    internal static unsafe void oj(af* d)
    {
        if (d->mq != 0)
            if (d->mp != 0)
            {
                delete(d->mp);
                d->mp = 0;
            }
        d->mr = 0;
        d->mq = 0;
        return ;
    }
    internal static unsafe WeldatixMaxwell3Native.Color* ok(WeldatixMaxwell3Native.Color* d)
    {
        return d;
    }
    internal static unsafe void ol(WeldatixMaxwell3Native.Color* d)
    {
        return ;
    }
    /// <summary>
    /// Reads three colour bytes from *serial and moves the caller's pointer past them. For example,
    /// a cursor at offset 10 ends at 13, ready for the next field.
    /// </summary>
    internal static unsafe WeldatixMaxwell3Native.Color* ok(WeldatixMaxwell3Native.Color* d, byte** serial)
    {
        byte* lp = *serial;
        d->mRGBComponents[0] = *lp;
        d->mRGBComponents[1] = (lp + 1)[0];
        d->mRGBComponents[2] = (lp + 2)[0];
        lp = lp + 3;
        *serial = lp;
        return d;
    }
    /// <summary>
    /// Writes the three colour bytes to buffer[0..2]; the pointer moves only locally, so the
    /// caller's buffer position does not change.
    /// </summary>
    internal static unsafe void om(WeldatixMaxwell3Native.Color* d, byte* buffer)
    {
        *buffer = d->mRGBComponents[0];
        buffer = buffer + 1;
        *buffer = d->mRGBComponents[1];
        buffer = buffer + 1;
        *buffer = d->mRGBComponents[2];
        buffer = buffer + 1;
        return ;
    }
    /// <summary>
    /// Reports true when the record holds no native pointer, that is when mn is 0, the state set by
    /// mt.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool oo(Cmaxwell.Cpointer* d)
    {
        int vl;
        if (d->mn == 0)
            vl = 1;
        else
            vl = 0;
        bool dy = vl != 0;
        return dy;
    }
    /// <summary>
    /// Returns the raw native pointer stored in mn without checking it, so callers should test oo
    /// first.
    /// </summary>
    internal static unsafe void* op(Cmaxwell.Cpointer* d)
    {
        void* dp = (void*)(d->mn);
        return dp;
    }
    /// <summary>
    /// Camera, object and material records reset only the base fields through mt; they do not clear
    /// mp the way mu does.
    /// </summary>
    internal static unsafe Cmaxwell.Ccamera* os(Cmaxwell.Ccamera* d)
    {
        mt((Cmaxwell.Cpointer*)(d));
        return d;
    }
    /// <summary>
    /// Deletes the native camera that the wrapper's mn field holds.
    /// </summary>
    internal static unsafe void ot(WeldatixMaxwell3Native.Camera* d)
    {
        delete(((Cmaxwell.Ccamera*)(d->mn)));
        return ;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ow(WeldatixMaxwell3Native.Camera* d, uint iStep, double orthoX, double orthoY, double orthoZoom, double focalLength, double fStop)
    {
        bool vo = true;
        return vo;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool oy(WeldatixMaxwell3Native.Camera* d)
    {
        byte vp;
        if (aby(((Cmaxwell.Ccamera*)(d->mn))) != 0)
            vp = 1;
        else
            vp = 0;
        bool dy = vp != 0;
        return dy;
    }
    internal static unsafe Cmaxwell.Cobject* pc(Cmaxwell.Cobject* d)
    {
        mt((Cmaxwell.Cpointer*)(d));
        return d;
    }
    internal static unsafe void pd(WeldatixMaxwell3Native.Object* d)
    {
        delete(((Cmaxwell.Cobject*)(d->mn)));
        return ;
    }
    /// <summary>
    /// Returns the wrapper's own address, not the native pointer in mn; tc is the helper that
    /// returns mn.
    /// </summary>
    internal static unsafe void* pe(WeldatixMaxwell3Native.Object* d)
    {
        void* lleBase = (void*)d;
        return lleBase;
    }
    /// <summary>
    /// Returns the string pointer that abs yields for the native object; this method allocates no
    /// memory and makes no copy.
    /// </summary>
    internal static unsafe sbyte* pj(WeldatixMaxwell3Native.Object* d)
    {
        sbyte* dp;
        dp = abs(((Cmaxwell.Cobject*)(d->mn)));
        return dp;
    }
    internal static unsafe Cmaxwell.Cmaterial* pl(Cmaxwell.Cmaterial* d)
    {
        mt((Cmaxwell.Cpointer*)(d));
        return d;
    }
    internal static unsafe void pp(WeldatixMaxwell3Native.Object* d, uint nChannelsUVW)
    {
        return ;
    }
    /// <summary>
    /// iTriangle and iChannel are cast to uint, so a negative index such as -1 becomes 4294967295
    /// before it reaches abl.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool pr(WeldatixMaxwell3Native.Object* d, int iTriangle, int iChannel, float u1, float v1, float w1, float u2, float v2, float w2, float u3, float v3, float w3)
    {
        int lv;
        // Any nonzero result from abl counts as success here, while the hide and exclude setters
        // below accept only a result of exactly 1.
        if (abl(((Cmaxwell.Cobject*)(d->mn)), (uint)iTriangle, (uint)iChannel, u1, v1, w1, u2, v2, w2, u3, v3, w3) != 0)
            lv = 1;
        else
            lv = 0;
        bool dy = lv != 0;
        return dy;
    }
    internal static unsafe void qb(WeldatixMaxwell3Native.Object* d, bool* doDirectCausticsReflection, bool* doDirectCausticsRefraction, bool* doIndirectCausticsReflection, bool* doIndirectCausticsRefraction)
    {
        return ;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool qm(WeldatixMaxwell3Native.Object* d, [MarshalAs(UnmanagedType.U1)] bool hide)
    {
        int vo;
        // Only a return of exactly 1 gives true; 0, 2 or a negative result all give false. The
        // four other wrappers in this group follow the same rule.
        if (aap(((Cmaxwell.Cobject*)(d->mn)), hide) == 1)
            vo = 1;
        else
            vo = 0;
        bool dy = vo != 0;
        return dy;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool qn(WeldatixMaxwell3Native.Object* d, [MarshalAs(UnmanagedType.U1)] bool hide)
    {
        int vp;
        if (aao(((Cmaxwell.Cobject*)(d->mn)), hide) == 1)
            vp = 1;
        else
            vp = 0;
        bool dy = vp != 0;
        return dy;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool qo(WeldatixMaxwell3Native.Object* d, [MarshalAs(UnmanagedType.U1)] bool hide)
    {
        int iret;
        if (aan(((Cmaxwell.Cobject*)(d->mn)), hide) == 1)
            iret = 1;
        else
            iret = 0;
        bool dy = iret != 0;
        return dy;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool qp(WeldatixMaxwell3Native.Object* d, [MarshalAs(UnmanagedType.U1)] bool hide)
    {
        int iret;
        if (aam(((Cmaxwell.Cobject*)(d->mn)), hide) == 1)
            iret = 1;
        else
            iret = 0;
        bool dy = iret != 0;
        return dy;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool qq(WeldatixMaxwell3Native.Object* d, [MarshalAs(UnmanagedType.U1)] bool exclude)
    {
        int iret;
        if (aal(((Cmaxwell.Cobject*)(d->mn)), exclude) == 1)
            iret = 1;
        else
            iret = 0;
        bool dy = iret != 0;
        return dy;
    }
    /// <summary>
    /// The uuid string is passed straight to aaj, and any nonzero result from it gives true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool qs(WeldatixMaxwell3Native.Object* d, sbyte* uuid)
    {
        byte vn;
        if (aaj(((Cmaxwell.Cobject*)(d->mn)), uuid) != 0)
            vn = 1;
        else
            vn = 0;
        bool dy = vn != 0;
        return dy;
    }
    /// <summary>
    /// Runs oe on the four consecutive elements starting at ms, so ms must have room for at least
    /// four elements.
    /// </summary>
    internal static unsafe al* qt(al* d)
    {
        oe(&(&d->ms)[0]);
        oe(&(&d->ms)[1]);
        oe(&(&d->ms)[2]);
        oe(&(&d->ms)[3]);
        return d;
    }
    internal static unsafe Cmaxwell.Cbsdf* qv(Cmaxwell.Cbsdf* d)
    {
        mu((Cmaxwell.CmaterialPointer*)(d));
        return d;
    }
    /// <summary>
    /// Copies a NUL-terminated string from *buffer into the caller's storage, then moves *buffer
    /// past the terminator. For "abc", ln is 3 and the cursor moves 4 bytes. The destination must
    /// be large enough.
    /// </summary>
    internal static unsafe void qw(byte** buffer, sbyte* @string)
    {
        int ln;
        ln = (int)(strlen(((sbyte*)(*buffer))));
        strcpy(@string, ((sbyte*)(*buffer)));
        *buffer = *buffer + (ln + 1);
        return ;
    }
    /// <summary>
    /// Reads a texture channel from a byte stream in this order: a used flag, a NUL-terminated
    /// string, an int index, two flag bytes, four doubles, a flag byte and five doubles. It then
    /// stores the advanced cursor back to *serial.
    /// </summary>
    internal static unsafe WeldatixMaxwell3Native.TextureChannelParam* na(WeldatixMaxwell3Native.TextureChannelParam* d, byte** serial)
    {
        byte* lp = *serial;
        int vp;
        byte iret;
        byte vq;
        byte vr;
        // Any nonzero byte becomes 1, so the flag fields only ever hold 0 or 1.
        if (*lp != 0)
            iret = 1;
        else
            iret = 0;
        d->isUsed = iret;
        lp = lp + 1;
        // The string is read at its real length, not a fixed slot. For "ab", the string covers
        // offsets 1 to 3 including the terminator, and the index starts at offset 4.
        vp = (int)(strlen(((sbyte*)(lp))));
        // The texture string is a new malloc copy that this struct owns; it does not point into
        // the source buffer.
        d->textureStr = ((sbyte*)(malloc(((uint)(vp + 1)))));
        strcpy(d->textureStr, ((sbyte*)(lp)));
        lp = lp + (vp + 1);
        // The int and double fields are read directly from the byte position, with no alignment
        // step.
        d->index = *(int*)lp;
        lp = lp + 4;
        if (*lp != 0)
            vq = 1;
        else
            vq = 0;
        d->buildHasAlpha = vq;
        lp = lp + 1;
        if (*lp != 0)
            vr = 1;
        else
            vr = 0;
        d->buildLinear = vr;
        lp = lp + 1;
        // u comes before v for tile and offset, even though the default initializer assigns them
        // in the other order.
        d->uTile = *(double*)lp;
        lp = lp + 8;
        d->vTile = *(double*)lp;
        lp = lp + 8;
        d->uOffset = *(double*)lp;
        lp = lp + 8;
        d->vOffset = *(double*)lp;
        lp = lp + 8;
        // vr is reused here for the randomOffsetGlobal flag that sits between the offset doubles
        // and the vary doubles.
        if (*lp != 0)
            vr = 1;
        else
            vr = 0;
        d->randomOffsetGlobal = vr;
        lp = lp + 1;
        // Five doubles follow in order: u vary, v vary, u tilt, v tilt, intensity.
        d->uOffsetVary = *(double*)lp;
        lp = lp + 8;
        d->vOffsetVary = *(double*)lp;
        lp = lp + 8;
        d->uOffsetVaryTilt = *(double*)lp;
        lp = lp + 8;
        d->vOffsetVaryTilt = *(double*)lp;
        lp = lp + 8;
        d->intensity = *(double*)lp;
        lp = lp + 8;
        *serial = lp;
        return d;
    }
    /// <summary>
    /// Writes a texture channel into a buffer with a fixed layout: the string takes a 1024-byte
    /// slot, so the texture fields always fill 1104 bytes.
    /// </summary>
    internal static unsafe void rb(WeldatixMaxwell3Native.TextureChannelParam* d, byte* buffer)
    {
        *buffer = d->isUsed;
        buffer = buffer + 1;
        // strcpy writes only the string and its terminator; the rest of the 1024-byte slot is left
        // as it was, and longer strings must not be stored.
        strcpy(((sbyte*)(buffer)), d->textureStr);
        // Skips the whole fixed slot regardless of the string's length, so every later field has a
        // constant offset; the index, for example, is always at byte 1025.
        buffer = buffer + 1024;
        *(int*)buffer = d->index;
        buffer = buffer + 4;
        *buffer = d->buildHasAlpha;
        buffer = buffer + 1;
        *buffer = d->buildLinear;
        buffer = buffer + 1;
        *(double*)buffer = (double)(d->uTile);
        buffer = buffer + 8;
        *(double*)buffer = (double)(d->vTile);
        buffer = buffer + 8;
        *(double*)buffer = (double)(d->uOffset);
        buffer = buffer + 8;
        *(double*)buffer = (double)(d->vOffset);
        buffer = buffer + 8;
        *buffer = d->randomOffsetGlobal;
        buffer = buffer + 1;
        *(double*)buffer = (double)(d->uOffsetVary);
        buffer = buffer + 8;
        *(double*)buffer = (double)(d->vOffsetVary);
        buffer = buffer + 8;
        *(double*)buffer = (double)(d->uOffsetVaryTilt);
        buffer = buffer + 8;
        *(double*)buffer = (double)(d->vOffsetVaryTilt);
        buffer = buffer + 8;
        *(double*)buffer = (double)(d->intensity);
        buffer = buffer + 8;
        return ;
    }
    /// <summary>
    /// Reads the texture fields through na, which advances *serial, then takes the extra double
    /// from the updated cursor.
    /// </summary>
    internal static unsafe WeldatixMaxwell3Native.DoubleChannelParam* nb(WeldatixMaxwell3Native.DoubleChannelParam* d, byte** serial)
    {
        // Must run before lp is loaded, because na is what moves *serial past the variable-length
        // texture fields.
        na((WeldatixMaxwell3Native.TextureChannelParam*)(d), serial);
        byte* lp = *serial;
        d->value = *(double*)lp;
        lp = lp + 8;
        *serial = lp;
        return d;
    }
    /// <summary>
    /// Writes the texture fields, then the value double at offset 1104, for 1112 bytes in total.
    /// </summary>
    internal static unsafe void rc(WeldatixMaxwell3Native.DoubleChannelParam* d, byte* buffer)
    {
        rb((WeldatixMaxwell3Native.TextureChannelParam*)(d), buffer);
        // 1 + 1024 + 4 + 1 + 1 + 32 + 1 + 40 = 1104, the fixed size rb writes; it has to change
        // whenever rb's layout changes.
        buffer = buffer + (1 + 1024 + 4 + 1 + 1 + 4 * 8 + 1 + 5 * 8);
        *(double*)buffer = (double)(d->value);
        buffer = buffer + 8;
        return ;
    }
    /// <summary>
    /// Same layout as rc, except that three colour bytes follow at offset 1104 instead of a double,
    /// for 1107 bytes in total.
    /// </summary>
    internal static unsafe void re(WeldatixMaxwell3Native.ColorChannelParam* d, byte* buffer)
    {
        rb((WeldatixMaxwell3Native.TextureChannelParam*)(d), buffer);
        buffer = buffer + (1 + 1024 + 4 + 1 + 1 + 4 * 8 + 1 + 5 * 8);
        om(d->value, buffer);
        return ;
    }
    internal static unsafe void rg(WeldatixMaxwell3Native.Material* d)
    {
        delete(((Cmaxwell.Cmaterial*)(d->mn)));
        return ;
    }
    /// <summary>
    /// Material and layer queries count a native result as true only when it is exactly 1.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ri(WeldatixMaxwell3Native.Material* d)
    {
        int iret;
        if (adj(((Cmaxwell.Cmaterial*)(d->mn))) == 1)
            iret = 1;
        else
            iret = 0;
        bool dy = iret != 0;
        return dy;
    }
    internal static unsafe sbyte* rj(WeldatixMaxwell3Native.Material* d)
    {
        sbyte* dp;
        dp = adi(((Cmaxwell.Cmaterial*)(d->mn)));
        return dp;
    }
    internal static unsafe sbyte* rk(WeldatixMaxwell3Native.Material* d)
    {
        sbyte* dp = null;
        return dp;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool rl(WeldatixMaxwell3Native.Material* d)
    {
        int iret;
        if (adh(((Cmaxwell.Cmaterial*)(d->mn))) == 1)
            iret = 1;
        else
            iret = 0;
        bool dy = iret != 0;
        return dy;
    }
    internal static unsafe void ry(WeldatixMaxwell3Native.Material* d, uint index)
    {
        return ;
    }
    internal static unsafe uint rz(WeldatixMaxwell3Native.Material* d)
    {
        uint iret = 0;
        return iret;
    }
    internal static unsafe void sd(WeldatixMaxwell3Native.Material* d, WeldatixMaxwell3Native.Color* color)
    {
        return ;
    }
    internal static unsafe void se(WeldatixMaxwell3Native.Material* d, byte* values)
    {
        return ;
    }
    internal static unsafe Cmaxwell.CmaterialLayer* sn(Cmaxwell.CmaterialLayer* d)
    {
        mu((Cmaxwell.CmaterialPointer*)(d));
        return d;
    }
    internal static unsafe void so(WeldatixMaxwell3Native.MaterialLayer* d)
    {
        delete(((Cmaxwell.CmaterialLayer*)(d->mn)));
        return ;
    }
    internal static unsafe byte sq(WeldatixMaxwell3Native.MaterialLayer* d)
    {
        byte iret = 0;
        return iret;
    }
    internal static unsafe void ss(WeldatixMaxwell3Native.MaterialLayer* d, byte* values)
    {
        return ;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sz(WeldatixMaxwell3Native.MaterialLayer* d)
    {
        int iret;
        if (acd(((Cmaxwell.CmaterialLayer*)(d->mn))) == 1)
            iret = 1;
        else
            iret = 0;
        bool dy = iret != 0;
        return dy;
    }
    /// <summary>
    /// Gives typed access to the native object pointer held in mn, with no null check.
    /// </summary>
    internal static unsafe Cmaxwell.Cobject* tc(WeldatixMaxwell3Native.Object* d)
    {
        Cmaxwell.Cobject* dp = (Cmaxwell.Cobject*)(d->mn);
        return dp;
    }
    /// <summary>
    /// Callback that ignores its arguments and always returns 1.
    /// </summary>
    internal static unsafe byte td(byte isError, sbyte* pMethod, sbyte* pError, void* pValue)
    {
        byte vn = 1;
        return vn;
    }
    /// <summary>
    /// Forwards the error flag, method and message to tf only when hr is set, and returns 1 whether
    /// or not it forwarded them.
    /// </summary>
    internal static unsafe byte te(byte isError, sbyte* pMethod, sbyte* pError, void* pValue)
    {
        if (hr != null)
            tf(hr, isError, pMethod, pError);
        byte vn = 1;
        return vn;
    }
    /// <summary>
    /// Both version helpers pass the caller's string straight on and ignore the wrapper pointer d.
    /// </summary>
    internal static unsafe void tg(WeldatixMaxwell3Native.Maxwell* d, sbyte* ver)
    {
        afg(ver);
        return ;
    }
    internal static unsafe void th(WeldatixMaxwell3Native.Maxwell* d, sbyte* ver)
    {
        aff(ver);
        return ;
    }
    /// <summary>
    /// Returns afe's float for the native object in mn; nothing is cached.
    /// </summary>
    internal static unsafe float ti(WeldatixMaxwell3Native.Maxwell* d)
    {
        float dy;
        dy = afe(((Cmaxwell.Cmaxwell*)(d->mn)));
        return dy;
    }
    /// <summary>
    /// Compares afb's result with true, so it returns true exactly when afb reports true for the
    /// extension.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool tn(WeldatixMaxwell3Native.Maxwell* d, sbyte* pExtension)
    {
        bool lv = true;
        int iret;
        if (afb(pExtension) == lv)
            iret = 1;
        else
            iret = 0;
        bool dy;
        bool vo = iret != 0;
        dy = vo;
        return dy;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool to(WeldatixMaxwell3Native.Maxwell* d)
    {
        bool dy;
        // Reads byte 4 of the wrapper struct directly, so this depends on the struct's memory
        // layout staying the same.
        dy = ((byte*)(d))[4] != 0;
        return dy;
    }
    internal static unsafe void tq(WeldatixMaxwell3Native.Maxwell* d, sbyte* ver)
    {
        // Copies the NUL-terminated text that starts at byte 5 of the wrapper into ver; ver must
        // be large enough to hold it.
        strcpy((sbyte*)ver, ((sbyte*)(d) + 5));
        return ;
    }
    internal static unsafe void tr(WeldatixMaxwell3Native.Maxwell* d)
    {
        afa(((Cmaxwell.Cmaxwell*)(d->mn)));
        return ;
    }
    internal static unsafe void ts(WeldatixMaxwell3Native.Maxwell* d)
    {
        aez(((Cmaxwell.Cmaxwell*)(d->mn)));
        return ;
    }
    /// <summary>
    /// Performs afa then aez in that order, the same as calling tr followed by ts.
    /// </summary>
    internal static unsafe void tt(WeldatixMaxwell3Native.Maxwell* d)
    {
        afa(((Cmaxwell.Cmaxwell*)(d->mn)));
        aez(((Cmaxwell.Cmaxwell*)(d->mn)));
        return ;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool tu(WeldatixMaxwell3Native.Maxwell* d, sbyte* pName)
    {
        bool vp = false;
        bool dy = vp;
        return dy;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool tv(WeldatixMaxwell3Native.Maxwell* d)
    {
        int iret;
        if (aey(((Cmaxwell.Cmaxwell*)(d->mn))) == 1)
            iret = 1;
        else
            iret = 0;
        bool dy = iret != 0;
        return dy;
    }
    /// <summary>
    /// The type, path and bit-depth pointers go straight to aer, and only a result of exactly 1
    /// counts as success.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ty(WeldatixMaxwell3Native.Maxwell* d, sbyte* pType, sbyte* pPath, byte* outputBitDepthMode)
    {
        int iRet;
        if (aer(((Cmaxwell.Cmaxwell*)(d->mn)), pType, pPath, outputBitDepthMode) == 1)
            iRet = 1;
        else
            iRet = 0;
        bool dy;
        bool vn = iRet != 0;
        dy = vn;
        return dy;
    }
    internal static unsafe WeldatixMaxwell3Native.Camera* ua(WeldatixMaxwell3Native.Maxwell* d)
    {
        WeldatixMaxwell3Native.Camera* dp = null;
        return dp;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ue(WeldatixMaxwell3Native.Maxwell* d, float* direction)
    {
        bool lv = true;
        return lv;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool uf(WeldatixMaxwell3Native.Maxwell* d, double* zenith, double* azimuth)
    {
        bool lv = true;
        return lv;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ug(WeldatixMaxwell3Native.Maxwell* d, byte* hdrRgb, byte* ldrRgb, float* direction)
    {
        bool lv = true;
        return lv;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool uq(WeldatixMaxwell3Native.Maxwell* d, sbyte* pLayerName, sbyte* pBitmapFileName, bool* useSkyActive, bool* sphericalMapping, bool* interpolate, double* intensity, double* uTile, double* vTile, double* uTileOffset, double* vTileOffset)
    {
        bool lv = true;
        return lv;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool uv(WeldatixMaxwell3Native.Maxwell* d, sbyte* paramenterName, sbyte* val)
    {
        bool lv = true;
        // adx's result is not checked, so this returns true even when the call fails; the 0u
        // argument is passed unchanged.
        adx(((Cmaxwell.Cmaxwell*)(d->mn)), paramenterName, 0u, (void*)val);
        return lv;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ux(WeldatixMaxwell3Native.Maxwell* d, sbyte* path)
    {
        int iret;
        bool dy;
        if (adv(((Cmaxwell.Cmaxwell*)(d->mn)), path) == 1)
            iret = 1;
        else
            iret = 0;

        bool vo = iret != 0;
        dy = vo;
        return dy;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool uy(WeldatixMaxwell3Native.Maxwell* d, double monitorGamma, double burn)
    {
        int iret;
        bool dy;
        if (adu(((Cmaxwell.Cmaxwell*)(d->mn)), monitorGamma, burn) == 1)
            iret = 1;
        else
            iret = 0;

        bool vo = iret != 0;
        dy = vo;
        return dy;
    }
    /// <summary>
    /// Reads both pointed-to values and passes them by value to adu, the same call uy makes; both
    /// pointers must be valid.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool uz(WeldatixMaxwell3Native.Maxwell* d, double* monitorGamma, double* burn)
    {
        int iret;
        bool dy;
        if (adu(((Cmaxwell.Cmaxwell*)(d->mn)), *monitorGamma, *burn) == 1)
            iret = 1;
        else
            iret = 0;

        bool vo = iret != 0;
        dy = vo;
        return dy;
    }
    internal static unsafe int vd(WeldatixMaxwell3Native.Maxwell* d)
    {
        int dy = 0;
        return dy;
    }
    /// <summary>
    /// Sets the four ms entries to the origin followed by the unit vectors (1,0,0), (0,1,0) and
    /// (0,0,1).
    /// </summary>
    internal static unsafe void vh(al* d)
    {
        of(&(&d->ms)[0], 0.0, 0.0, 0.0);
        of(&(&d->ms)[1], 1.0, 0.0, 0.0);
        of(&(&d->ms)[2], 0.0, 1.0, 0.0);
        of(&(&d->ms)[3], 0.0, 0.0, 1.0);
        return ;
    }
    internal static unsafe void vi(WeldatixMaxwell3Native.Bsdf* d)
    {
        delete(((Cmaxwell.Cbsdf*)(d->mp)));
        return ;
    }
    /// <summary>
    /// Entry point that casts the untyped handle and, when it is non-null, destroys it with vj
    /// using flag 1; a null handle is ignored.
    /// </summary>
    internal static unsafe void Reflectance_destruct(void* reflectanceP)
    {
        WeldatixMaxwell3Native.Reflectance* d;
        void* dp;
        d = (WeldatixMaxwell3Native.Reflectance*)(reflectanceP);
        if (d != null)
            dp = vj(d, 1u);
        else
            dp = null;
        return ;
    }
    /// <summary>
    /// Runs the member cleanup in nk first. Bit 0 of t then decides whether the wrapper's own
    /// memory is freed too: flag 1 frees it, flag 0 keeps it.
    /// </summary>
    internal static unsafe void* vj(WeldatixMaxwell3Native.Reflectance* d, uint t)
    {
        nk(d);
        // The returned pointer is the same address whether or not it was just freed, so callers
        // must not use it after flag 1.
        if ((t & 1u) != 0u)
            delete(((void*)(d)));
        void* dp = (void*)(d);
        return dp;
    }
    /// <summary>
    /// Fills colorChannel with the 1107-byte layout that re writes, from the channel that nl
    /// returns for id.
    /// </summary>
    internal static unsafe void Reflectance_GetColorChannel(void* reflectanceP, sbyte* id, byte* colorChannel)
    {
        WeldatixMaxwell3Native.ColorChannelParam* lp;
        WeldatixMaxwell3Native.Reflectance* t = (WeldatixMaxwell3Native.Reflectance*)(reflectanceP);
        lp = nl(t, id);
        re(lp, (byte*)(colorChannel));
        return ;
    }
    internal static unsafe void Reflectance_getValues(void* reflectanceP, byte* values)
    {
        WeldatixMaxwell3Native.Reflectance* d = (WeldatixMaxwell3Native.Reflectance*)(reflectanceP);
        return ;
    }
    /// <summary>
    /// Casts the handle and hands the raw values buffer on to np.
    /// </summary>
    internal static unsafe void Reflectance_setValues(void* reflectanceP, byte* values)
    {
        WeldatixMaxwell3Native.Reflectance* d = (WeldatixMaxwell3Native.Reflectance*)(reflectanceP);
        np(d, (byte*)(values));
        return ;
    }
    /// <summary>
    /// Same null-checked pattern as Reflectance_destruct, using vk with flag 1 to free both the
    /// native bsdf and the wrapper.
    /// </summary>
    internal static unsafe void Bsdf_destruct(void* bsdfP)
    {
        WeldatixMaxwell3Native.Bsdf* d;
        void* dp;
        d = (WeldatixMaxwell3Native.Bsdf*)(bsdfP);
        if (d != null)
            dp = vk(d, 1u);
        else
            dp = null;
        return ;
    }
    /// <summary>
    /// Deletes the native bsdf through vi. When bit 0 of t is set, the wrapper itself is deleted
    /// afterwards.
    /// </summary>
    internal static unsafe void* vk(WeldatixMaxwell3Native.Bsdf* d, uint t)
    {
        vi(d);
        if ((t & 1u) != 0u)
            delete(((void*)(d)));
        void* dp = (void*)(d);
        return dp;
    }
    /// <summary>
    /// The handle functions below cast bsdfP to a Bsdf wrapper and return what their helper gives
    /// back, cast to an untyped pointer where needed.
    /// </summary>
    internal static unsafe void* Bsdf_getReflectance(void* bsdfP)
    {
        void* tmp;
        WeldatixMaxwell3Native.Bsdf* t = (WeldatixMaxwell3Native.Bsdf*)(bsdfP);
        tmp = (void*)(nq(t));
        return tmp;
    }
    /// <summary>
    /// Writes the double channel that nr returns for id into buffer using rc's 1112-byte layout.
    /// </summary>
    internal static unsafe void vl(void* bsdfP, sbyte* id, byte* buffer)
    {
        WeldatixMaxwell3Native.DoubleChannelParam* lp;
        WeldatixMaxwell3Native.Bsdf* d = (WeldatixMaxwell3Native.Bsdf*)(bsdfP);
        lp = nr(d, id);
        rc(lp, buffer);
        return ;
    }
    internal static unsafe void* Bsdf_addCoating(void* bsdfP)
    {
        void* tmp;
        WeldatixMaxwell3Native.Bsdf* t = (WeldatixMaxwell3Native.Bsdf*)(bsdfP);
        tmp = (void*)(nv(t));
        return tmp;
    }
    /// <summary>
    /// The index is passed to nw unchanged; this method checks no range.
    /// </summary>
    internal static unsafe void* Bsdf_getCoating(void* bsdfP, int index)
    {
        void* tmp;
        WeldatixMaxwell3Native.Bsdf* t = (WeldatixMaxwell3Native.Bsdf*)(bsdfP);
        tmp = (void*)(nw(t, index));
        return tmp;
    }
    /// <summary>
    /// Returns nx's count for the wrapper unchanged.
    /// </summary>
    internal static unsafe int Bsdf_getNumCoatings(void* bsdfP)
    {
        int dy;
        WeldatixMaxwell3Native.Bsdf* t = (WeldatixMaxwell3Native.Bsdf*)(bsdfP);
        dy = nx(t);
        return dy;
    }
}
