/*
 * Serializes an Alembic layer as one block: a transform, a scale and walk parameters, then the raw
 * bytes of an external .abc file. On read, the embedded bytes are written out to the path that
 * AlambicPath derives from the static ObjectLoadPath, and a new AlembiLayerStorage points at that
 * path. On write, the bytes are read back from the storage's filePath. ObjectLoadPath must be set
 * before OnRead runs, and every instance shares it. The field order depends on the block version,
 * and versions below 2 store the file bytes before the matrix.
 */
using System;
using System.IO;
using Weldatix.Open3D;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.O3D
{
    public class BlockAlembic : O3dBlock
    {
        /// <summary>
        /// Path of the file being loaded, shared by all instances; AlambicPath is derived from it
        /// on every access.
        /// </summary>
        public static string ObjectLoadPath = "";
        public static bool SynolinServerMode = false;
        /// <summary>
        /// Puts the .abc next to the loaded file with the same base name, so /a/b/model.o3d gives
        /// /a/b/model.abc. When the loaded file's name begins with "-1", the .abc goes into a Tmp
        /// folder four directories above the file's parent instead. An empty ObjectLoadPath makes
        /// FileInfo throw.
        /// </summary>
        public static string AlambicPath {
            get {
                FileInfo file_info_Alambic = new FileInfo(ObjectLoadPath);
                if (file_info_Alambic.Name.StartsWith("-1"))
                {
                    return Directory.GetParent(ObjectLoadPath).Parent.Parent.Parent.Parent.FullName + "/Tmp/" + Path.GetFileNameWithoutExtension(ObjectLoadPath) + ".abc";
                }
                else
                    return Directory.GetParent(ObjectLoadPath).FullName + "/" + Path.GetFileNameWithoutExtension(ObjectLoadPath) + ".abc";

            }
        }

        /// <summary>
        /// Chunk size for copying embedded bytes: 130000 bytes are read as two 64000-byte chunks,
        /// then a 2000-byte remainder.
        /// </summary>
        static int blockSize = 64000;

        public AlembiLayerStorage AlembiStorage {
            get;
            private set;
        }

        public BlockAlembic(byte version)
            : base(BlockType.Alembic, version)
        {
        }
        /// <summary>
        /// Version 4 is the layout OnWrite produces, which includes the scale and walk fields.
        /// </summary>
        public BlockAlembic(AlembiLayerStorage AlembiStorage)
            : base(BlockType.Alembic, 4)
        {
            this.AlembiStorage = AlembiStorage;
        }

        public override void OnRead(BinaryReader reader, bool stopOnError)
        {
            log.Debug("Reading alembic v: " + version);
            if (version >= 2)
            {
                // From version 2 the matrix comes first. Version 3 adds the scale, and version 4
                // adds walk speed and rotation, so each gate reads only the fields that version
                // stored.
                var matrix4 = Read(reader);
                AlembiStorage = new AlembiLayerStorage(AlambicPath, matrix4);
                if (version >= 3)
                {
                    AlembiStorage.Scale = reader.ReadSingle();
                }
                if (version >= 4)
                {
                    AlembiStorage.WalkSpeed = reader.ReadSingle();
                    AlembiStorage.WalkRot = new MathLib.Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                }
                var count = reader.ReadInt32();
                if (count > 0)
                {
                    // An existing non-empty .abc is left as it is and the embedded copy is
                    // skipped, so the reader still ends after this block's data.
                    if (!File.Exists(AlambicPath) || (File.Exists(AlambicPath) && new FileInfo(AlambicPath).Length == 0))
                    {
                        var data1 = new byte[count];
                        var readcount1 = data1.Length / blockSize;
                        for (var i = 0; i < readcount1; i++)
                            reader.Read(data1, i * blockSize, blockSize);
                        if (data1.Length > readcount1 * blockSize)
                            reader.Read(data1, readcount1 * blockSize, data1.Length - readcount1 * blockSize);
                        File.WriteAllBytes(AlambicPath, data1);
                    }
                    else
                    {
                        reader.ReadBytes(count);
                    }
                }
            }
            else
            {
                // Layout for versions 0 and 1: the byte count and file bytes come first, then the
                // matrix. The bytes are consumed even when the file is not rewritten.
                var counthh = reader.ReadInt32();
                if (counthh > 0)
                {
                    var datahh = new byte[counthh];
                    var readcountthh = datahh.Length / blockSize;
                    for (var i = 0; i < readcountthh; i++)
                        reader.Read(datahh, i * blockSize, blockSize);
                    if (datahh.Length > readcountthh * blockSize)
                        reader.Read(datahh, readcountthh * blockSize, datahh.Length - readcountthh * blockSize);
                    if (!File.Exists(AlambicPath) || (File.Exists(AlambicPath) && new FileInfo(AlambicPath).Length == 0))
                    {
                        File.WriteAllBytes(AlambicPath, datahh);
                    }
                }
                var m = Read(reader);


                AlembiStorage = new AlembiLayerStorage(AlambicPath, m);
            }
        }
        protected override void OnWrite()
        {
            string filename = AlembiStorage.filePath;
            Write(AlembiStorage.Transform);
            writer.Write(AlembiStorage.Scale);
            writer.Write(AlembiStorage.WalkSpeed);
            writer.Write(AlembiStorage.WalkRot.x);
            writer.Write(AlembiStorage.WalkRot.y);
            writer.Write(AlembiStorage.WalkRot.z);
            // A missing file is stored as a zero count, which OnRead treats as no embedded data.
            if (File.Exists(filename))
            {

                var data = File.ReadAllBytes(filename);
                writer.Write(data.Length);
                writer.Write(data);

            }
            else
                writer.Write(0);

        }


        /// <summary>
        /// Reads 16 floats row by row, m00 to m33, the same order Write emits.
        /// </summary>
        private Matrix4 Read(BinaryReader reader)
        {
            Matrix4 transform = new Matrix4();

            transform.m00 = reader.ReadSingle();
            transform.m01 = reader.ReadSingle();
            transform.m02 = reader.ReadSingle();
            transform.m03 = reader.ReadSingle();

            transform.m10 = reader.ReadSingle();
            transform.m11 = reader.ReadSingle();
            transform.m12 = reader.ReadSingle();
            transform.m13 = reader.ReadSingle();

            transform.m20 = reader.ReadSingle();
            transform.m21 = reader.ReadSingle();
            transform.m22 = reader.ReadSingle();
            transform.m23 = reader.ReadSingle();

            transform.m30 = reader.ReadSingle();
            transform.m31 = reader.ReadSingle();
            transform.m32 = reader.ReadSingle();
            transform.m33 = reader.ReadSingle();
            return transform;
        }
        void Write(Matrix4 Transform)
        {
            writer.Write(Transform.m00);
            writer.Write(Transform.m01);
            writer.Write(Transform.m02);
            writer.Write(Transform.m03);

            writer.Write(Transform.m10);
            writer.Write(Transform.m11);
            writer.Write(Transform.m12);
            writer.Write(Transform.m13);

            writer.Write(Transform.m20);
            writer.Write(Transform.m21);
            writer.Write(Transform.m22);
            writer.Write(Transform.m23);

            writer.Write(Transform.m30);
            writer.Write(Transform.m31);
            writer.Write(Transform.m32);
            writer.Write(Transform.m33);
        }

    }
}
