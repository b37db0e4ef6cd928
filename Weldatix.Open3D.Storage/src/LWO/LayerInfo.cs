namespace Weldatix.Open3D.Storage.LWO{
	internal class LayerInfo{
		public float[] vertices;
		#region Polygons
		/// <summary>
		/// A byte count limits each polygon to 255 vertices.
		/// </summary>
		public byte[] polyCount;
		public int[] polyMap;
		public int[] polyList;
		public int[] polyToMaterial; //array di indici verso la lista dei materiali
		#endregion
		#region Surface
		public float[] textures;
		public float[] vertexUV;
		#endregion

		public LayerInfo() {
		}
	}
}
