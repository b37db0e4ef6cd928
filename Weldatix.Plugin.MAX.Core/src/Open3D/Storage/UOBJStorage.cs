/*
 * Holds the data behind texture-mapping operations. OperationIndexRangeListKey identifies an
 * operation either by rotation and origin or by a NURBS surface. OperationIndexRangeList stores
 * the face index ranges of one operation, its projection data and, for NURBS, six UV floats per
 * face. Its enumerator flattens the ranges into single face indexes, in the order TxtMapper uses
 * to read UVNurbs.
 */
using System.Collections;
using System;
using System.Windows.Forms;
using Weldatix.Open3D.MathLib;
using Weldatix.Open3D.Render;
using Weldatix.Render;
using System.Collections.Generic;

namespace Weldatix.Open3D.Storage {
  public class OperationIndexRangeListKey {
    public Quaternion Rotation = Quaternion.Zero;
    public Vector3 Origin = new Vector3(0f, 0f, 0f);
    public Nurbs Nurbs = null;

    public OperationIndexRangeListKey(Quaternion rotation, Vector3 origin) {
      Rotation = rotation;
      Origin = origin;
    }

    public OperationIndexRangeListKey(Nurbs nurbs) {
      Nurbs = nurbs;
    }

    /// <summary>
    /// The hash uses the NURBS when set and the rotation otherwise. Origin is not hashed, so keys
    /// that differ only in origin share a hash but are still unequal.
    /// </summary>
    public override int GetHashCode() {
      if (Nurbs == null)
        return Rotation.GetHashCode();
      else
        return Nurbs.GetHashCode();
    }

    public override bool Equals(object obj) {
      if (GetType() != obj.GetType())
        return false;
      OperationIndexRangeListKey key = (OperationIndexRangeListKey)obj;
      // NURBS are compared only when both keys have one; otherwise rotation and origin decide.
      if (Nurbs != null && key.Nurbs != null) {
        return Nurbs.Equals(key.Nurbs);
      }
      return Rotation.Equals(key.Rotation) && Origin == key.Origin;
    }
  }

  class OperationIndexRangeListEnum : IEnumerator {
    private int current = -1;
    private int i_range = -1;
    private int i_sub_range = -1;
    private IndexRange indexRange = null;
    private ArrayList indexRanges = null;
    private OperationIndexRangeList operationIndexRangeList = null;

    public OperationIndexRangeListEnum(OperationIndexRangeList operationIndexRangeList) {
      this.operationIndexRangeList = operationIndexRangeList;
      indexRanges = operationIndexRangeList.IndexRanges;
    }

    /// <summary>
    /// Steps through each range from First, moving to the next range when one is used up and
    /// skipping empty ranges. Ranges [3-4] and [9-9] yield 3, 4, 9.
    /// </summary>
    public bool MoveNext() {
      i_sub_range++;
      while (i_range == -1 || i_sub_range == indexRange.Count) {
        i_range++;
        if (i_range == indexRanges.Count)
          return false;
        i_sub_range = 0;
        indexRange = (IndexRange)indexRanges[i_range];
        current = indexRange.First + i_sub_range;
        if (indexRange.Count > 0)
          return true;
      }
      current = indexRange.First + i_sub_range;
      return true;
    }

    public void Reset() {
      // Restores the start state, so the next MoveNext begins at the first range.
      i_range = i_sub_range = -1;
    }


    public object Current {
      get { return current; }
    }
  }

  public class OperationIndexRangeList : IndexRangeList, IEnumerable {
    /// <summary>
    /// True whenever no NURBS is set, including for lists built with the rotation constructor.
    /// </summary>
    public bool IsRotation { get { return Nurbs == null; } }
    public Quaternion Rotation = Quaternion.Zero;
    public Vector3 Origin = new Vector3(0f, 0f, 0f);
    public Nurbs Nurbs = null;
    public object Tag = null;
    public float[] UVNurbs = null;

    public OperationIndexRangeList(Quaternion rotation, Vector3 origin) {
      Rotation = rotation;
      Origin = origin;
    }

    public OperationIndexRangeList(Nurbs nurbs) {
      Nurbs = nurbs;
    }

    /// <summary>
    /// Must be called after all ranges are added and before SetUV, since the array is sized from
    /// Count at this moment.
    /// </summary>
    public void BeginUV() {
      UVNurbs = new float[6 * Count];
    }
    /// <summary>
    /// idx is the position in enumeration order and must be below Count as of BeginUV, not a face
    /// index.
    /// </summary>
    public void SetUV(int idx, float[] uv) {
      int pos = idx * 6;
      UVNurbs[pos] = uv[0];
      UVNurbs[pos+1] = uv[1];
      UVNurbs[pos+2] = uv[2];
      UVNurbs[pos+3] = uv[3];
      UVNurbs[pos+4] = uv[4];
      UVNurbs[pos+5] = uv[5];
    }

    public override string ToString() {
      string idxLst = "";
      foreach (IndexRange range in indexRangeList)
        idxLst += "[" + range.First + "-" + range.Last + "] ";
      return Rotation + " " + Origin + "," + (Nurbs != null ? Nurbs.ToString() :"")
        + " (" + count + ") " + idxLst;
    }

    #region IEnumerable Members
    public IEnumerator GetEnumerator() {
      return new OperationIndexRangeListEnum(this);
    }
    #endregion
  }

}
