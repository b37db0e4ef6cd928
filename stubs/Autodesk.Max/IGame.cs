// Stand-in for Autodesk.Max (the 3ds Max host's .NET API): IGame, the host's scene-walking layer.
// InitialiseIGame(node) makes that node the one top-level node; every node below it is an IGame node,
// with an IGame object when it has an object (a TriObject is a mesh) and an IGame material for its
// standard material (one IGame material per material, as long as the scene is initialised).
using System.Collections.Generic;
using Autodesk.Max.Wrappers;

namespace Autodesk.Max
{
    public enum PropType { FloatProp, IntProp, Point3Prop, Point4Prop }

    public static class IGameObject
    {
        public enum MaxType { Unknown, Tri }
        public enum ObjectTypes { Unknown, Light, Mesh, Spline, Camera, Helper }
    }

    public static class IGameConversionManager
    {
        public enum CoordSystem { Max, Ogl }
    }

    public interface IIGameConversionManager
    {
        IGameConversionManager.CoordSystem CoordSystem { get; set; }
    }

    public interface IIGameProperty
    {
        PropType GetType_ { get; }
        bool GetPropertyValue(IPoint3 value, int t);
        bool GetPropertyValue(IPoint4 value, int t);
        bool GetPropertyValue(ref float value, int t, bool percent);
        bool GetPropertyValue(ref int value, int t);
    }

    public interface IIGameMaterial
    {
        string MaterialName { get; }
        string ClassName { get; }
        IMtl MaxMaterial { get; }
        bool IsMultiType { get; }
        bool IsSubObjType { get; }
        bool IsEntitySupported { get; }
        int SubMaterialCount { get; }
        IIGameMaterial GetSubMaterial(int i);
        int GetMaterialID(int i);
        IIGameProperty AmbientData { get; }
        IIGameProperty DiffuseData { get; }
        IIGameProperty SpecularData { get; }
        IIGameProperty SpecularLevelData { get; }
        IIGameProperty GlossinessData { get; }
        IIGameProperty OpacityData { get; }
        IIGameProperty EmissiveAmtData { get; }
    }

    public interface IIGameObject
    {
        IGameObject.MaxType MaxType { get; }
        IGameObject.ObjectTypes IGameType { get; }
        bool InitializeData { get; }
    }

    public interface IIGameMesh
    {
        int NumberOfColorVerts { get; }
        int NumberOfAlphaVerts { get; }
        int NumberOfIllumVerts { get; }
    }

    public interface IIGameSkin
    {
        int TotalBoneCount { get; }
        IINode GetBone(int i, bool local);
    }

    public interface IIBipMaster
    {
        uint ActiveModes { get; }
        void BeginModes(uint modes, int redraw);
        void EndModes(uint modes, int redraw);
    }

    public interface IIGameNode
    {
        string Name { get; }
        IINode MaxNode { get; }
        int ChildCount { get; }
        IIGameNode GetNodeChild(int i);
        IIGameObject IGameObject { get; }
        void ReleaseIGameObject();
        IIGameMaterial NodeMaterial { get; }
    }

    public interface IIGameScene
    {
        bool InitialiseIGame(IINode root, bool hierarchy);
        void SetStaticFrame(int frame);
        int TopLevelNodeCount { get; }
        IIGameNode GetTopLevelNode(int i);
        void ReleaseIGame();
    }

    public class IGameConversionManagerImpl : IIGameConversionManager
    {
        public IGameConversionManager.CoordSystem CoordSystem { get; set; }
    }

    public class GameProperty : IIGameProperty
    {
        private IPoint3 point;
        private float number;

        public GameProperty(IPoint3 point) { this.point = point; GetType_ = PropType.Point3Prop; }
        public GameProperty(float number) { this.number = number; GetType_ = PropType.FloatProp; }

        public PropType GetType_ { get; private set; }

        public bool GetPropertyValue(IPoint3 value, int t)
        {
            if (point == null) return false;
            value.X = point.X; value.Y = point.Y; value.Z = point.Z;
            return true;
        }

        public bool GetPropertyValue(IPoint4 value, int t) { return false; }

        public bool GetPropertyValue(ref float value, int t, bool percent)
        {
            if (point != null) return false;
            value = number;
            return true;
        }

