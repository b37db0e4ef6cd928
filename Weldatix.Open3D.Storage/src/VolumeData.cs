/*
 * Holds volume data: named grids, each with integer bounds, a transform, a value range and
 * optional level-of-detail data, together with the volume's raw bytes in its native format and a
 * tag naming that format.
 */
using System;
using System.Collections.Generic;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage
{
    public class GridData
    {
        public string Name { get; set; }
        public BoxInt32 BoundinBox { get; set; }
        public Box BoundinBoxScaled
        {
            get
            {
                // Built fresh on each read from the integer box and scaled by the transform's
                // scale; BoundinBox itself is not changed.
                Box box = new Box(BoundinBox);
                box.Scale(Transform.Scale);
                return box;
            }
        }
        public Matrix4 Transform { get; set; }
        /// <summary>
        /// The range starts inverted, so MaxValue &lt; MinValue means no value has been recorded
        /// yet.
        /// </summary>
        public float MinValue { get; set; } = float.MaxValue;
        public float MaxValue { get; set; } = float.MinValue;
        public float ValueMultiplicator
        {
            get
            {
                if (MaxValue < MinValue)
                    return 1;
                if (MaxValue == 0)
                    return 1;
                // The power of ten that brings MaxValue to at most 1. Example: 350 gives
                // ceil(2.54) = 3 and a factor of 0.001, so 350 maps to 0.35.
                int n_digits = (int)(Math.Ceiling(Math.Log10(MaxValue)));
                return (float)Math.Pow(10, (-n_digits));
            }
        }

        /// <summary>
        /// True once LodBoundinBox has been assigned.
        /// </summary>
        public bool HasLod { get => LodBoundinBox != null; }
        public BoxInt32 LodBoundinBox { get; set; }
        public float[] LodData { get; set; }
        
        public GridData()
        {
            this.BoundinBox = new BoxInt32();
            this.Transform = Matrix4.Identity;
        }
    }

    public class Volume
    {
        public Dictionary<string, GridData> Grids { get; private set; }
        public FormatType FormatType { get; private set; }
        public byte[] NativeData { get; private set; }
        public Vector3 ImportScale { get; set; } = Vector3.UnitScale;

        public Volume()
        {
            Grids = new Dictionary<string, GridData>();
        }

        public void SetVolumeData(FormatType formatType, byte[] data)
        {
            this.FormatType = formatType;
            this.NativeData = data;
        }

        public void ClearVolumeData()
        {
            this.FormatType = FormatType.None;
            this.NativeData = null;
        }

        public void SaveNativeFile(string filePath)
        {
            // After ClearVolumeData, NativeData is null and File.WriteAllBytes throws.
            System.IO.File.WriteAllBytes(filePath, NativeData);
        }

        public void LoadNativeFile(string filePath)
        {
            // FormatType is left as it was; only the bytes are replaced.
            NativeData = System.IO.File.ReadAllBytes(filePath);
        }

        public Volume Clone()
        {
            // The clone refers to the same Grids dictionary and NativeData array, so edits through
            // either object show in both; ImportScale keeps its default.
            Volume volume = new Volume();
            volume.Grids = this.Grids;
            volume.SetVolumeData(this.FormatType, this.NativeData);
            return volume;
        }
    }
}
