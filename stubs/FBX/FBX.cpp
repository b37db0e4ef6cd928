// Stand-in for the native library Weldatix.Open3D.Storage.FBX (the project's wrapper over the Autodesk FBX SDK,
// which is not in the repository): the C entry points that 020's FBXReader and FBXReader2 declare. The file is read
// by Debian's libassimp; its node tree is walked as the FBX scene graph, each node with meshes being one mesh
// (vertices in world space, triangles, UVs per triangle corner, a material per triangle when it has several); a
// .dxf keeps the file's coordinates (libassimp's y-up turn of its root is undone). As in an FBX scene, the root holds
// no mesh: meshes that libassimp puts on its root (a DXF whose entities are all on one layer) are given as a child of
// the root, named after the mesh (the DXF layer).
// FBX_convert writes the same meshes as an OBJ file plus a layer map. Built from source with g++ by
// stubs/AssimpNet/AssimpNet.csproj into libWeldatix.Open3D.Storage.FBX.so.
#include <assimp/cimport.h>
#include <assimp/material.h>
#include <assimp/postprocess.h>
#include <assimp/scene.h>
#include <algorithm>
#include <cstdio>
#include <cstring>
#include <fstream>
#include <map>
#include <set>
#include <string>
#include <strings.h>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

// Error codes that FBXReader/FBXReader2 tell apart: 0 ok, 10 format not supported; any other is a read error.
enum { FBX_OK = 0, FBX_READ_ERROR = 1, FBX_NOT_SUPPORTED = 10 };

struct FbxNode
{
    const aiScene* scene;
    const aiNode* node;
    aiMatrix4x4 global;
    std::vector<FbxNode*> children;
    unsigned numMeshes; // of node's meshes, those this node gives (none on the root)
};

struct FbxScene
{
    const aiScene* scene;
    std::vector<FbxNode*> nodes; // nodes[0] is the root
};

struct FbxManager
{
    int unused;
};

static FbxNode* wrap(FbxScene* s, const aiNode* n, const aiMatrix4x4& parent)
{
    FbxNode* w = new FbxNode{s->scene, n, parent * n->mTransformation, {}, n->mNumMeshes};
    s->nodes.push_back(w);
    for (unsigned i = 0; i < n->mNumChildren; i++) w->children.push_back(wrap(s, n->mChildren[i], w->global));
    return w;
}

static FbxScene* openScene(const char* path, int* errorCode)
{
    const aiScene* scene = aiImportFile(path, aiProcess_Triangulate | aiProcess_JoinIdenticalVertices | aiProcess_SortByPType);
    if (!scene || !scene->mRootNode)
    {
        const char* ext = strrchr(path, '.');
        *errorCode = ext && !aiIsExtensionSupported(ext) ? FBX_NOT_SUPPORTED : FBX_READ_ERROR;
        if (scene) aiReleaseImport(scene);
        return nullptr;
    }
    FbxScene* s = new FbxScene{scene, {}};
    // libassimp's DXF importer turns the scene y-up in the root's transform; a DXF is given as the file holds it.
    const char* ext = strrchr(path, '.');
    aiMatrix4x4 top;
    if (ext && strcasecmp(ext, ".dxf") == 0) top = aiMatrix4x4(scene->mRootNode->mTransformation).Inverse();
    FbxNode* root = wrap(s, scene->mRootNode, top);
    if (root->numMeshes)
    {
        FbxNode* meshes = new FbxNode{scene, scene->mRootNode, root->global, {}, root->numMeshes};
        root->numMeshes = 0;
        root->children.push_back(meshes);
        s->nodes.push_back(meshes);
    }
    *errorCode = FBX_OK;
    return s;
}

static void closeScene(FbxScene* s)
{
    if (!s) return;
    for (FbxNode* n : s->nodes) delete n;
    aiReleaseImport(s->scene);
    delete s;
}

static std::string materialName(const aiScene* scene, unsigned index)
{
    aiString name;
    if (index < scene->mNumMaterials && aiGetMaterialString(scene->mMaterials[index], AI_MATKEY_NAME, &name) == aiReturn_SUCCESS)
        return name.C_Str();
    return "";
}

static std::string nodeName(const FbxNode* n)
{
    std::string name = n->node == n->scene->mRootNode ? "" : n->node->mName.C_Str();
    if (name.empty() && n->numMeshes) name = n->scene->mMeshes[n->node->mMeshes[0]]->mName.C_Str();
    return name;
}

// Counts of a node's meshes taken together: vertices, triangles, UVs, and the materials the triangles use.
static void counts(const FbxNode* n, int& v, int& t, int& uv, std::set<unsigned>& materials)
{
    v = t = uv = 0;
    for (unsigned i = 0; i < n->numMeshes; i++)
    {
        const aiMesh* m = n->scene->mMeshes[n->node->mMeshes[i]];
        if (!(m->mPrimitiveTypes & aiPrimitiveType_TRIANGLE)) continue;
        v += m->mNumVertices;
        if (m->mTextureCoords[0]) uv += m->mNumVertices;
        for (unsigned f = 0; f < m->mNumFaces; f++) t += m->mFaces[f].mNumIndices == 3;
        materials.insert(m->mMaterialIndex);
    }
}

