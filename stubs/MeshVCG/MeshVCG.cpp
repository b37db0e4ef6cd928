// Stand-in for the native library Weldatix.Open3D.MeshVCG.unmanaged (the project's wrapper over VCGlib,
// which is not in the repository). It holds the C entry points that Weldatix.Open3D.MeshVCG declares:
// mesh_* keep a triangle mesh (vertices, normals, texture coordinates) and painted points; the quadric
// edge-collapse decimation hands on to Debian's meshoptimizer; Poisson-disk sampling (dart throwing on
// the surface) and the point_* functions (reduce a point set, mesh it) are done plainly here.
// Built from source by 003's csproj with g++ into libWeldatix.Open3D.MeshVCG.unmanaged.so.
#include <meshoptimizer.h>
#include <algorithm>
#include <atomic>
#include <cfloat>
#include <cmath>
#include <cstring>
#include <random>
#include <unordered_map>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

// MeshType in 003: Sampler, DecimatorV, DecimatorVN, DecimatorVT, DecimatorVNT.
static bool hasNormals(int type) { return type == 0 || type == 2 || type == 4; }
static bool hasTexture(int type) { return type == 3 || type == 4; }

struct VMesh
{
    std::vector<float> v, n, t; // 3, 3 and 2 floats per vertex
    std::vector<int> tri;
    std::vector<float> pv, pn, pr; // painted points: position, normal, ray
    std::atomic<bool> abort{false};
};

// Same field order as LOD_Setup in MeshLODBuilder.cs (one-byte bools).
struct LODSetup
{
    float PercentSize, TargetError;
    bool PreCleaningFlag, PostCleaningFlag;
    int MaxDecimTime;
    float BoundaryWeight, CosineThr;
    bool FastPreserveBoundary, NormalCheck;
    float NormalThrRad;
    bool OptimalPlacement, PreserveTopology, PreserveBoundary;
    float QuadricEpsilon;
    bool QualityCheck, QualityQuadric;
    float QualityThr;
    bool QualityWeight, SafeHeapUpdate;
    float ScaleFactor;
    bool ScaleIndependent, UseArea, UseVertexWeight;
};

// Same field order as Poison_setup in PoissonMeshSampler.cs.
const int MAX_RADIUS = 1000;
struct PoissonSetup
{
    int seed, mode;
    float min_radius, max_radius;
    int nb_samples, useNormalTriangle, num_radiusList;
    float min_radiusList[MAX_RADIUS], max_radiusList[MAX_RADIUS];
    int isIslandList[MAX_RADIUS];
    float probList[MAX_RADIUS];
    int montecarlo_rate;
    bool sub_sampling, approx_geodesic_dist, refine, pointRayMode;
};
enum { RayRange = 0, RaySet = 1, SampleCount = 2 };

struct V3 { float x, y, z; };
static V3 at(const float* a, size_t i) { return V3{a[i * 3], a[i * 3 + 1], a[i * 3 + 2]}; }
static V3 sub(V3 a, V3 b) { return V3{a.x - b.x, a.y - b.y, a.z - b.z}; }
static V3 cross(V3 a, V3 b) { return V3{a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x}; }
static float len(V3 a) { return std::sqrt(a.x * a.x + a.y * a.y + a.z * a.z); }
static float dist2(V3 a, V3 b) { V3 d = sub(a, b); return d.x * d.x + d.y * d.y + d.z * d.z; }

static float triArea(const VMesh& m, size_t f)
{
    V3 a = at(m.v.data(), m.tri[f * 3]), b = at(m.v.data(), m.tri[f * 3 + 1]), c = at(m.v.data(), m.tri[f * 3 + 2]);
    return 0.5f * len(cross(sub(b, a), sub(c, a)));
}

static float meshArea(const VMesh& m)
{
    double a = 0;
    for (size_t f = 0; f < m.tri.size() / 3; f++) a += triArea(m, f);
    if (a == 0) // a mesh of painted points only: the disks of its points
        for (float r : m.pr) a += M_PI * r * r;
    return (float)a;
}

