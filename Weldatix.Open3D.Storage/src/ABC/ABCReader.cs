/*
 * Loads an Alembic .abc file into an AlembicStreamMesh. Any stream already open on the same path
 * is disconnected first, a descriptor and settings object are attached, and the file is loaded and
 * evaluated at time zero. In the default pure-layer mode the mesh is returned as is, and any other
 * mode goes through an interactive post-processing step.
 */
using System.IO;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.ABC
{
	public class ABCReader : ObjectReader
	{
		public override int Version => 1;

		public override ObjectFormat[] InputFormats
		{
			get
			{
				return new ObjectFormat[]
				{
				new ObjectFormat("Alambic", ".abc")
			};
			}
		}

		public override LoadOptionsAssemblyMode DefaultAssemblyMode { get => LoadOptionsAssemblyMode.Layers_Pure; }


		public override ObjectMesh Load(string filePath, ObjectFormat format, ReadOptions options, IFormReadOptions iFormReadOptions, bool stopOnError)
		{
			string name = Path.GetFileNameWithoutExtension(filePath);


			// Runs before the new stream is built, so no earlier stream stays connected to this
			// file path.
			AlembicStream.DisconnectStreamsWithPath(filePath);

			AlembicStreamSettings alembicSettings = new AlembicStreamSettings();

			EmbeddedAlembicStreamDescriptor alembicDesc = new EmbeddedAlembicStreamDescriptor();
			alembicDesc.PathToAbc = (filePath);
			alembicDesc.Settings = (alembicSettings);


			AlembicStreamMesh embeddedAlembic = new AlembicStreamMesh();
			embeddedAlembic.AlembiStorage = new AlembiLayerStorage(filePath, Matrix4.Identity);
			embeddedAlembic.StreamDescriptor = alembicDesc;
			embeddedAlembic.Settings = (alembicSettings);


			embeddedAlembic.LoadFromFile(filePath);


			embeddedAlembic.UpdateImmediately(0);



			if (options.AssemblyMode == LoadOptionsAssemblyMode.Layers_Pure)
			{
				return embeddedAlembic;
			}
			else
			{
				ProgressForm_Show();
				return InteractivePostProcess(filePath, options, iFormReadOptions, embeddedAlembic);
			}
		}
	}
}
