using System;
using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.Storage.LWO{
	/// <summary>
	/// Contiene le informazioni di un Layer di un oggetto e gestisce il ri-orientamento degli indici 
	/// di vertici e di materiali 
	/// </summary>
	internal class LWOObject{
		/// <summary>
		/// Three indices per triangle into vertexList, which holds 3 floats per vertex.
		/// </summary>
		private SmartArray<int> faceList = new SmartArray<int>();
		private SmartArray<float> vertexList = new SmartArray<float>();
		public ObjectLayer layer;

		public bool IsEmpty{
			get{
				return (this.faceList.Count == 0);
			}
		}

		private float[] v, n, t, vertexUV;
		private byte[] polyCount;
		private int[] polyMap;
		private int[] polyList;

		private SmartArray<float> faceUVList;
		/// <summary>
		/// Maps a source vertex to its index in vertexList, or -1 if it has not been copied yet, so
		/// shared vertices are stored once.
		/// </summary>
		private int[] takeVertex;

		public LWOObject(string name){
			this.layer = new Open3D.Storage.ObjectLayer();
			this.layer.Name = name;
			this.layer.Material = new Open3D.Storage.MaterialStorage();
		}

		/// <summary>
		/// Imposta le informazioni sui vertici e ne memorizza gli array negli attributi
		/// </summary>
		public void Set(float[] v, float[] n, float[] t, float[] vertexUV){
			this.v = v;
			this.n = n;
			this.t = t;
			this.vertexUV = vertexUV;

			// The map is rebuilt for each vertex set because the indices refer to the new v.
			takeVertex = new int[v.Length/3];
			for(int i=0; i<takeVertex.Length; i++){
				takeVertex[i] = -1;
			}
		}

		/// <summary>
		/// Imposta le informazioni sui poligoni e ne memorizza gli array negli attributi
		/// </summary>
		public void Set(byte[] polyCount, int[] polyMap, int[] polyList){
			this.polyCount = polyCount;
			this.polyMap = polyMap;
			this.polyList = polyList;
		}

		/// <summary>
		/// Libera le informazioni che non servono più dentro lo stesso oggetto
		/// </summary>
		public void ClearForNewLayer(){
			this.v = this.n = this.t = null;
			this.polyCount = null;
			this.polyList = this.polyMap = null;
		}

		/// <summary>
		/// Inizializza le informazioni sulla struttura dell'oggetto del layer
		/// </summary>
		public void Build(){
			this.layer.Vertices = this.vertexList.ToArray();
			this.layer.Faces = this.faceList.ToArray();
			this.layer.BuildBound();
			if (this.faceUVList != null){
				this.layer.Textures = this.faceUVList.ToArray();
			}
		}

		public void AddPoly(int polyIdx){
			// Per-corner UVs apply when t holds two floats per polyList entry. Faces added before
			// then get zero UVs, which keeps two floats per face index.
			if (this.t != null && this.t.Length == this.polyList.Length*2 && this.faceUVList == null){
				this.faceUVList = new SmartArray<float>();
				if (this.faceList.Count > 0){
					for(int i=0; i<this.faceList.Count; i++ ){
						//L'array faceUVList deve avere lo stesso numero di indici faceList
						this.faceUVList.Add(0);
						this.faceUVList.Add(0);
					}
				}
			}
			// An out-of-range polygon index is ignored.
			if (polyIdx >= polyCount.Length)
				return;
			
			if (polyCount[polyIdx] > 2){
				int v0, v1, v2;
				int start = polyMap[polyIdx];
				// A polygon with n corners yields n-2 triangles, read as consecutive triples of
				// polyList from polyMap. For example, 4 corners read six entries. Polygons with 2
				// or fewer corners are skipped.
				int length = polyCount[polyIdx]-2;
				for(int i=0; i<length; i++){
					v0 = polyList[start];
					v1 = polyList[start+1];
					v2 = polyList[start+2];
					// A degenerate triangle is dropped together with its UVs, so the two lists
					// stay aligned.
					if (CheckTriangle(v0,v1,v2)){
						this.AddVertex(v0);
						this.AddVertex(v1);
						this.AddVertex(v2);
						if (this.faceUVList != null){
							if (this.t != null){
								this.AddFaceUV(start);
								this.AddFaceUV(start+1);
								this.AddFaceUV(start+2);
							}else{
								// Zero UVs keep two floats per corner when this layer has no t.
								for(int j=0; j<6; j++){
									this.faceUVList.Add(0);
								}
							}
						}
					}
					start += 3;
				}
			}
		}

		private bool CheckTriangle(int v0, int v1, int v2){
			int i = v0*3;
			Vector3 p0 = new Vector3(this.v[i],this.v[i+1],this.v[i+2]);
			i = v1*3;
			Vector3 p1 = new Vector3(this.v[i],this.v[i+1],this.v[i+2]);
			i = v2*3;
			Vector3 p2 = new Vector3(this.v[i],this.v[i+1],this.v[i+2]);
			float a,b,c;
			Vector3 l0 = p1-p0;
			a = l0.Length;
			Vector3 l1 = p2-p0;
			b = l1.Length;
			c = (p2-p1).Length;
			// Heron's formula gives area squared. Sides 3, 4 and 5 give p=6 and 6·3·2·1=36.
			// Collinear points give 0.
			float p = (a+b+c)/2f;
			float area = p*(p-a)*(p-b)*(p-c);
			return area > float.Epsilon;
		}

		private void AddVertex(int vindex){
			try{
				int v = this.takeVertex[vindex];
				if (v == -1){
					//il vertice non è ancora stato aggiunto:
					//lo si copia nella lista dei vertici.
					int index = vindex * 3;
					this.vertexList.Add(this.v[index]);
					this.vertexList.Add(this.v[index+1]);
					this.vertexList.Add(this.v[index+2]);
					// The index of the vertex just appended. A count of 6 gives 1.
					v = (this.vertexList.Count-1)/3;
					this.takeVertex[vindex] = v;
				}
				faceList.Add(v);
			}catch(Exception){}
			
		}

		private void AddFaceUV(int idx){
			this.faceUVList.Add(this.t[idx*2]);
			this.faceUVList.Add(this.t[idx*2+1]);
		}
	}
}