// n points at least r apart tile a surface at best hexagonally, one hexagon of area sqrt(3)/2 r^2 each.
static float diskRadius(float area, int n) { return n > 0 ? std::sqrt(2 * area / (std::sqrt(3.0f) * n)) : 0; }
static int sampleNum(float area, float r) { return r > 0 ? (int)std::ceil(2 * area / (std::sqrt(3.0f) * r * r)) : 0; }

// Vertex normals as the area-weighted sum of the face normals.
static void computeNormals(const std::vector<float>& v, const std::vector<int>& tri, std::vector<float>& n)
{
    n.assign(v.size(), 0);
    for (size_t f = 0; f + 2 < tri.size(); f += 3)
    {
        V3 a = at(v.data(), tri[f]), b = at(v.data(), tri[f + 1]), c = at(v.data(), tri[f + 2]);
        V3 fn = cross(sub(b, a), sub(c, a));
        for (int k = 0; k < 3; k++)
        {
            n[tri[f + k] * 3] += fn.x; n[tri[f + k] * 3 + 1] += fn.y; n[tri[f + k] * 3 + 2] += fn.z;
        }
    }
    for (size_t i = 0; i < n.size(); i += 3)
    {
        float l = len(at(n.data(), i / 3));
        if (l > 0) { n[i] /= l; n[i + 1] /= l; n[i + 2] /= l; }
    }
}

// Keeps only the vertices that faces use (remap[i] is the new index, or ~0u).
static void compact(VMesh& m, const std::vector<unsigned>& idx, const std::vector<unsigned>& remap, size_t newCount)
{
    std::vector<float> v(newCount * 3), n(newCount * 3), t(newCount * 2);
    for (size_t i = 0; i < remap.size(); i++)
    {
        unsigned r = remap[i];
        if (r == ~0u) continue;
        std::memcpy(&v[r * 3], &m.v[i * 3], 12);
        std::memcpy(&n[r * 3], &m.n[i * 3], 12);
        std::memcpy(&t[r * 2], &m.t[i * 2], 8);
    }
    m.v.swap(v); m.n.swap(n); m.t.swap(t);
    m.tri.resize(idx.size());
    for (size_t i = 0; i < idx.size(); i++) m.tri[i] = (int)remap[idx[i]];
}

EXPORT VMesh* mesh_create(int type) { return new VMesh(); }

EXPORT int mesh_destroy(VMesh* m, int type)
{
    delete m;
    return 1;
}

// Appends geometry: vertexList_length floats (xyz), triList_length indices into the appended vertices.
EXPORT void mesh_concat(VMesh* m, int type, const float* vertexList, const float* normalList, const float* txtList,
                        int vertexList_length, const int* triList, int triList_length)
{
    size_t base = m->v.size() / 3, nv = vertexList_length / 3;
    m->v.insert(m->v.end(), vertexList, vertexList + nv * 3);
    if (hasNormals(type) && normalList) m->n.insert(m->n.end(), normalList, normalList + nv * 3);
    else m->n.resize(m->v.size(), 0);
    if (hasTexture(type) && txtList) m->t.insert(m->t.end(), txtList, txtList + nv * 2);
    else m->t.resize(nv * 2 + base * 2, 0);
    for (int i = 0; i < triList_length; i++) m->tri.push_back((int)base + triList[i]);
}

// Appends painted points, each with the ray (radius) of its disk.
EXPORT void mesh_concat_points(VMesh* m, int type, const float* vertexList, const float* normalList, const float* rays,
                               int vertexList_length)
{
    int np = vertexList_length / 3;
    m->pv.insert(m->pv.end(), vertexList, vertexList + np * 3);
    if (normalList) m->pn.insert(m->pn.end(), normalList, normalList + np * 3);
    else m->pn.resize(m->pv.size(), 0);
    m->pr.insert(m->pr.end(), rays, rays + np);
}

