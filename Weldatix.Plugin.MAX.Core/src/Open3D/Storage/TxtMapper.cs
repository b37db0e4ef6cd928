/*
 * Fills per-face UV coordinates for a layer, six floats per face: a u,v pair for each of its three
 * corners. A first pass copies the UVs that NURBS operations already hold into the slots of their
 * faces. A second pass projects every face with a rotation operation, or with no operation, onto a
 * box. Each vertex is moved by the origin, rotated, dropped onto the plane facing the largest
 * absolute normal component, and scaled by the inverse texture size. ProjectCubic stores the array
 * on the layer. ProjectLW returns it with Y and Z swapped on input, u and v swapped on output,
 * NURBS UVs rescaled, and the Tag of each NURBS operation cleared.
 */
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D;
using Weldatix.Open3D.Storage;

namespace Weldatix.Open3D.Storage {
  public class TxtMapper {

    public TxtMapper() {
    }

    /// <summary>
    /// Returns with no change when the layer has no TextureBuilder. Normals are read as three
    /// floats per face at offset face*3, and face normals are computed when the layer has none.
    /// </summary>
    public static void ProjectCubic(ObjectLayer obj, Vector3 txtSize) {
      Vector3 normal;
      normal = new Vector3();
      Vector3[] faceVertex = new Vector3[3];
      float[,] uv = new float[3,3];
      Vector3 size = txtSize;
      float[] invSize = { 1.0f / size.x, 1.0f / size.y, 1.0f / size.z };
      float[] vertices = obj.Vertices;
      int[] faces = obj.Faces;
      float[] normals = obj.Normals;
      if (normals == null)
        normals = GeomUtils.ComputeFaceNormals(vertices, faces, false);
      int txtIndex = 0;
      TxtMapperStorage txtMapStorage = obj.TextureBuilder;
      if (txtMapStorage == null)
        return;
      // Assigned to the layer before it is filled, so the layer holds the same array this method
      // writes.
      float[] textures = new float[obj.NumFaces * 3 * 2];
      obj.Textures = textures;
      // coordIdx runs through UVNurbs in the order the list yields its face indexes. If the second
      // index yielded is face 7, UVNurbs[6..11] goes to textures[42..47].
      foreach (OperationIndexRangeList operationIndexList in txtMapStorage.OperationToIndexMap.Values) {
        if (!operationIndexList.IsRotation) {
          if (operationIndexList.UVNurbs != null) {
            float[] uvNurbs = operationIndexList.UVNurbs;
            int coordIdx = 0;
            foreach (int idx in operationIndexList) {
              int pos = idx * 6;
              for (int i = 0, t = 0; i < 3; i++, t+=2) {
                textures[pos + t] = uvNurbs[coordIdx++];
                textures[pos + t +1] = uvNurbs[coordIdx++];
              }
            }
          }            
        }
      }
      for (int i = 0, pf = 0; pf < faces.Length; i++, pf += 3) {
        Quaternion rotation = Quaternion.Zero;
        Vector3 origin = Vector3.Zero;
        OperationIndexRangeList operationIndexRangeList = txtMapStorage.IndexToOperation[i];
        // A face with no operation is projected with the identity rotation, so the box axes are
        // the object axes. A NURBS face keeps Quaternion.Zero and is skipped below, keeping its
        // first-pass UVs.
        if (operationIndexRangeList == null)
          rotation = Quaternion.Identity;
        else if (operationIndexRangeList.IsRotation) {
          rotation = operationIndexRangeList.Rotation;
          origin = operationIndexRangeList.Origin;
        }
        if (rotation!=Quaternion.Zero) {
          for (int j = 0; j < 3; j++) {
            faceVertex[j].x = vertices[3 * faces[pf + j]];
            faceVertex[j].y = vertices[3 * faces[pf + j] + 1];
            faceVertex[j].z = vertices[3 * faces[pf + j] + 2];
            // Vertices are moved relative to the operation origin before rotating, so the
            // projection turns about that point.
            faceVertex[j] = faceVertex[j] - origin;
          }
          normal.x = normals[pf];
          normal.y = normals[pf + 1];
          normal.z = normals[pf + 2];
          // The normal is rotated like the vertices, and the absolute values let opposite faces
          // pick the same plane.
          normal =rotation * normal;
          normal.x = normal.x > 0 ? normal.x : -normal.x;
          normal.y = normal.y > 0 ? normal.y : -normal.y;
          normal.z = normal.z > 0 ? normal.z : -normal.z;

          for (int j = 0; j < 3; j++) {
            faceVertex[j] = rotation * faceVertex[j];
          }
          // Z wins ties with X or Y, and Y needs to be strictly largest. A normal of (0.2, 0.9,
          // 0.3) takes the Y branch, giving u = x/size.x and v = -z/size.z; any other case
          // projects onto Z and Y.
          if (normal.z >= normal.x && normal.z >= normal.y) {
            uv[0, 0] = invSize[0] * faceVertex[0].x;
            uv[0, 1] = -invSize[1] * faceVertex[0].y;
            uv[1, 0] = invSize[0] * faceVertex[1].x;
            uv[1, 1] = -invSize[1] * faceVertex[1].y;
            uv[2, 0] = invSize[0] * faceVertex[2].x;
            uv[2, 1] = -invSize[1] * faceVertex[2].y;
          }
          else if (normal.y > normal.x && normal.y > normal.z) {
            uv[0, 0] = invSize[0] * faceVertex[0].x;
            uv[0, 1] = -invSize[2] * faceVertex[0].z;
            uv[1, 0] = invSize[0] * faceVertex[1].x;
            uv[1, 1] = -invSize[2] * faceVertex[1].z;
            uv[2, 0] = invSize[0] * faceVertex[2].x;
            uv[2, 1] = -invSize[2] * faceVertex[2].z;
          }
          else {
            uv[0, 0] = invSize[2] * faceVertex[0].z;
            uv[0, 1] = -invSize[1] * faceVertex[0].y;
            uv[1, 0] = invSize[2] * faceVertex[1].z;
            uv[1, 1] = -invSize[1] * faceVertex[1].y;
            uv[2, 0] = invSize[2] * faceVertex[2].z;
            uv[2, 1] = -invSize[1] * faceVertex[2].y;
          }
          // Both branches advance txtIndex by 6 per face, so it stays equal to face index × 6.
          for (int ii = 0; ii < 3; ii++) {
            textures[txtIndex++] = uv[ii, 0];
            textures[txtIndex++] = uv[ii, 1];
          }
        }
        else {
          txtIndex += 6;
        }
      }      
    }

