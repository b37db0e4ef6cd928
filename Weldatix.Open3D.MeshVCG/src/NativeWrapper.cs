/*
 * Base class that gives each native-backed object a pointer and a single teardown path. Subclasses
 * set nativeClassPtr in their constructor and implement NativeDestructor. Dispose, whether called
 * directly or by the finalizer, runs NativeDestructor at most once. Live-instance counts are kept
 * per runtime type name.
 */
using System;
using System.Collections.Generic;

namespace Weldatix.Open3D.MeshVCG
{
    /// <summary>
    /// Owns a native object pointer and frees it once, through Dispose or the finalizer. The instance
    /// counters are synchronized; the native object dictionary is not.
    /// </summary>
    public abstract class NativeWrapper : IDisposable
    {
        protected IntPtr nativeClassPtr;
        public IntPtr NativeClassPtr { get { return nativeClassPtr; } }

        protected abstract void NativeDestructor();
        private bool disposed = false;
        private static Dictionary<IntPtr, NativeWrapper> nativeObjects = new Dictionary<IntPtr, NativeWrapper>();
        private static Dictionary<String, int> instancesCounters = new Dictionary<string, int>();

        /// <summary>
        /// The counter key is the runtime type's short Name, so types with the same name in
        /// different namespaces share one count.
        /// </summary>
        public NativeWrapper()
        {
            var t = this.GetType();
            lock (NativeWrapper.instancesCounters)
            {
                if (NativeWrapper.instancesCounters.ContainsKey(t.Name)) NativeWrapper.instancesCounters[t.Name]++;
                else NativeWrapper.instancesCounters.Add(t.Name, 1);
            }
        }
        public NativeWrapper(IntPtr nativePtr) : this()
        {
            this.nativeClassPtr = nativePtr;
        }

        /// <summary>
        /// Dispose does not call GC.SuppressFinalize, so this runs even after an explicit Dispose;
        /// the instance count drops only here.
        /// </summary>
        ~NativeWrapper()
        {
            this.Dispose();
            var t = this.GetType();
            lock (NativeWrapper.instancesCounters)
            {
                NativeWrapper.instancesCounters[t.Name]--;
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                // The flag is set before the native teardown, so a second Dispose, including the
                // finalizer's, never frees the pointer again.
                disposed = true;
                if (NativeWrapper.nativeObjects.ContainsKey(this.nativeClassPtr)) NativeWrapper.nativeObjects.Remove(this.nativeClassPtr);
                NativeDestructor();
            }
        }

        protected static void RegisterObject(NativeWrapper nativeObject)
        {
        }

        public static NativeWrapper GetObject(IntPtr nativeObjectPtr)
        {
            if (NativeWrapper.nativeObjects.ContainsKey(nativeObjectPtr)) return NativeWrapper.nativeObjects[nativeObjectPtr];
            else return null;
        }
    }
}