// Copies the mesh into the caller's arrays, at most as many floats/indices as given.
EXPORT void mesh_load(VMesh* m, int type, float* vertexList, float* normalList, int vertexList_length, int* triList,
                      int triList_length)
{
    size_t nv = std::min((size_t)vertexList_length, m->v.size());
    std::memcpy(vertexList, m->v.data(), nv * 4);
    if (normalList) std::memcpy(normalList, m->n.data(), nv * 4);
    size_t nt = std::min((size_t)triList_length, m->tri.size());
    std::memcpy(triList, m->tri.data(), nt * 4);
}

// Copies the whole mesh into the caller's arrays and reports the used lengths (floats and indices).
EXPORT void mesh_loadRealSize(VMesh* m, int type, float* vertexList, float* normalList, float* txtList,
                              int* vertexList_length, int* triList, int* triList_length)
{
    std::memcpy(vertexList, m->v.data(), m->v.size() * 4);
    if (normalList) std::memcpy(normalList, m->n.data(), m->n.size() * 4);
    if (hasTexture(type) && txtList) std::memcpy(txtList, m->t.data(), m->t.size() * 4);
    std::memcpy(triList, m->tri.data(), m->tri.size() * 4);
    *vertexList_length = (int)m->v.size();
    *triList_length = (int)m->tri.size();
}

// stepSmoothNum Laplacian smoothing passes, then every vertex moves by delta along its normal.
EXPORT int mesh_smooth_resize(VMesh* m, int stepSmoothNum, float delta)
{
    size_t nv = m->v.size() / 3;
    for (int s = 0; s < stepSmoothNum; s++)
    {
        std::vector<float> sum(nv * 3, 0);
        std::vector<int> cnt(nv, 0);
        for (size_t f = 0; f + 2 < m->tri.size(); f += 3)
            for (int k = 0; k < 3; k++)
                for (int o = 1; o < 3; o++)
                {
                    int a = m->tri[f + k], b = m->tri[f + (k + o) % 3];
                    for (int c = 0; c < 3; c++) sum[a * 3 + c] += m->v[b * 3 + c];
                    cnt[a]++;
                }
        for (size_t i = 0; i < nv; i++)
            if (cnt[i])
                for (int c = 0; c < 3; c++) m->v[i * 3 + c] = sum[i * 3 + c] / cnt[i];
    }
    std::vector<float> n;
    computeNormals(m->v, m->tri, n);
    for (size_t i = 0; i < m->v.size(); i++) m->v[i] += n[i] * delta;
    if (!m->n.empty()) m->n = n;
    return 1;
}

