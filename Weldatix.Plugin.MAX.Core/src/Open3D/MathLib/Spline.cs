using Weldatix.Open3D.MathLib;

namespace Weldatix.Open3D.MathLib
{
	public class Spline
	{
		// vettore dei punti dello spline
		public System.Collections.ArrayList pointList = new System.Collections.ArrayList();

		// costruttore
        public Spline() { }
		
		// questa funzione aggiunge il punto v alla lista dei punti
		public void Add(Vector3 v)
		{ pointList.Add(v); }
		
		// questa funzione sposta il punto con indice pointIDx al valore v
		public void Move(int pointIDx, Vector3 v)
		{ pointList[pointIDx] = v; }
		
		// questa funzione elimina il punto dalla lista
		public void RemoveAt(int pointIDx)
		{ pointList.RemoveAt(pointIDx); }
		
		//questa funzione trasla il nostro spline di un vettore v
		public void Translate(Vector3 v)
		{	
			for (int i = 0; i < pointList.Count; i++)
			{
				pointList[i] = (Vector3)pointList[i] + v;
			}
		}
		
		// questa funzione pulisce il nostro spline
		public void Clear()
		{ pointList.Clear(); }
		
		/// <summary>
		/// Reverses the point order; an empty list stays empty.
		/// </summary>
		public void Invert()
		{ 
			System.Collections.ArrayList vTmp = new System.Collections.ArrayList();
			for (int i = pointList.Count-1; i >= 0; i-- )
				vTmp.Add(pointList[i]);
			// The field gets a new list, so a list reference read earlier from pointList keeps the
			// old order.
			pointList = vTmp;
		}
	}
}
