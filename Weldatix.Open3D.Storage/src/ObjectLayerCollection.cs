/*
 * A typed list of ObjectLayer built on CollectionBase, where names decide identity. Add looks for
 * an existing layer with the same name, ignoring case, and updates it instead of appending; it
 * compares geometry first when asked or when that layer has scattering darts. IndexOf, by
 * contrast, matches names exactly.
 */
using System;
using System.Collections;

namespace Weldatix.Open3D.Storage
{
    /// <summary>
    /// Collection of layers
    /// </summary>
    public class ObjectLayerCollection : CollectionBase
    {
        /// <summary>
        /// Indexer by position
        /// </summary>
        public ObjectLayer this[int idx] {
            get { return (ObjectLayer) this.List[idx]; }
            set { this.List[idx] = (ObjectLayer) value;}
        }

        /// <summary>
        /// Create collection of layers
        /// </summary>
        public ObjectLayerCollection() 
        {
        }

        /// <summary>
        /// Dispose object message
        /// </summary>
        public void Dispose()
        {
		    // Each layer is emptied through its own Clear before the list is emptied, so arrays
		    // shared through Duplicate are released from every layer in the list.
		    foreach(ObjectLayer layer in this) {
		        layer.Clear();
		    }
		    this.Clear();
        }

        /// <summary>
        /// Find index of a layer, given by name
        /// </summary>
        /// <param name="layerName">Layer name</param>
        /// <returns>Index or -1 if index not found</returns>
        public int IndexOf( string layerName )
        {
		    for(int i=0; i<List.Count; ++i) {
		        // The comparison is case-sensitive and the first match wins, unlike the
		        // case-insensitive matching in Add and ClearLayer.
		        if (((ObjectLayer)List[i]).Name == layerName){
		            return i;
		        }
		    }
		    return -1;
        }
        
        private bool CheckEqual(float[] v1, float[] v2) {
        	// Compares element by element with exact equality; both arrays must be non-null.
        	if (v1.Length != v2.Length)
        		return false;
        	for(int s=v1.Length,i=0; i<s; ++i) {
        		if (v1[i]!=v2[i])
        			return false;
        	}
        	return true;
        }
        private bool CheckEqual(int[] v1, int[] v2) {
        	if (v1.Length != v2.Length)
        		return false;
        	for(int s=v1.Length,i=0; i<s; ++i) {
        		if (v1[i]!=v2[i])
        			return false;
        	}
        	return true;
        }
        
        public ObjectLayer Add( ObjectLayer layer )
        {
			bool isEQ = false;
        	// No geometry comparison is requested, so a name match replaces the data unless the
        	// existing layer has scattering darts.
        	return this.Add(layer, false, ref isEQ);
        }

        /// <summary>
        /// Add layer to the collection. If layer already exists then 
        /// new values will replace the olds.
        /// </summary>
        /// <param name="layer">newly added layer</param>
        public ObjectLayer Add( ObjectLayer layer, bool checkEQ, ref bool isEQ )
        {
            bool bb;
        	foreach(ObjectLayer l in List) {
                if (l.Name.ToUpper() == layer.Name.ToUpper()) {
                	bb = false;
                	// Without checkEQ or darts, bb stays false and the existing layer's data is
                	// always replaced. With either, vertices, faces and UVs must all match; a null
                	// UV array matches only another null.
                	if (checkEQ || l.ScatteringDarts!=null) {
                		bb = CheckEqual(l.Vertices, layer.Vertices);
                		if (bb)
                			bb = CheckEqual(l.Faces, layer.Faces);
                		if (bb) {
                			if (l.Textures==null && layer.Textures!=null
                			  || l.Textures!=null && layer.Textures==null)
                				bb = false;
                			if (l.Textures!=null && layer.Textures!=null)
                				bb = CheckEqual(l.Textures, layer.Textures);
                		}
                		if (!bb)
                			log4net.LogManager.GetLogger("ObjectLayerCollection").Debug("Layer " + layer.Name + " DIFFER");
                	}
                	if (!bb) {
                		// The new arrays are assigned by reference, not copied. Darts are dropped
                		// and the texture builder is resized to the new face count.
                		l.Vertices = layer.Vertices;
	                    l.Faces = layer.Faces;
	                    l.Textures = layer.Textures;
	                    l.ScatteringDarts = null;
	                    l.EnsureIntegrity();
                	}
                    // Material is replaced even when the geometry matched. The existing instance
                    // is returned, not the argument.
                    l.Material = layer.Material;
                    isEQ = bb;
                    return l;
                }
            }
            isEQ = false;
            List.Add(layer);
            return layer;
        }
     
        public void ClearLayer(ObjectLayer layer) 
        {
            
            ArrayList lrs = new ArrayList();
            // Empties the first layer whose name matches, ignoring case. The passed instance is
            // removed only when no earlier entry shares its name, because the loop stops at the
            // first match.
            foreach(ObjectLayer l in List) {
                if (l==layer)
                    lrs.Add(l);

                if (l.Name.ToUpper() == layer.Name.ToUpper()) {
                    l.Vertices = new float[] {};
                    l.Faces = new int[] {};
                    l.Material = new MaterialStorage();
                    break;
                }
            }
            
            foreach(object o in lrs) {
                List.Remove(layer);
            }
        }
        
        public void Remove(ObjectLayer layer)
        {
            // The Contains check turns removal of a layer that is not in the list into a no-op.
            if (List.Contains(layer)) {
	            List.Remove(layer);    
            }
        }
    }
}