// Quadric edge collapse towards PercentSize of the triangles, through meshoptimizer. 0 means done.
EXPORT int mesh_tri_edge_collapse_quadric(VMesh* m, int type, LODSetup* setup)
{
    size_t nv = m->v.size() / 3;
    if (m->tri.empty() || nv == 0) return 1;
    std::vector<unsigned> idx(m->tri.begin(), m->tri.end());
    if (setup->PreCleaningFlag)
    {
        // Joins vertices equal in position, normal and texture coordinate, so that the collapse sees one surface.
        std::vector<float> all(nv * 8);
        for (size_t i = 0; i < nv; i++)
        {
            std::memcpy(&all[i * 8], &m->v[i * 3], 12);
            std::memcpy(&all[i * 8 + 3], &m->n[i * 3], 12);
            std::memcpy(&all[i * 8 + 6], &m->t[i * 2], 8);
        }
        std::vector<unsigned> remap(nv);
        size_t unique = meshopt_generateVertexRemap(remap.data(), idx.data(), idx.size(), all.data(), nv, 32);
        std::vector<unsigned> idx2(idx.size());
        meshopt_remapIndexBuffer(idx2.data(), idx.data(), idx.size(), remap.data());
        std::vector<float> all2(unique * 8);
        meshopt_remapVertexBuffer(all2.data(), all.data(), nv, 32, remap.data());
        nv = unique;
        m->v.resize(nv * 3); m->n.resize(nv * 3); m->t.resize(nv * 2);
        for (size_t i = 0; i < nv; i++)
        {
            std::memcpy(&m->v[i * 3], &all2[i * 8], 12);
            std::memcpy(&m->n[i * 3], &all2[i * 8 + 3], 12);
            std::memcpy(&m->t[i * 2], &all2[i * 8 + 6], 8);
        }
        idx.swap(idx2);
    }
    if (setup->PercentSize < 1.0f)
    {
        size_t target = (size_t)(idx.size() / 3 * std::max(0.0f, setup->PercentSize)) * 3;
        std::vector<unsigned> out(idx.size());
        size_t count = meshopt_simplify(out.data(), idx.data(), idx.size(), m->v.data(), nv, 12, target,
                                        setup->TargetError, setup->PreserveBoundary ? meshopt_SimplifyLockBorder : 0, nullptr);
        out.resize(count);
        idx.swap(out);
    }
    std::vector<unsigned> remap(nv);
    size_t used = meshopt_optimizeVertexFetchRemap(remap.data(), idx.data(), idx.size(), nv);
    compact(*m, idx, remap, used);
    return 0;
}

EXPORT float sampler_computeMeshArea(VMesh* m) { return meshArea(*m); }

EXPORT float sampler_computePoissonDiskRadius(VMesh* m, int nb_samp) { return diskRadius(meshArea(*m), nb_samp); }

EXPORT int sampler_computePoissonSampleNum(VMesh* m, float radius) { return sampleNum(meshArea(*m), radius); }

EXPORT void sampler_abort(VMesh* m) { m->abort = true; }

// Uniform grid over the accepted darts, for the neighbours of a candidate.
struct DartGrid
{
    float cell;
    std::unordered_map<long long, std::vector<int>> cells;
    long long key(int x, int y, int z) const { return ((long long)(x & 0x1FFFFF) << 42) | ((long long)(y & 0x1FFFFF) << 21) | (z & 0x1FFFFF); }
    void ijk(V3 p, int& x, int& y, int& z) const { x = (int)std::floor(p.x / cell); y = (int)std::floor(p.y / cell); z = (int)std::floor(p.z / cell); }
};

