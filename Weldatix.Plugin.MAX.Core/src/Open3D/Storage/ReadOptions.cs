/*
 * Holds the settings for one read: assembly mode, aggregation level, rotation, text decoding,
 * password, name normalization and per-layer polygon reduction. ObjectReader reads these, and may
 * set AssemblyMode while it runs.
 */
using System.Collections.Generic;
using System.Text;

namespace Weldatix.Open3D.Storage
{
	public class ReadOptions
	{
		/// <summary>
		/// Undefined makes ObjectReader.InteractivePostProcess show the read-options dialog.
		/// </summary>
		private LoadOptionsAssemblyMode assemblyMode = LoadOptionsAssemblyMode.Undefined;
		private sbyte aggregationLevel = -1;
		private LoadOptionsRotation rotation = LoadOptionsRotation.Undefined;
		private TextDecodingMode encoding = TextDecodingMode.UTF8;
		private string password = null;

		public bool NormalizeNames = true;

		/// <summary>
		/// Maps a layer name to the percentage of its faces to remove.
		/// </summary>
		public Dictionary<string, float> polygonRecduction = new Dictionary<string, float>();

		public string Password { set { password = value; } get { return password; } }
		public TextDecodingMode Encoding { set { encoding = value; } get { return encoding; } }
		public string EncodingName { get { return StorageManager.GetDotNetDecodingModeName(Encoding); } }

		public LoadOptionsAssemblyMode AssemblyMode { set { assemblyMode = value; } get { return assemblyMode; } }
		public sbyte AggregationLevel { set { aggregationLevel = value; } get { return aggregationLevel; } }
		public LoadOptionsRotation Rotation { set { rotation = value; } get { return rotation; } }

		public ReadOptions()
		{
		}

		/// <summary>
		/// Other settings take their defaults. The password stays null in both of these
		/// constructors.
		/// </summary>
		public ReadOptions(LoadOptionsAssemblyMode assemblyMode)
			: this(assemblyMode, -1, TextDecodingMode.UTF8, LoadOptionsRotation.Undefined)
		{
		}

		public ReadOptions(LoadOptionsAssemblyMode assemblyMode, sbyte aggregationLevel, TextDecodingMode encoding, LoadOptionsRotation rotation)
		{
			this.assemblyMode = assemblyMode;
			this.aggregationLevel = aggregationLevel;
			this.encoding = encoding;
			this.rotation = rotation;
		}
		/// <summary>
		/// Example: with 25 stored for a layer of 1000 faces, (1 - 0.25) * 1000 gives 750. The cast
		/// truncates, so 33.3 on 10 faces gives 6.67, returned as 6. A layer with no entry returns
		/// numFaces unchanged.
		/// </summary>
		public int GetPolygonCountAfterReduction(ObjectLayer layer)
		{
			return
				polygonRecduction.ContainsKey(layer.Name) ?
				(int)((1f - (polygonRecduction[layer.Name] / 100f)) * layer.NumFaces) : layer.numFaces;
		}
	}
}