        public bool GetPropertyValue(ref int value, int t)
        {
            if (point != null) return false;
            value = (int)number;
            return true;
        }
    }

    public class GameMaterial : IIGameMaterial
    {
        private IMtl mtl;

        public GameMaterial(IMtl mtl) { this.mtl = mtl; }

        private StdMat Std { get { return mtl as StdMat; } }

        public string MaterialName { get { return mtl.Name; } }
        public string ClassName { get { return Std != null ? "Standard" : mtl.GetType().Name; } }
        public IMtl MaxMaterial { get { return mtl; } }
        public bool IsMultiType { get { return false; } }
        public bool IsSubObjType { get { return false; } }
        public bool IsEntitySupported { get { return Std != null; } }
        public int SubMaterialCount { get { return 0; } }
        public IIGameMaterial GetSubMaterial(int i) { return null; }
        public int GetMaterialID(int i) { return i; }
        public IIGameProperty AmbientData { get { return Std == null ? null : new GameProperty(Std.Ambient); } }
        public IIGameProperty DiffuseData { get { return Std == null ? null : new GameProperty(Std.Diffuse); } }
        public IIGameProperty SpecularData { get { return Std == null ? null : new GameProperty(Std.Specular); } }
        public IIGameProperty SpecularLevelData { get { return Std == null ? null : new GameProperty(Std.SpecularLevel); } }
        public IIGameProperty GlossinessData { get { return Std == null ? null : new GameProperty(Std.Glossiness); } }
        public IIGameProperty OpacityData { get { return Std == null ? null : new GameProperty(Std.Opacity); } }
        public IIGameProperty EmissiveAmtData { get { return Std == null ? null : new GameProperty(Std.SelfIllum); } }
    }

    public class GameObject : IIGameObject
    {
        private IObject obj;

        public GameObject(IObject obj) { this.obj = obj; }

        public IGameObject.MaxType MaxType { get { return obj is TriObject ? IGameObject.MaxType.Tri : IGameObject.MaxType.Unknown; } }
        public IGameObject.ObjectTypes IGameType { get { return obj is TriObject ? IGameObject.ObjectTypes.Mesh : IGameObject.ObjectTypes.Unknown; } }
        public bool InitializeData { get { return true; } }
    }

    public class GameNode : IIGameNode
    {
        private IGameScene scene;
        private IINode node;
        private List<GameNode> children;
        private GameObject gameObject;

        public GameNode(IGameScene scene, IINode node)
        {
            this.scene = scene;
            this.node = node;
            children = new List<GameNode>();
            for (int i = 0; i < node.NumberOfChildren; i++)
                children.Add(new GameNode(scene, node.GetChildNode(i)));
        }

        public string Name { get { return node.Name; } }
        public IINode MaxNode { get { return node; } }
        public int ChildCount { get { return children.Count; } }
        public IIGameNode GetNodeChild(int i) { return children[i]; }

        public IIGameObject IGameObject
        {
            get
            {
                IObject obj = node.EvalWorldState(0, false).Obj;
                if (gameObject == null && obj != null)
                    gameObject = new GameObject(obj);
                return gameObject;
            }
        }

        public void ReleaseIGameObject() { gameObject = null; }

        public IIGameMaterial NodeMaterial
        {
            get
            {
                IMtl mtl = (node as Node)?.Mtl;
                return mtl == null ? null : scene.MaterialOf(mtl);
            }
        }
    }

    public class IGameScene : IIGameScene
    {
        private List<GameNode> top = new List<GameNode>();
        private Dictionary<IMtl, GameMaterial> materials = new Dictionary<IMtl, GameMaterial>();

        public int StaticFrame;

        public bool InitialiseIGame(IINode root, bool hierarchy)
        {
            top.Clear();
            materials.Clear();
            top.Add(new GameNode(this, root));
            return true;
        }

        public void SetStaticFrame(int frame) { StaticFrame = frame; }
        public int TopLevelNodeCount { get { return top.Count; } }
        public IIGameNode GetTopLevelNode(int i) { return top[i]; }

        public void ReleaseIGame()
        {
            top.Clear();
            materials.Clear();
        }

        internal GameMaterial MaterialOf(IMtl mtl)
        {
            GameMaterial m;
            if (!materials.TryGetValue(mtl, out m))
                materials[mtl] = m = new GameMaterial(mtl);
            return m;
        }
    }
}