// Dart throwing: candidates spread uniformly by area over the triangles (or inside the disks of the painted
// points in pointRayMode); a candidate is kept when its disk overlaps no kept dart's disk. Each dart's ray and
// set index are written three times, as the dart list holds three entries per dart.
EXPORT int sampler_poisson_disk(VMesh* m, PoissonSetup* s, float* samples_pos, float* samples_nor, float* samples_ray,
                                int* samples_set_indices, int* samples_size)
{
    m->abort = false;
    int capacity = *samples_size / 3;
    *samples_size = 0;
    std::mt19937 rnd(s->seed);
    std::uniform_real_distribution<float> u01(0.0f, 1.0f);
    bool points = s->pointRayMode || m->tri.empty();
    size_t nSrc = points ? m->pr.size() : m->tri.size() / 3;
    if (nSrc == 0 || capacity <= 0) return 1;
    std::vector<double> cdf(nSrc);
    double acc = 0;
    for (size_t i = 0; i < nSrc; i++) cdf[i] = acc += points ? m->pr[i] * m->pr[i] : triArea(*m, i);
    if (acc <= 0) return 1;

    std::vector<double> classCdf;
    float maxRay;
    if (s->mode == SampleCount)
        maxRay = diskRadius(meshArea(*m), s->nb_samples) * 0.5f;
    else if (s->mode == RaySet)
    {
        maxRay = 0;
        double c = 0;
        for (int i = 0; i < s->num_radiusList; i++)
        {
            classCdf.push_back(c += std::max(0.0f, s->probList[i]));
            maxRay = std::max(maxRay, s->max_radiusList[i]);
        }
        if (c <= 0) return 0;
    }
    else
        maxRay = std::max(s->min_radius, s->max_radius);
    if (maxRay <= 0) return 0;

    DartGrid grid;
    grid.cell = 2 * maxRay;
    std::vector<V3> pos;
    std::vector<float> rays;
    long long trials = (long long)std::max(1, s->montecarlo_rate) * capacity * 10;
    for (long long trial = 0; trial < trials && (int)pos.size() < capacity; trial++)
    {
        if (m->abort) return 0;
        size_t src = std::lower_bound(cdf.begin(), cdf.end(), u01(rnd) * acc) - cdf.begin();
        src = std::min(src, nSrc - 1);
        V3 p, nor;
        if (points)
        {
            float a = u01(rnd) * 2 * (float)M_PI, r = m->pr[src] * std::sqrt(u01(rnd));
            p = at(m->pv.data(), src);
            p.x += r * std::cos(a);
            p.y += r * std::sin(a);
            nor = at(m->pn.data(), src);
        }
        else
        {
            float r1 = std::sqrt(u01(rnd)), r2 = u01(rnd);
            float w0 = 1 - r1, w1 = r1 * (1 - r2), w2 = r1 * r2;
            int i0 = m->tri[src * 3], i1 = m->tri[src * 3 + 1], i2 = m->tri[src * 3 + 2];
            V3 a = at(m->v.data(), i0), b = at(m->v.data(), i1), c = at(m->v.data(), i2);
            p = V3{w0 * a.x + w1 * b.x + w2 * c.x, w0 * a.y + w1 * b.y + w2 * c.y, w0 * a.z + w1 * b.z + w2 * c.z};
            if (s->useNormalTriangle)
                nor = cross(sub(b, a), sub(c, a));
            else
            {
                V3 na = at(m->n.data(), i0), nb = at(m->n.data(), i1), nc = at(m->n.data(), i2);
                nor = V3{w0 * na.x + w1 * nb.x + w2 * nc.x, w0 * na.y + w1 * nb.y + w2 * nc.y, w0 * na.z + w1 * nb.z + w2 * nc.z};
            }
            float l = len(nor);
            if (l > 0) nor = V3{nor.x / l, nor.y / l, nor.z / l};
        }
        int set = 0;
        float ray;
        if (s->mode == SampleCount)
            ray = maxRay;
        else if (s->mode == RaySet)
        {
            set = (int)(std::lower_bound(classCdf.begin(), classCdf.end(), u01(rnd) * classCdf.back()) - classCdf.begin());
            set = std::min(set, s->num_radiusList - 1);
            ray = s->min_radiusList[set] + u01(rnd) * (s->max_radiusList[set] - s->min_radiusList[set]);
        }
        else
            ray = s->min_radius + u01(rnd) * (s->max_radius - s->min_radius);

        int cx, cy, cz;
        grid.ijk(p, cx, cy, cz);
        bool free = true;
        for (int x = cx - 1; x <= cx + 1 && free; x++)
            for (int y = cy - 1; y <= cy + 1 && free; y++)
                for (int z = cz - 1; z <= cz + 1 && free; z++)
                {
                    auto it = grid.cells.find(grid.key(x, y, z));
                    if (it == grid.cells.end()) continue;
                    for (int j : it->second)
                        if (dist2(p, pos[j]) < (ray + rays[j]) * (ray + rays[j])) { free = false; break; }
                }
        if (!free) continue;
        int k = (int)pos.size();
        grid.cells[grid.key(cx, cy, cz)].push_back(k);
        pos.push_back(p);
        rays.push_back(ray);
        samples_pos[k * 3] = p.x; samples_pos[k * 3 + 1] = p.y; samples_pos[k * 3 + 2] = p.z;
        samples_nor[k * 3] = nor.x; samples_nor[k * 3 + 1] = nor.y; samples_nor[k * 3 + 2] = nor.z;
        for (int c = 0; c < 3; c++)
        {
            samples_ray[k * 3 + c] = ray;
            samples_set_indices[k * 3 + c] = set;
        }
    }
    *samples_size = (int)pos.size();
    return 1;
}