    /// <summary>
    /// Works like ProjectCubic but leaves obj.Textures unchanged. It returns the array, or null
    /// when the layer has no TextureBuilder.
    /// </summary>
    public static float[] ProjectLW(ObjectLayer obj, Vector3 txtSize) {

      Vector3 normal;
      normal = new Vector3();
      Vector3[] faceVertex = new Vector3[3];
      float[,] uv = new float[3,3];
      Vector3 size = txtSize;
      float[] invSize = { 1.0f / size.x, 1.0f / size.y, 1.0f / size.z };
      float[] vertices = obj.Vertices;
      int[] faces = obj.Faces;
      float[] normals = obj.Normals;
      if (normals == null)
        normals = GeomUtils.ComputeFaceNormals(vertices, faces, false);
      int txtIndex = 0;
      TxtMapperStorage txtMapStorage = obj.TextureBuilder;
      if (txtMapStorage == null)
        return null;
			float[] textures = new float[obj.NumFaces * 3 * 2];
        
      foreach (OperationIndexRangeList operationIndexList in txtMapStorage.OperationToIndexMap.Values) {
        if (!operationIndexList.IsRotation) {
          if (operationIndexList.UVNurbs != null) {
            float[] uvNurbs = operationIndexList.UVNurbs;
            int coordIdx = 0;
            foreach (int idx in operationIndexList) {
              int pos = idx * 6;
              // Each stored pair is written v first, and corners 2 and 3 trade places, so UVNurbs
              // [a,b,c,d,e,f] becomes [b,a,f,e,d,c]. Values are scaled by stored size / requested
              // size: a stored width of 2 and txtSize.x 4 gives a factor of 0.5.
              textures[pos + 1] = uvNurbs[coordIdx++] * (invSize[0] * txtMapStorage.TxtSize[0]);
              textures[pos + 0] = uvNurbs[coordIdx++] * (invSize[1] * txtMapStorage.TxtSize[1]);
              textures[pos + 5] = uvNurbs[coordIdx++] * (invSize[0] * txtMapStorage.TxtSize[0]);
              textures[pos + 4] = uvNurbs[coordIdx++] * (invSize[1] * txtMapStorage.TxtSize[1]);
              textures[pos + 3] = uvNurbs[coordIdx++] * (invSize[0] * txtMapStorage.TxtSize[0]);
              textures[pos + 2] = uvNurbs[coordIdx++] * (invSize[1] * txtMapStorage.TxtSize[1]);
            }
          }            
        }
      }
      for (int i = 0, pf = 0; pf < faces.Length; i++, pf += 3) {
        Quaternion rotation = Quaternion.Zero;
        Vector3 origin = Vector3.Zero;
        OperationIndexRangeList operationIndexRangeList = txtMapStorage.IndexToOperation[i];
        if (operationIndexRangeList == null)
          rotation = Quaternion.Identity;
        else if (operationIndexRangeList.IsRotation) {
          rotation = operationIndexRangeList.Rotation;
          origin = operationIndexRangeList.Origin;
        }
        if (rotation!=Quaternion.Zero) {
          for (int j = 0; j < 3; j++) {
            faceVertex[j].x = vertices[3 * faces[pf + j]];
            // Y and Z of each vertex are swapped on reading, and the normal's Y and Z are swapped
            // the same way.
            faceVertex[j].y = vertices[3 * faces[pf + j] + 2];
            faceVertex[j].z = vertices[3 * faces[pf + j] + 1];
            faceVertex[j] = faceVertex[j] - origin;
          }
          normal.x = normals[pf];
          normal.y = normals[pf + 2];
          normal.z = normals[pf + 1];
          normal =rotation * normal;
          normal.x = normal.x > 0 ? normal.x : -normal.x;
          normal.y = normal.y > 0 ? normal.y : -normal.y;
          normal.z = normal.z > 0 ? normal.z : -normal.z;

          for (int j = 0; j < 3; j++) {
            faceVertex[j] = rotation * faceVertex[j];
          }
          if (normal.z >= normal.x && normal.z >= normal.y) {
            uv[0, 0] = invSize[0] * faceVertex[0].x;
            uv[0, 1] = -invSize[1] * faceVertex[0].y;
            uv[1, 0] = invSize[0] * faceVertex[1].x;
            uv[1, 1] = -invSize[1] * faceVertex[1].y;
            uv[2, 0] = invSize[0] * faceVertex[2].x;
            uv[2, 1] = -invSize[1] * faceVertex[2].y;
          }
          else if (normal.y > normal.x && normal.y > normal.z) {
            uv[0, 0] = invSize[0] * faceVertex[0].x;
            uv[0, 1] = -invSize[2] * faceVertex[0].z;
            uv[1, 0] = invSize[0] * faceVertex[1].x;
            uv[1, 1] = -invSize[2] * faceVertex[1].z;
            uv[2, 0] = invSize[0] * faceVertex[2].x;
            uv[2, 1] = -invSize[2] * faceVertex[2].z;
          }
          else {
            uv[0, 0] = invSize[2] * faceVertex[0].z;
            uv[0, 1] = -invSize[1] * faceVertex[0].y;
            uv[1, 0] = invSize[2] * faceVertex[1].z;
            uv[1, 1] = -invSize[1] * faceVertex[1].y;
            uv[2, 0] = invSize[2] * faceVertex[2].z;
            uv[2, 1] = -invSize[1] * faceVertex[2].y;
          }
          for (int ii = 0; ii < 3; ii++) {
            textures[txtIndex++] = uv[ii, 1];//also swap because bmf
            textures[txtIndex++] = uv[ii, 0];
          }
        }
        else {
          txtIndex += 6;
        }
      }
      // Runs after both passes, so Tag is cleared on every NURBS operation only once the UVs are
      // written.
      foreach (OperationIndexRangeList operationIndexList in txtMapStorage.OperationToIndexMap.Values) {
        if (!operationIndexList.IsRotation)
          operationIndexList.Tag = null;
      }
      return textures;
    }
  }
}