// Vertices (world space, x y z), triangles (indices into them), UVs per triangle corner (u v), material per triangle.
static void meshData(const FbxNode* n, double* vertex, int* triangles, double* uv, int* matMap)
{
    int vBase = 0, t = 0;
    for (unsigned i = 0; i < n->numMeshes; i++)
    {
        const aiMesh* m = n->scene->mMeshes[n->node->mMeshes[i]];
        if (!(m->mPrimitiveTypes & aiPrimitiveType_TRIANGLE)) continue;
        for (unsigned k = 0; k < m->mNumVertices; k++)
        {
            aiVector3D p = n->global * m->mVertices[k];
            vertex[(vBase + k) * 3] = p.x;
            vertex[(vBase + k) * 3 + 1] = p.y;
            vertex[(vBase + k) * 3 + 2] = p.z;
        }
        for (unsigned f = 0; f < m->mNumFaces; f++)
        {
            const aiFace& face = m->mFaces[f];
            if (face.mNumIndices != 3) continue;
            for (int c = 0; c < 3; c++)
            {
                triangles[t * 3 + c] = vBase + (int)face.mIndices[c];
                if (uv)
                {
                    aiVector3D tc = m->mTextureCoords[0] ? m->mTextureCoords[0][face.mIndices[c]] : aiVector3D();
                    uv[(t * 3 + c) * 2] = tc.x;
                    uv[(t * 3 + c) * 2 + 1] = tc.y;
                }
            }
            if (matMap) matMap[t] = (int)m->mMaterialIndex;
            t++;
        }
        vBase += m->mNumVertices;
    }
}

static void copyName(unsigned char* buff, const std::string& s)
{
    size_t len = std::min(s.size(), (size_t)1023);
    memcpy(buff, s.data(), len);
    buff[len] = 0;
}

EXPORT FbxManager* FBX_fbxManager_new() { return new FbxManager{0}; }

EXPORT void FBX_fbxManager_destroy(FbxManager* manager) { delete manager; }

EXPORT FbxScene* FBX_open(FbxManager* manager, const char* srcPath, int* errorCode) { return openScene(srcPath, errorCode); }

EXPORT void FBX_fbxScene_destroy(FbxScene* scene) { closeScene(scene); }

EXPORT FbxNode* FBX_getRootNode(FbxScene* scene) { return scene->nodes[0]; }

EXPORT int FBX_getChildCount(FbxNode* node) { return (int)node->children.size(); }

EXPORT FbxNode* FBX_getChild(FbxNode* node, int i) { return node->children[i]; }

// 1 when the node holds a triangle mesh; name and materialName get zero-terminated text (buffers of 1024 bytes).
EXPORT unsigned char FBX_getMeshInfo(FbxNode* node, unsigned char* name, unsigned char* matName, int* vCount, int* tCount,
                                     int* uvCount, unsigned char* matPerTriangle)
{
    std::set<unsigned> materials;
    counts(node, *vCount, *tCount, *uvCount, materials);
    *matPerTriangle = materials.size() > 1;
    if (*tCount == 0) return 0;
    copyName(name, nodeName(node));
    copyName(matName, materialName(node->scene, *materials.begin()));
    return 1;
}

EXPORT void FBX_getMeshData(FbxNode* node, double* vertex, int* triangles, double* uv, int* matMap)
{
    meshData(node, vertex, triangles, uv, matMap);
}

// OBJ names end at a space: spaces become '_'.
static std::string objName(std::string s)
{
    for (char& c : s)
        if (c == ' ' || c == '\t') c = '_';
    return s.empty() ? "Default" : s;
}

// Writes every mesh node as an OBJ group ("g", "usemtl", v, vt, f) and the layer map: for each original name a
// block of that name, the group names made from it, and a blank line.
EXPORT int FBX_convert(const char* srcPath, const char* destPath, const char* layerMap)
{
    int err;
    FbxScene* s = openScene(srcPath, &err);
    if (!s) return err;
    FILE* obj = fopen(destPath, "w");
    if (!obj)
    {
        closeScene(s);
        return FBX_READ_ERROR;
    }
    std::map<std::string, std::vector<std::string>> map;
    std::vector<std::string> order;
    std::set<std::string> used;
    int vTotal = 0, tTotal = 0;
    for (const FbxNode* n : s->nodes)
    {
        int v, t, uvc;
        std::set<unsigned> materials;
        counts(n, v, t, uvc, materials);
        if (t == 0) continue;
        std::vector<double> vert(v * 3), uv(t * 6);
        std::vector<int> tri(t * 3);
        meshData(n, vert.data(), tri.data(), uv.data(), nullptr);
        std::string original = nodeName(n).empty() ? "Default" : nodeName(n), group = objName(original);
        for (int k = 1; used.count(group); k++) group = objName(original) + "_" + std::to_string(k);
        used.insert(group);
        if (!map.count(original)) order.push_back(original);
        map[original].push_back(group);
        fprintf(obj, "g %s\nusemtl %s\n", group.c_str(), objName(materialName(n->scene, *materials.begin())).c_str());
        for (int i = 0; i < v; i++) fprintf(obj, "v %.9g %.9g %.9g\n", vert[i * 3], vert[i * 3 + 1], vert[i * 3 + 2]);
        if (uvc)
            for (int i = 0; i < t * 3; i++) fprintf(obj, "vt %.9g %.9g\n", uv[i * 2], uv[i * 2 + 1]);
        for (int i = 0; i < t; i++)
        {
            fprintf(obj, "f");
            for (int c = 0; c < 3; c++)
            {
                if (uvc) fprintf(obj, " %d/%d", vTotal + tri[i * 3 + c] + 1, tTotal + i * 3 + c + 1);
                else fprintf(obj, " %d", vTotal + tri[i * 3 + c] + 1);
            }
            fprintf(obj, "\n");
        }
        vTotal += v;
        if (uvc) tTotal += t * 3;
    }
    fclose(obj);
    std::ofstream lm(layerMap);
    for (const std::string& original : order)
    {
        lm << original << "\n";
        for (const std::string& g : map[original]) lm << g << "\n";
        lm << "\n";
    }
    closeScene(s);
    return FBX_OK;
}