// For each dart (position and ray as in the dart list, three entries per dart): how many darts have their
// centre within its ray, per unit of its disk's area.
EXPORT int sampler_density_map(VMesh* m, const float* samples_pos, const float* samples_ray, float* samples_density,
                               int points_size)
{
    for (int i = 0; i < points_size; i++)
    {
        float r = samples_ray[i * 3];
        if (r <= 0) { samples_density[i] = 0; continue; }
        int count = 0;
        for (int j = 0; j < points_size; j++)
            if (dist2(at(samples_pos, i), at(samples_pos, j)) <= r * r) count++;
        samples_density[i] = count / (float)(M_PI * r * r);
    }
    return 1;
}

// The two axes of largest extent of a point set, and the third (the one projected away).
static void planeAxes(const float* p, int n, int& ax, int& ay, int& az)
{
    float lo[3] = {FLT_MAX, FLT_MAX, FLT_MAX}, hi[3] = {-FLT_MAX, -FLT_MAX, -FLT_MAX};
    for (int i = 0; i < n; i++)
        for (int c = 0; c < 3; c++) { lo[c] = std::min(lo[c], p[i * 3 + c]); hi[c] = std::max(hi[c], p[i * 3 + c]); }
    az = 0;
    for (int c = 1; c < 3; c++) if (hi[c] - lo[c] < hi[az] - lo[az]) az = c;
    ax = (az + 1) % 3;
    ay = (az + 2) % 3;
}

// Removes points that lie closer to a kept point than half the Poisson-disk radius that the whole set would
// have over its extent; the kept points move to the front and num_points becomes their count.
EXPORT void point_reduce(float* vertexList, int* num_points)
{
    int n = *num_points;
    if (n < 2) return;
    int ax, ay, az;
    planeAxes(vertexList, n, ax, ay, az);
    float lo[3] = {FLT_MAX, FLT_MAX, FLT_MAX}, hi[3] = {-FLT_MAX, -FLT_MAX, -FLT_MAX};
    for (int i = 0; i < n; i++)
        for (int c = 0; c < 3; c++) { lo[c] = std::min(lo[c], vertexList[i * 3 + c]); hi[c] = std::max(hi[c], vertexList[i * 3 + c]); }
    float area = (hi[ax] - lo[ax]) * (hi[ay] - lo[ay]);
    float minDist = 0.5f * diskRadius(area, n);
    int kept = 0;
    for (int i = 0; i < n; i++)
    {
        V3 p = at(vertexList, i);
        bool close = false;
        for (int j = 0; j < kept && !close; j++) close = dist2(p, at(vertexList, j)) < minDist * minDist;
        if (close) continue;
        std::memmove(&vertexList[kept * 3], &vertexList[i * 3], 12);
        kept++;
    }
    *num_points = kept;
}

