/*
 * Registers a 3ds Max utility plugin. The descriptor keeps the global interface and builds a fixed
 * class ID. It reports the category, class name and Utility superclass that Max uses to list the
 * plugin, and it creates a utility object on request.
 */
using Autodesk.Max;
using Autodesk.Max.Plugins;

namespace Weldatix.Plugin.MAX.Core.Max
{
    public class Descriptor_UtilityObj : ClassDesc2
    {
        protected IGlobal _global;
        internal static IClass_ID _classID;

        public IGlobal Global { get { return _global; } }

        public Descriptor_UtilityObj(IGlobal global)
        {
            _global = global;
            // _classID is static, so each descriptor that is constructed overwrites the ID shared
            // by all instances.
            _classID = _global.Class_ID.Create(0x842D8, 0x287B3FF6);
        }

        public override string Category { get { return "Exporter"; } }
        public override IClass_ID ClassID { get { return _classID; } }
        public override string ClassName { get { return "SynolinExporter"; } }
        /// <summary>
        /// Ignores the loading flag and returns a new utility object on every call.
        /// </summary>
        public override object Create(bool loading) { return new O3dExporter_asUtilityObj(); }
        public override bool IsPublic { get { return true; } }

        public override SClass_ID SuperClassID
        {
            get { return SClass_ID.Utility; }
        }
    }

    internal class O3dExporter_asUtilityObj : UtilityObj
    {
        public override void BeginEditParams(IInterface ip, IIUtil iu)
        {
            IINode root = ip.RootNode;
        }

        public override void EndEditParams(IInterface ip, IIUtil iu)
        {
        }
    }
}
