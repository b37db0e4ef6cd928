/*
 * Walks a 3ds Max scene through the IGame interface and turns each exported mesh node into an
 * in-memory ExMesh split into per-material submeshes. ExExporter.exportScene sets up IGame and the
 * output axis convention, decides whether to limit the walk to selected nodes, and recurses
 * through exportNode, which hands each mesh node to writeEntityData. An ExMesh does all of its
 * work in its constructor: it gets a triangle mesh from the node, transforms and scales the
 * positions, reads per-face UVs and groups faces by material id. Materials go through the
 * exporter's one ExMaterialSet, so a material used by several meshes is loaded once and then
 * shared. The results accumulate in meshList and matSet.
 */
using System;
using Autodesk.Max;
using Autodesk.Max.Wrappers;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace Weldatix.Plugin.MAX.Core
{
    /// <summary>
    /// Holds the export state for one run. pIGame is valid only between InitialiseIGame and
    /// ReleaseIGame inside exportScene, and meshList and matSet are never cleared here, so a second
    /// run on the same instance appends to the first run's results.
    /// </summary>
    public class ExExporter
    {
        static private log4net.ILog log = log4net.LogManager.GetLogger("Exporter");
        
        /// <summary>
        /// Counts every non-null node that exportNode visits, whether or not it was exported.
        /// </summary>
        private int nodeCount;

        private IIGameScene pIGame;
        public ParamList m_params = new ParamList();
        private ExScene sceneData;
        /// <summary>
        /// Shared with every ExMesh built in this run, so it acts as the cache that lets each
        /// material be loaded only once.
        /// </summary>
        public ExMaterialSet matSet = new ExMaterialSet();
        public List<ExMesh> meshList = new List<ExMesh>();

        public ExExporter()
        {
        }
        

        /// <summary>
        /// Always returns true. Per-node failures inside the mesh switch are logged by exportNode
        /// and do not stop the run. The walk starts at the children of each top-level IGame node,
        /// so the top-level nodes themselves are never passed to exportNode.
        /// </summary>
        public bool exportScene(bool groupByNode, bool uvInverted, bool _filterSelected)
        {
            // Resets per-run parameters before any node is read, because ExMesh instances built
            // later read m_params.
            m_params.currentRootJoints.Clear();
            m_params.userDefaultMaterial = true;

            pIGame = ExTools.Interface.IGameInterface;
            IINode rootNode = ExTools.GetCOREInterface().RootNode;
            
            // Master scale in meters
            m_params.lum = (float)ExTools.Interface.GetMasterScale(5);
            log.Info("Master Scale: " + m_params.lum);
               
            // IGame must be initialised before SetStaticFrame, the conversion manager or the
            // top-level node calls below, since all of them read from the converted scene.
            pIGame.InitialiseIGame(rootNode, true);

            // Set the export to static pose.
            pIGame.SetStaticFrame(0);

            // Initialize the IGame conversion manager with the coordinate system for the output.
            IIGameConversionManager pConvMgr = ExTools.Interface.ConversionManager;
            // The coordinate system must be chosen before the walk, because it determines how
            // IGame reports the data read during export.
            if (m_params.yUpAxis)
            {
                pConvMgr.CoordSystem = IGameConversionManager.CoordSystem.Ogl;
            }
            else
            {
                pConvMgr.CoordSystem = IGameConversionManager.CoordSystem.Max;
            }

            bool _filter = _filterSelected;
            // A selection filter that matches nothing would export nothing, so the whole tree is
            // scanned first. If no node at any depth is selected, the filter is turned off and the
            // entire scene is exported.
            if (_filter)
            {
                bool hasSel = false;
                for (int tln = 0; tln < pIGame.TopLevelNodeCount; tln++)
                {
                    
                    IIGameNode topNode = pIGame.GetTopLevelNode(tln);
                    for (int iChildIdx = 0; iChildIdx < topNode.ChildCount; ++iChildIdx)
                    {
                        // The |= keeps the flag true once any subtree reports a selection, and
                        // every subtree is still scanned.
                        hasSel |= hasSelection(topNode.GetNodeChild(iChildIdx));
                    }
                }
                if (!hasSel) _filter = false;
            }

            IInterval range = ExTools.GetCOREInterface().AnimRange;

            // sceneData stays null unless scene export is requested, and it is only tested for the
            // log message further down.
            if (m_params.exportScene)
                sceneData = new ExScene();
            for (int tln = 0; tln < pIGame.TopLevelNodeCount; tln++)
            {
                IIGameNode topNode = pIGame.GetTopLevelNode(tln);
                for (int iChildIdx = 0; iChildIdx < topNode.ChildCount; ++iChildIdx)
                {
                    IIGameNode gameNode = topNode.GetNodeChild(iChildIdx);
                    // Children can come back null, so they are skipped rather than dereferenced.
                    if (gameNode != null)
                    {
                        exportNode(gameNode, groupByNode, uvInverted, _filter);
                    }
                }

            }

             if (sceneData != null)
            {
                log.Info("Writing scene file.");
            }

            // Pairs with InitialiseIGame. pIGame must not be used after this call.
            pIGame.ReleaseIGame();

            log.Info("Info: export done.");

            return true;
        }
        /// <summary>
        /// Builds the mesh name from resPrefix followed by the node name, and lets the ExMesh
        /// constructor do all the geometry and material work. With an empty prefix and a node named
        /// Box01, the name is Box01. The mesh is appended to meshList, and the method returns true
        /// in every case that completes.
        /// </summary>
        bool writeEntityData(IIGameNode pGameNode, IIGameObject pGameObject, IIGameMesh pGameMesh, bool groupByNode, bool uvInverted)

        {
            bool val = false;

            string nname = m_params.resPrefix;
            nname += pGameNode.Name;

            // exportNode passes null for pGameMesh, so along that path the vertex colour, alpha
            // and illumination flags in ExMesh keep their default of false.
            var emesh = new ExMesh(m_params, matSet, pGameNode, pGameMesh, nname, true, groupByNode, uvInverted);
            if (m_params.exportMesh)
            {
                log.Info("Writing %s mesh binary..." + pGameNode.Name);            
            }
            meshList.Add(emesh);

            val = true;

            return val;
        }

        /// <summary>
        /// Recursive depth-first test. It is true when this node has an IGame object and its Max
        /// node is selected, or when any descendant passes the same test. A node without an IGame
        /// object can still lead to selected children, so the children are visited either way.
        /// </summary>
        bool hasSelection(IIGameNode pGameNode) 
        {
             bool _ret = false;

             if (pGameNode != null)
             {
                 IIGameObject pGameObj = pGameNode.IGameObject;
                 if (pGameObj != null)
                 {
                     IINode node = pGameNode.MaxNode;
                     if (node.Selected)
                     {
                         _ret = true;
                     }
                 }
                 for (int i = 0; i < pGameNode.ChildCount; ++i)
                 {
                     IIGameNode pGameChild = pGameNode.GetNodeChild(i);
                     if (pGameChild != null)
                     {
                         _ret |= hasSelection(pGameChild);
                     }
                 }
             }


            return _ret;
         }

        /// <summary>
        /// Visits one node and then its children. A node is skipped if it is hidden, if it is
        /// unselected while the filter is on, or if its Max type is Unknown. A skipped node's
        /// children are still visited, so a visible child under a hidden parent is exported. When
        /// the IGame object is null, neither the node nor its children are visited. Always returns
        /// true.
        /// </summary>
        bool exportNode(IIGameNode pGameNode, bool groupByNode, bool uvInverted, bool filterSelected)
        {
            if (pGameNode != null)
            {
                IIGameObject pGameObject = pGameNode.IGameObject;
                if (pGameObject != null)
                {
                    //-----------------------------------------------------------------------
                    // PRETRAVERSAL ACTIONS
                    //-----------------------------------------------------------------------

                    bool bDoExport = true;

                    // Check to see if this is a node that is really part of the max scene or whether it
                    // is just something that IGame adds during scene traversal.
                    IINode pNode = pGameNode.MaxNode;

                    // These checks run only when the IGame node has a Max node. Without one,
                    // bDoExport stays true.
                    if (pNode != null)
                    {
                        if (pNode.IsObjectHidden)
                        {
                            bDoExport = false;
                        }

                        // filterSelected is true only when exportScene found at least one selected
                        // node, so the filter never empties the export.
                        if (!pNode.Selected && filterSelected)                        {
                            bDoExport = false;
                        }

                        // Is this a valid type (TriObject, SplineShape, Light, Camera)
                        if (pGameObject.MaxType == IGameObject.MaxType.Unknown)
                        {
                            log.Error("Unsupported object type for : " + pGameNode.Name + ". Failed to export.");
                            bDoExport = false;
                        }

                    }

                    if (bDoExport)
                    {
                        log.Info("Found node: " + pGameNode.Name);
                        // The try wraps only the type dispatch. An exception from a mesh is logged
                        // and the walk goes on to release the object and visit the children.
                        try
                        {

                            // Only meshes produce output. Light, camera, spline and helper nodes
                            // are recognised and then left out on purpose.
                            switch (pGameObject.IGameType)
                            {
                                case IGameObject.ObjectTypes.Mesh:
                                    {
                                        // InitializeData has to succeed before the mesh data can
                                        // be read. If it fails, the node is quietly skipped.
                                        if (pGameObject.InitializeData)
                                        {
                                            log.Info("Found mesh node: " + pGameNode.Name);
                                            if (!this.writeEntityData(pGameNode, pGameObject, null, groupByNode, uvInverted))
                                                log.Info("Error, mesh skipped");
                                        }
                                        break;
                                    }
                                case IGameObject.ObjectTypes.Light:
                                    {
                                     break;
                                    }

                                case IGameObject.ObjectTypes.Camera:
                                    {break;}

                                case IGameObject.ObjectTypes.Spline:
                                {
                                    break;
                                }

                                case IGameObject.ObjectTypes.Helper:
                                {break;}

                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex.ToString());
                        }
                    }

                    // Need to release the IGameObject. The IGameNode handles that.
                    pGameNode.ReleaseIGameObject();

                    //-----------------------------------------------------------------------
                    // RECURSION -- CALL THIS METHOD FOR THE CHILDREN OF THIS NODE
                    //-----------------------------------------------------------------------
                    for (int i = 0; i < pGameNode.ChildCount; i++)
                    {
                        // Children are visited with the same flags, so the filter decision made in
                        // exportScene applies at every depth.
                        IIGameNode pGameChild = pGameNode.GetNodeChild(i);
                        if (pGameChild != null)
                        {
                            exportNode(pGameChild, groupByNode, uvInverted, filterSelected);
                        }
                    }
                }
                nodeCount++;
            }
            return true;
        }
    }

    /// <summary>
    /// Material settings collected from an IGame material. clear() sets the defaults and load()
    /// fills them in. Colours are Max IPoint4 objects, and the helpers below write into these
    /// objects in place.
    /// </summary>
    public class ExMaterial
    {
        static private log4net.ILog log = log4net.LogManager.GetLogger("ExMaterial");

        /// <summary>
        /// Also serves as the identity key that ExMaterialSet.Get matches on.
        /// </summary>
        public IIGameMaterial m_GameMaterial;

        private string resPrefix;
        public string m_name;
        public MaterialType m_type;
        public IPoint4 m_ambient;
        public IPoint4 m_diffuse;
        public IPoint4 m_specular;
        public IPoint4 m_emissive;
        public Single m_shininess;
        public Single m_opacity;
        public Single m_reflectivity;
        public Single m_normalMul;
        public bool m_lightingOff;              /// Has lighiting
        public bool m_isTransparent;            /// Const Aplha
        public bool m_isTextured;               /// Has textures
        public bool m_isTwoSided;               /// Double side
        public bool m_isWire;                   /// Draw all lines
        public bool m_hasAlpha;                 /// Has a maxtransparency < 1
        public bool m_bPreMultipliedAlpha;
        public bool m_hasDiffuseMap;
        public bool m_hasAmbientMap;
        public bool m_ambientLocked;
        public bool m_hasSpecularMap;
        public bool m_hasReflectionMap;
        public bool m_hasBumpMap;
        /// <summary>
        /// Shading value that load treats as Phong. Any other non-faceted shading keeps the Lambert
        /// type set by clear().
        /// </summary>
        private static int SHADE_PHONG = 0;
        public bool m_AmbIsVertColor;
        public bool m_DiffIsVertColor;

        /// <summary>
        /// Supplies the fallback name when the material has none.
        /// </summary>
        private IIGameNode node;

        public ExMaterial(IIGameNode node, IIGameMaterial pGameMaterial, string resPrefix)
        {
            this.m_GameMaterial = pGameMaterial;
            this.resPrefix = resPrefix;
            this.node = node;
        }
            
        /// <summary>
        /// Default state is Lambert, white ambient and diffuse, black specular and emissive,
        /// opacity 1 and premultiplied alpha. It creates new colour objects, so clearing never
        /// alters a colour object handed out before.
        /// </summary>
        private void clear()
        {
            this.m_type = MaterialType.MT_LAMBERT;
            this.m_lightingOff = false;
            this.m_isTransparent = false;
            this.m_isTextured = false;
            this.m_ambient = ExTools.new_Point4(1.0f,1.0f,1.0f,1.0f);
            this.m_diffuse = ExTools.new_Point4(1.0f,1.0f,1.0f,1.0f);
            this.m_specular = ExTools.new_Point4(0.0f,0.0f,0.0f,1.0f);
            this.m_emissive = ExTools.new_Point4(0.0f,0.0f,0.0f,1.0f);
            this.m_opacity = 1;
            this.m_shininess = 0.0f;
            this.m_reflectivity = 0.0f;
            this.m_normalMul = 1.0f;
            this.m_isTwoSided = false;
            this.m_isWire = false;
            this.m_hasAlpha = false;
            this.m_bPreMultipliedAlpha = true;
            this.m_hasAmbientMap = false;
            m_ambientLocked = false;
            this.m_hasDiffuseMap = false;
            this.m_hasSpecularMap = false;
            this.m_hasReflectionMap = false;
            this.m_hasBumpMap = false;
            this.m_AmbIsVertColor = false;
            this.m_DiffIsVertColor = false;
        }

        /// <summary>
        /// A multi-material with sub-materials is read through sub-material 0 only. Supported and
        /// unsupported materials both go through loadStandardMaterial, and the unsupported case
        /// only adds a log entry. The name falls back from the material name to the node name and
        /// then to Default, which also covers a null material. Always returns true.
        /// </summary>
        public bool load(ParamList pars)
        {
            clear();

            // Taken from the parameters after clear(), so it is the one setting that does not come
            // from the material.
            m_lightingOff = pars.lightingOff;

            if (m_GameMaterial != null)
            {
                IIGameMaterial pGameMaterial = m_GameMaterial;
                if (m_GameMaterial.IsMultiType && m_GameMaterial.SubMaterialCount > 0)
                    pGameMaterial = m_GameMaterial.GetSubMaterial(0);

                if (!pGameMaterial.IsEntitySupported)
                {
                    String Ncname = m_GameMaterial.ClassName;
                    log.Error("Warning: Non supported material, forse std : " + Ncname);
                    loadStandardMaterial(node, pGameMaterial); 
                }
                    

                else
                {
                    loadStandardMaterial(node, pGameMaterial);
                }
            }

            if (m_name == null || m_name == "") m_name = node.Name;
            if (m_name == null || m_name == "") m_name = "Default";

            return true;
        }

        /// <summary>
        /// Writes into the caller's colour object instead of returning a new one, so the field
        /// passed in is updated. A Point4 property is copied whole. A Point3 property takes
        /// m_opacity as alpha, so opacity must be loaded first. Any other property type, or a
        /// failed read, leaves the colour as it was and returns false.
        /// </summary>
        private bool exportColor(IPoint4 color, IIGameProperty pGameProperty)
        {
            if (PropType.Point4Prop == pGameProperty.GetType_)
            {
                IPoint4 diff = ExTools.new_Point4(0,0,0,0);
                if (pGameProperty.GetPropertyValue(diff, 0))
                {
                    color.X = diff.X;
                    color.Y = diff.Y;
                    color.Z = diff.Z;
                    color.W = diff.W;
                    return true;
                }
            }
            else if (PropType.Point3Prop == pGameProperty.GetType_)
            {
                IPoint3 clr = ExTools.new_Point3(0,0,0);
                if (pGameProperty.GetPropertyValue(clr, 0))
                {
                    color.X = clr.X;
                    color.Y = clr.Y;
                    color.Z = clr.Z;
                    color.W = m_opacity;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike exportColor, a Point4 value replaces m_specular with the new object, while a
        /// Point3 value is written into the existing one with alpha 1. Specular level then scales
        /// the colour, and glossiness maps to shininess on a 0 to 255 scale. For example,
        /// glossiness 0.4 gives 255 × 0.4 = 102. An unsupported property type returns false before
        /// level and glossiness are read.
        /// </summary>
        private bool exportSpecular(IIGameMaterial pGameMaterial)
        {
            IIGameProperty pGameProperty = pGameMaterial.SpecularData;
            if (PropType.Point4Prop == pGameProperty.GetType_)
            {
                IPoint4 specular = ExTools.new_Point4(0,0,0,0);
                if (pGameProperty.GetPropertyValue(specular, 0))
                {
                    m_specular = specular;
                }
            }
            else if (PropType.Point3Prop == pGameProperty.GetType_)
            {
                IPoint3 clr = ExTools.new_Point3(0,0,0);
                if (pGameProperty.GetPropertyValue(clr, 0))
                {
                    m_specular.X = clr.X;
                    m_specular.Y = clr.Y;
                    m_specular.Z = clr.Z;
                    m_specular.W = 1f;
                }
            }
            else
            {
                return false;
            }
            float mul = 0;
            // A missing or non-float specular level leaves the colour unscaled rather than zeroing
            // it.
            if (pGameMaterial.SpecularLevelData != null && pGameMaterial.SpecularLevelData.GetType_ == PropType.FloatProp)
            {
                if (pGameMaterial.SpecularLevelData.GetPropertyValue(ref mul, 0, true))
                    m_specular.MultiplyBy(mul);
            }

            float fval = 0;
            if (pGameMaterial.GlossinessData != null && pGameMaterial.GlossinessData.GetType_ == PropType.FloatProp)
            {
                if (pGameMaterial.GlossinessData.GetPropertyValue(ref fval, 0, true))
                {
                    m_shininess = 255.0f * fval ;
                }
            }
            return true;
        }



        /// <summary>
        /// Only materials whose wrapper implements IStdMat2 are read in detail. Every other
        /// material gets a fixed mid-grey, two-sided, faceted look with black specular and
        /// emissive, and opacity stays at the value clear() set.
        /// </summary>
        private void loadStandardMaterial(IIGameNode node, IIGameMaterial pGameMaterial)
        {
            IMtl pMat = pGameMaterial.MaxMaterial;

            IClass_ID stdcid = GlobalInterface.Instance.Class_ID.Create(2u, 0u);

            m_name = pMat.Name;
            if (m_name == null || m_name == "") m_name = node.Name;
            if (m_name == null || m_name == "") m_name = "Default";

            // If we are looking at an STD material, we can get more of the parameters
            if (typeof(IStdMat2).IsAssignableFrom(pMat.GetType()))
            {
                IStdMat2 sm = (IStdMat2)pMat;

                // The Point3 colour paths write the opacity as alpha.
                pGameMaterial.OpacityData.GetPropertyValue(ref m_opacity, 0, false);
                // Any opacity below 1, for example 0.5, marks the material transparent. Exactly 1
                // leaves the flag false.
                if (m_opacity < 1f) m_isTransparent = true;

                m_ambientLocked = sm.AmbDiffTexLock ? true : false;

                m_isTwoSided = sm.TwoSided ? true : false;
                m_isWire = sm.Wire ? true : false;

                // Get the material type
                if (sm.IsFaceted)
                {
                    m_type = MaterialType.MT_FACETED;
                }
                else
                {
                    if (sm.Shading == SHADE_PHONG)  m_type = MaterialType.MT_PHONG;
                }
                                                       
                bool hasSelfIllum = true;
                IIGameProperty pSelf = pGameMaterial.EmissiveAmtData;
                // Self-illumination may come back as a colour or as a single amount. A float
                // amount such as 0.3 becomes the grey emissive (0.3, 0.3, 0.3). In both cases the
                // alpha is the opacity read above.
                if (PropType.Point3Prop == pSelf.GetType_)
                {
                    IPoint3 clr = ExTools.new_Point3(0,0,0);
                    if (pSelf.GetPropertyValue(clr, 0))
                    {
                        m_emissive.X = clr.X;
                        m_emissive.Y = clr.Y;
                        m_emissive.Z = clr.Z;
                        m_emissive.W = m_opacity;
                    }
                }
                else
                    if (PropType.FloatProp == pSelf.GetType_)
                    {
                        float clrF = 0.0f;
                        if (pSelf.GetPropertyValue(ref clrF, 0, true))
                        {
                            m_emissive.X = clrF;
                            m_emissive.Y = clrF;
                            m_emissive.Z = clrF;
                            m_emissive.W = m_opacity;
                        }
                    }

                // Ambient and diffuse are read after opacity, because a Point3 colour takes
                // m_opacity as its alpha.
                exportColor(m_ambient,      pGameMaterial.AmbientData);
                exportColor(m_diffuse,      pGameMaterial.DiffuseData);
                exportSpecular(pGameMaterial);
            }
            else
            {
                // Non supported material
                m_isTransparent = false;
                m_ambientLocked = false;
                m_isTwoSided = true;
                m_isWire = false;
                m_type = MaterialType.MT_FACETED;
                m_ambient.X = 0.5f;    m_ambient.Y = 0.5f;    m_ambient.Z = 0.5f;    m_ambient.W = 1.0f;
                m_diffuse.X = 0.5f;    m_diffuse.Y = 0.5f;    m_diffuse.Z = 0.5f;    m_diffuse.W = 1.0f;
                m_emissive.X = 0.0f;    m_emissive.Y = 0.0f;    m_emissive.Z = 0.0f;    m_emissive.W = 1.0f;
                m_specular.X = 0.0f;    m_specular.Y = 0.0f;    m_specular.Z = 0.0f;    m_specular.W = 1.0f;
                m_shininess = 0.0f;
            }
        }

      
        
        /// <summary>
        /// Returns the prefix followed by the trimmed IGame material name, or the fixed name
        /// defaultLambert when the material is null. For example, prefix mat_ and name " Wood "
        /// give mat_Wood.
        /// </summary>
        private string getMaterialName(string prefix)
        {
            string name = "";
            if (m_GameMaterial == null)
            {
                name = "defaultLambert";                
                return name;
            }
            string IGameMatName = m_GameMaterial.MaterialName.Trim();

            IGameMatName = prefix + IGameMatName;

			name = IGameMatName;
            return name;
        }

    }

    


    /// <summary>
    /// Linear list of loaded materials, shared across all meshes of one export.
    /// </summary>
    public class ExMaterialSet : List<ExMaterial>
    {
        /// <summary>
        /// Returns the first entry whose IGame material compares equal with ==, or null when there
        /// is none. A null argument matches an entry created with a null material. The lookup is
        /// linear in the number of materials.
        /// </summary>
        public ExMaterial Get(IIGameMaterial pGameMaterial)
        {
            foreach (ExMaterial em in this)
            {
                if (em.m_GameMaterial == pGameMaterial)
                    return em;
            }
            return null;
        }
        
    }

        
    
    /// <summary>
    /// One triangle. vertices holds three indices and uv holds U,V pairs for the three corners,
    /// allocated only when the mesh has UVs. Both arrays are references, so copying the struct
    /// shares them.
    /// </summary>
    public struct ExFace
    {
        public int[] vertices; // [3]
        public float[] uv; // [6]
        public uint iMaxId;
        public int iMaterialId;

        /// <summary>
        /// True when both faces use the same three vertex indices in any order, since all six
        /// permutations are tested. For example, (4,7,9) equals (9,4,7). UVs, material id and
        /// source id are ignored, and faces that do not have exactly three vertices never match.
        /// </summary>
        public bool Equals(ExFace b)
        {
            if (this.vertices.Length != b.vertices.Length)return false;
            if (vertices.Length != 3) return false;
            return (vertices[0] == b.vertices[0] && vertices[1] == b.vertices[1] && vertices[2] == b.vertices[2])
                || (vertices[0] == b.vertices[0] && vertices[1] == b.vertices[2] && vertices[2] == b.vertices[1])
                || (vertices[0] == b.vertices[1] && vertices[1] == b.vertices[2] && vertices[2] == b.vertices[0])
                || (vertices[0] == b.vertices[1] && vertices[1] == b.vertices[0] && vertices[2] == b.vertices[2])
                || (vertices[0] == b.vertices[2] && vertices[1] == b.vertices[1] && vertices[2] == b.vertices[0])
                || (vertices[0] == b.vertices[2] && vertices[1] == b.vertices[0] && vertices[2] == b.vertices[1]);

        
        }
    }

    /// <summary>
    /// One output vertex. Only the constructors and Equals are shown here, and prepareMesh sets
    /// just the position and source id.
    /// </summary>
    public class ExVertex
    {
        /// <summary>
        /// Index of the source Max vertex, or -1 when built without one.
        /// </summary>
        private Int32 iMaxId = -1;
        public IPoint3 vPos;
        public IPoint3 vNorm;
        public IPoint4 vColor;
        public List<IPoint3> lTexCoords = new List<IPoint3>();
        public List<IPoint3> lTangent;
        public List<IPoint3> lBinormal;
        public List<Single> lWeight;
        public List<Int32> lBoneIndex;

        /// <summary>
        /// Tolerance for every component comparison in Equals.
        /// </summary>
        static float sensivity = 0.000001f;

        public ExVertex()
        {
            this.iMaxId = -1;
        }

        /// <summary>
        /// The position, normal and colour are copied into new objects, but the texture, tangent,
        /// binormal, weight and bone lists are the same list instances, so changing one vertex's
        /// lists changes the copy's lists too.
        /// </summary>
        public ExVertex(ExVertex vert)
        {
            this.iMaxId = vert.iMaxId;
            this.vPos = ExTools.new_Point3(vert.vPos);
            this.vNorm = ExTools.new_Point3(vert.vNorm);
            this.vColor = ExTools.new_Point4(vert.vColor);
            this.lTexCoords = vert.lTexCoords;
            this.lTangent = vert.lTangent;
            this.lBinormal = vert.lBinormal;
            this.lWeight = vert.lWeight;
            this.lBoneIndex = vert.lBoneIndex;
        }

        public ExVertex(uint id)
        {
            iMaxId = (int)id;
        }

        /// <summary>
        /// Compares point by point with the given tolerance and stops at the first pair whose
        /// Equals result is non-zero. Lists of different length never match, and two empty lists
        /// do.
        /// </summary>
        public bool cmpPointList(List<IPoint3> l1, List<IPoint3> l2, float sensivity)
        {
            int sz = l1.Count;
            if (sz != l2.Count) return false;
            bool val = true;
            for (int i = 0; i < sz; i++)
            {
                IPoint3 a = l1[i];
                IPoint3 b = l2[i];
                if (a.Equals(b, sensivity) != 0)
                {
                    val = false;
                    break;
                }
            }
            return val;
        }

        /// <summary>
        /// Compares position, normal and colour, then the UV, tangent and binormal lists, and stops
        /// at the first mismatch. Weights and bone indices are not compared.
        /// </summary>
        public bool Equals(ExVertex b)
        {
            return (this.vPos.Equals(b.vPos, sensivity) == 0 &&
                    this.vNorm.Equals(b.vNorm, sensivity) == 0 &&
                    this.vColor.Equals(b.vColor, sensivity) == 0 &&
                    cmpPointList(this.lTexCoords, b.lTexCoords, sensivity) &&
                    cmpPointList(this.lTangent, b.lTangent, sensivity) &&
                    cmpPointList(this.lBinormal, b.lBinormal, sensivity));
        }
    }

    /// <summary>
    /// Faces and vertices for one material. Face indices point into this submesh's own m_vertices.
    /// </summary>
    public class ExSubMesh
    {
        /// <summary>
        /// Position of this submesh in the mesh's sorted list of distinct material ids, not the Max
        /// material id itself.
        /// </summary>
        public int id;
        public ExMaterial m_mat;

        public List<ExVertex> m_vertices = new List<ExVertex>();
        public List<ExFace> m_faces = new List<ExFace>();
        public ExSubMesh(int idx, ExMaterial mat)
        {
            id = idx;
            m_mat = mat;
        }

    }

    /// <summary>
    /// Mesh built entirely in the constructor. Once construction finishes, SubList holds one or
    /// more material submeshes and m_faces holds every face of the source mesh.
    /// </summary>
    public class ExMesh
    {
        static private log4net.ILog log = log4net.LogManager.GetLogger("Exporter");

        public string m_name;

        public List<ExVertex> m_vertices = new List<ExVertex>();
        /// <summary>
        /// Indexed by Max face number. When the mesh is split by material, the vertex arrays of
        /// these faces are rewritten to submesh-local indices.
        /// </summary>
        public ExFace[] m_faces;
        
        private List<ExSubMesh> subList = new List<ExSubMesh>();
        public List<ExSubMesh> SubList { get { return subList; } }
        private ExMaterialSet materialSet;
        

        public int m_numTextureChannel;

        public ParamList m_params;

        private IIGameMesh m_GameMesh;
        private IIGameNode m_GameNode;
        private IIGameSkin m_GameSkin;

        /// <summary>
        /// Created on the first position and grown after that. Together with m_SphereRadius it
        /// covers every transformed position.
        /// </summary>
        private IBox3 m_Bounding;
        private float m_SphereRadius;

        private ExSkeleton m_pSkeleton;

        /// <summary>
        /// The object transform after world-space modifiers, sampled at time 0 and applied to every
        /// position in prepareMesh.
        /// </summary>
        IMatrix3 offsetTM;

        private bool haveVertexColor;
        private bool haveVertexAlpha;
        private bool haveVertexIllum;

        private int numOfVertices;

        /// <summary>
        /// Constructor order matters. The skin pose is set before the triangle mesh is taken,
        /// offsetTM is set before prepareMesh reads it, and a temporary TriObject is deleted only
        /// after prepareMesh has copied what it needs.
        /// </summary>
        public ExMesh(ParamList pars, ExMaterialSet materialSet, IIGameNode pGameNode, IIGameMesh pGameMesh, string name, bool useRootTrx, bool groupByNode, bool uvInverted)
        {
            this.materialSet = materialSet;
            this.m_params = pars;
            this.m_name = name;
            this.m_GameMesh = pGameMesh;
            this.m_GameNode = pGameNode;
            this.m_pSkeleton = null;
            this.m_SphereRadius = 0;
            m_numTextureChannel = 0;
            this.numOfVertices = 0; // used by skeleton;

            if (pGameMesh!=null)
            {
                // Only these three flags depend on pGameMesh. When it is null they keep their
                // default of false.
                this.haveVertexColor = pGameMesh.NumberOfColorVerts > 0;
                haveVertexAlpha = pGameMesh.NumberOfAlphaVerts > 0;
                haveVertexIllum = pGameMesh.NumberOfIllumVerts > 0;
            }

            List<IModifier> pModifiers = new List<IModifier>();
            IINode node = m_GameNode.MaxNode;

            getModifiers();

            IIBipMaster bipMaster = null;
            uint uiBipedFlags = 0;

            // The biped is put into its bind pose only when a skin is set, so the mesh is read in
            // that pose.
            if (m_GameSkin != null)
            {
                bipMaster = ExTools.GetBipedMasterInterface(m_GameSkin);
                ExTools.SetBipedToBindPose(bipMaster, ref uiBipedFlags);
            }

            bool needDelete = false;
            // needDelete reports whether the returned object is a temporary conversion that this
            // code owns and must delete.
            ITriObject tri = ExTools.getTriObjectFromNode(node, ExTools.GetFirstFrame(), ref needDelete);
            
            IMesh tm = tri.Mesh_;

            if (tm!=null)
            {
                numOfVertices = tm.NumVerts;

                bool _bOpacityAnim = true;
                bool _bDiffuseAnim = true;
                bool _bAmbientAnim = true;

                ExScene.CheckForAnimation(node, ref _bOpacityAnim, ref _bDiffuseAnim, ref _bAmbientAnim);

                IInterval ObjectRange = node.GetTimeRange(0);
                // Must come before prepareMesh, which transforms every vertex by offsetTM.
                offsetTM = node.GetObjTMAfterWSM(0, ObjectRange);

                if (m_params.exportSkeleton && m_GameSkin!=null)
                {
                    log.Info("Creating skeleton ...");
                }

                tm.BuildNormals();                
                prepareMesh(tm, groupByNode, uvInverted);
                // Deletes the temporary TriObject only when the conversion created one, so a
                // TriObject the node itself owns is not deleted.
                if (needDelete && tri!=null)
                {
                    ((IReferenceMaker)tri).DeleteMe();
                    tri = null;
                    needDelete = false;                   
                }
            }
            if (m_GameSkin != null)
            {
                bipMaster = null;
            }

        }

        private void setName(string name)
        {
            m_name = name;
        }       

        
        private ExSkeleton getSkeleton()
        {
            return m_pSkeleton;
        }

        /// <summary>
        /// Returns the faces with the given material id in their original order. The struct copies
        /// still share their vertex arrays with m_faces.
        /// </summary>
        private List<ExFace> GetFacesByMaterialId(int matId)
        {
            List<ExFace> ret = new List<ExFace>();

            for (int i = 0; i < m_faces.Length; i++)
            {
                if (m_faces[i].iMaterialId == matId)
                    ret.Add(m_faces[i]);
            }

            return ret;
        }

        private void getModifiers()
        {
        }

        /// <summary>
        /// Grows the box per axis and keeps the largest distance from the origin as the sphere
        /// radius. The sphere is centred on the origin, not on the box. For example, the point (3,
        /// 4, 0) raises the radius to at least 5.
        /// </summary>
        void updateBounds(IPoint3 pos)
        {

            if (m_Bounding == null)
                m_Bounding = ExTools.Interface.Box3.Create();
            IPoint3 Bmin = m_Bounding.Min;
            IPoint3 Bmax = m_Bounding.Max;

            Bmin.X = Math.Min(Bmin.X, pos.X);
            Bmin.Y = Math.Min(Bmin.Y, pos.Y);
            Bmin.Z = Math.Min(Bmin.Z, pos.Z);

            Bmax.X = Math.Max(Bmax.X, pos.X);
            Bmax.Y = Math.Max(Bmax.Y, pos.Y);
            Bmax.Z = Math.Max(Bmax.Z, pos.Z);

            m_Bounding.Pmin = Bmin;
            m_Bounding.Pmax = Bmax;

            m_SphereRadius = Math.Max(m_SphereRadius, pos.Length);
        }

        /// <summary>
        /// A material already in the set is returned as it was loaded there.
        /// </summary>
        private ExMaterial loadMaterial(IIGameNode node, IIGameMaterial pGameMaterial)
        {
            ExMaterial mat = null;

            mat = materialSet.Get(pGameMaterial);
            if (mat == null)
            {
                mat = new ExMaterial(node, pGameMaterial, m_params.resPrefix);
                materialSet.Add(mat);
                mat.load(m_params);                                
            }
            return mat;
        }       

        /// <summary>
        /// Faces keep Max vertex indices and per-face UVs, and vertices are built one per Max
        /// position, so a position is never split by UV. The faces are then grouped into submeshes
        /// either as a single group or by material id.
        /// </summary>
        private void prepareMesh(IMesh mMesh, bool byNode, bool uvInverted)
        {
            int numberOfFaces = mMesh.NumFaces;
            int numberOfVertices = mMesh.NumVerts;
            int numberOfMaps = mMesh.NumMaps;

            List<int> _materialId = new List<int>();

            // One channel for the main texture vertices, plus one for each supported map channel
            // from 2 upward. With texture vertices and channels 2 and 3 supported, the count is 3.
            m_numTextureChannel = mMesh.NumTVerts > 0 ? 1 : 0;
            for (int i = 2; i < numberOfMaps; i++)
            {
                if (mMesh.MapSupport(i))
                    m_numTextureChannel++;
            }
            log.Debug("Info: Number of map channel (UV) found in this mesh : " + m_numTextureChannel);

            m_faces = new ExFace[numberOfFaces];

            List<ExVertex> vTmp = new List<ExVertex>();

            // UV arrays are allocated whenever UVs might exist, but they are filled only from the
            // main texture vertices. With map channels alone, they stay zero.
            bool bHasUV = (mMesh.NumTVerts > 0 || mMesh.NumMaps >= 2) ? true : false;

            for (int i = 0; i < numberOfFaces; i++)
            {
                IFace tFace = mMesh.Faces[i];
                m_faces[i].vertices = new int[3];
                if (bHasUV) m_faces[i].uv = new float[6];

                m_faces[i].iMaxId = (uint) i;
                // Also recorded in _materialId so that the distinct ids can be collected once
                // every face has been read.
                m_faces[i].iMaterialId = mMesh.GetFaceMtlIndex(i);

                _materialId.Add(m_faces[i].iMaterialId);

                for (int j = 0; j < 3; j++)
                {
                    int index = (int)tFace.GetVert(j);

                    ExVertex vx = new ExVertex((uint)index);
                    m_faces[i].vertices[j] = index;



                    // U V W coordinate
                    if (bHasUV)
                    {
                        if (mMesh.NumTVerts > 0)
                        {
                            // The texture index comes from the face's own TvFace entry, so texture
                            // vertices need not line up with position vertices.
                            uint tIndex = mMesh.TvFace[i].T[j];
                            // A texture index outside the range of texture vertices yields (0,0,0)
                            // instead of reading past the array.
                            IPoint3 UVW = mMesh.NumTVerts > tIndex ? mMesh.TVerts[(int)tIndex] : ExTools.new_Point3(0,0,0);
                            UVW.Y = UVW.Y;
                            // Inverted mode swaps U and V without flipping, so (0.25, 0.8) becomes
                            // (0.8, 0.25). Normal mode flips V, so (0.25, 0.8) becomes (0.25,
                            // 0.2).
                            if (uvInverted)
                            {
                                m_faces[i].uv[j * 2] = UVW.Y;
                                m_faces[i].uv[j * 2 + 1] = UVW.X;
                            }
                            else
                            {
                                m_faces[i].uv[j * 2] = UVW.X;
                                m_faces[i].uv[j * 2 + 1] = 1.0f - UVW.Y;
                            }
                        }
                    }
                }
            }
            // POSITION -------------------------------------
            for (int i = 0; i < numberOfVertices; i++)
            {
                ExVertex vx = new ExVertex((uint)i);
                IPoint3 temp = mMesh.GetVert(i);
                IPoint3 pos= temp;

                bool isSkinned = true;

                // The object transform is applied first and the master scale second, so the
                // scaling also applies to any translation in offsetTM.
                pos = offsetTM.PointTransform(pos);
                pos.MultiplyBy(m_params.lum);

                vx.vPos = pos;                
                updateBounds(pos);

                vTmp.Add(vx);
            }


            IIGameMaterial pGameMaterial = m_GameNode.NodeMaterial;
            
            // Grouping by node puts every face into one submesh, using the material of the first
            // face's material id, and keeps the Max vertex indices as they are.
            if (byNode)
            {
                int matId = 0;
                IIGameMaterial sm = ExTools.GetSubMaterialByID(pGameMaterial, _materialId[matId]);
                ExMaterial mat = loadMaterial(m_GameNode, sm);
                ExSubMesh newSub = new ExSubMesh(matId, mat);
                newSub.m_faces.AddRange(m_faces);
                newSub.m_vertices.AddRange(vTmp);
                SubList.Add(newSub);
            }
            else
            {

                // Sorting and then skipping repeats leaves each distinct id once in ascending
                // order. For example, [2,0,2,1,0] becomes [0,1,2], giving three submeshes with ids
                // 0 to 2.
                _materialId.Sort();
                int[] values = _materialId.ToArray();
                _materialId.Clear();
                int last = -1;
                foreach (var v in values)
                {
                    if (v != last) // take only one material id
                    {
                        _materialId.Add(v);
                    }
                    last = v;
                }


                for (var subIdx = 0; subIdx < _materialId.Count; ++subIdx)
                {

                    // Maps Max vertex index to submesh-local index for this material only, so each
                    // submesh numbers its vertices from 0 again.
                    Dictionary<int, int> map = new Dictionary<int, int>();
                    
                    List<ExVertex> vsub = new List<ExVertex>();
                    List<ExFace> fsub = this.GetFacesByMaterialId(_materialId[subIdx]);



                    //find vertex
                    IIGameMaterial sm = ExTools.GetSubMaterialByID(pGameMaterial, _materialId[subIdx]);
                    ExMaterial mat = loadMaterial(m_GameNode, sm);

                    ExSubMesh newSub = new ExSubMesh(subIdx, mat);

                    //recreate faces
                    //rename vertices

                    log.Info("build submat: " + mat.m_name);

                    for (int i = 0; i < fsub.Count; ++i)
                    {                        
                        ExFace face = fsub[i];
                        for (int j = 0; j < 3; ++j)
                        {
                            int x = 0;
                            int idv = face.vertices[j];
                            // Local indices are handed out in order of first use. Faces (5,7,9)
                            // and (7,9,12) become (0,1,2) and (1,2,3), with vertices 5, 7, 9 and
                            // 12 copied in that order.
                            if (!map.ContainsKey(idv))
                            {
                                x = vsub.Count();
                                map[idv] = x;
                                // The vertex object itself is added, not a copy, so a position
                                // used by two materials is the same ExVertex in both submeshes.
                                vsub.Add(vTmp[idv]);
                            }
                            else
                                x = map[idv];

                            // The face is a struct copy, but its vertex array is shared with
                            // m_faces, so this write also changes the matching entry in m_faces.
                            face.vertices[j] = x;
                        }

                        newSub.m_faces.Add(face);
                    }

                    newSub.m_vertices.AddRange(vsub);
                    log.Info("added: v#:" + newSub.m_vertices.Count + " f#:" + newSub.m_faces.Count);
                    SubList.Add(newSub);
                }
            }
        }

        
    }

    /// <summary>
    /// Pairs a node's triangle object with its mesh and a transform. Free deletes the object only
    /// when this wrapper was told that it owns it.
    /// </summary>
    public class TriMesh
    {
        public TriObject pTriObject;
        public IMatrix3 tranform;
        public IINode pNode;
        public IMesh pMesh;
        private bool toDelete;
        /// <summary>
        /// Reads the mesh at construction, so pTriObject must not be null.
        /// </summary>
        public TriMesh(IINode pNode, TriObject pTriObject, IMatrix3 trx, bool toDelete)
        {
            this.pNode = pNode;
            this.pTriObject = pTriObject;
            this.tranform = trx;
            this.toDelete = toDelete;
            this.pMesh = pTriObject.Mesh_;
        }
        public void Free()
        {
            if (toDelete)
                ((ReferenceMaker)pTriObject).DeleteMe();
        }
    }

    /// <summary>
    /// Groups the TriMesh entries that use one material, or one sub-material slot given by subIdx.
    /// </summary>
    class MyMat
    {
        public IMtl material;
        public int subIdx;
        public List<TriMesh> triMesh = new List<TriMesh>();
        public MyMat(IMtl material, int subIdx)
        {
            this.material = material;
            this.subIdx = subIdx;
        }
    }

}