// Triangulates point samples: a Delaunay triangulation (Bowyer-Watson) of the points projected on the plane of
// their two largest extents, with vertex normals from the faces. The mesh waits for point_load.
EXPORT VMesh* point_toMesh(const float* samples_points, int nb_samp, int* nb_vertices, int* nb_tris)
{
    VMesh* m = new VMesh();
    m->v.assign(samples_points, samples_points + nb_samp * 3);
    int ax, ay, az;
    planeAxes(samples_points, nb_samp, ax, ay, az);
    struct P { double x, y; };
    std::vector<P> pts(nb_samp);
    double lx = DBL_MAX, ly = DBL_MAX, hx = -DBL_MAX, hy = -DBL_MAX;
    for (int i = 0; i < nb_samp; i++)
    {
        pts[i] = P{samples_points[i * 3 + ax], samples_points[i * 3 + ay]};
        lx = std::min(lx, pts[i].x); ly = std::min(ly, pts[i].y); hx = std::max(hx, pts[i].x); hy = std::max(hy, pts[i].y);
    }
    double d = std::max(hx - lx, hy - ly) * 20 + 1, mx = (lx + hx) / 2, my = (ly + hy) / 2;
    pts.push_back(P{mx - d, my - d});
    pts.push_back(P{mx + d, my - d});
    pts.push_back(P{mx, my + d});
    struct T { int a, b, c; double cx, cy, r2; };
    auto make = [&](int a, int b, int c) {
        P A = pts[a], B = pts[b], C = pts[c];
        double D = 2 * (A.x * (B.y - C.y) + B.x * (C.y - A.y) + C.x * (A.y - B.y));
        double a2 = A.x * A.x + A.y * A.y, b2 = B.x * B.x + B.y * B.y, c2 = C.x * C.x + C.y * C.y;
        double cx = (a2 * (B.y - C.y) + b2 * (C.y - A.y) + c2 * (A.y - B.y)) / D;
        double cy = (a2 * (C.x - B.x) + b2 * (A.x - C.x) + c2 * (B.x - A.x)) / D;
        return T{a, b, c, cx, cy, (A.x - cx) * (A.x - cx) + (A.y - cy) * (A.y - cy)};
    };
    std::vector<T> tris{make(nb_samp, nb_samp + 1, nb_samp + 2)};
    for (int i = 0; i < nb_samp; i++)
    {
        P p = pts[i];
        std::vector<std::pair<int, int>> edges;
        std::vector<T> keep;
        for (const T& t : tris)
        {
            if ((p.x - t.cx) * (p.x - t.cx) + (p.y - t.cy) * (p.y - t.cy) < t.r2)
            {
                edges.push_back({t.a, t.b});
                edges.push_back({t.b, t.c});
                edges.push_back({t.c, t.a});
            }
            else
                keep.push_back(t);
        }
        for (size_t e = 0; e < edges.size(); e++)
        {
            bool shared = false;
            for (size_t f = 0; f < edges.size() && !shared; f++)
                shared = f != e && edges[f].first == edges[e].second && edges[f].second == edges[e].first;
            if (!shared) keep.push_back(make(edges[e].first, edges[e].second, i));
        }
        tris.swap(keep);
    }
    for (const T& t : tris)
    {
        if (t.a >= nb_samp || t.b >= nb_samp || t.c >= nb_samp) continue;
        // Same winding for all faces, so that the normals face one side.
        P A = pts[t.a], B = pts[t.b], C = pts[t.c];
        bool ccw = (B.x - A.x) * (C.y - A.y) - (B.y - A.y) * (C.x - A.x) > 0;
        m->tri.push_back(t.a);
        m->tri.push_back(ccw ? t.b : t.c);
        m->tri.push_back(ccw ? t.c : t.b);
    }
    computeNormals(m->v, m->tri, m->n);
    *nb_vertices = nb_samp;
    *nb_tris = (int)m->tri.size() / 3;
    return m;
}

// Copies out the mesh point_toMesh made (counts in vertices and triangles) and frees it.
EXPORT VMesh* point_load(VMesh* m, float* vertexList, float* normalList, int vertexList_length, int* triList,
                         int triList_length)
{
    std::memcpy(vertexList, m->v.data(), std::min((size_t)vertexList_length * 3, m->v.size()) * 4);
    std::memcpy(normalList, m->n.data(), std::min((size_t)vertexList_length * 3, m->n.size()) * 4);
    std::memcpy(triList, m->tri.data(), std::min((size_t)triList_length * 3, m->tri.size()) * 4);
    delete m;
    return nullptr;
}
