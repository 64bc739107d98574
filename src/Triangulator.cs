using UnityEngine;
using System.Collections.Generic;

  // Triangulator
  
public class Triangulator 
{
	/// <summary>
	/// Ear-clipping triangulation of a simple polygon given as a list of vertices.
	/// </summary>
	private List<Vector2> m_points = new List<Vector2>();
	
	public Triangulator (Vector2[] points) {
			m_points = new List<Vector2>(points);
	}
	
		
	  // Triangulate
	  // returns: an int[] that contains a list of indices into the array of input points. 
	  // Each group of 3 indices forms a triangle. 
	  // The triangles will be listed in clockwise order.
	  // 
	  // Example: 
	  // 
	  // input:
	  // 	Vector2[]{ Vector2(0,0), Vector2(1,0), Vector2(1,1), Vector2(0,1) }
	  // 
	  // output:
	  // 	int[]{ 0, 3, 1, 1, 3, 2 }
	  //
	 public int[] Triangulate() 
	  {
	    List<int> indices = new List<int>();
	    
	    int n = m_points.Count;
	    if (n < 3)
		return indices.ToArray();
	    
	    int[] V = new int[n];
        // V holds vertex indices in counter-clockwise order, reversing the input when the signed
        // area is not positive.
        if (Area() > 0) {
			for (int v=0; v<n; v++)
				V[v] = v;
		}
			
	    else {
			for (int v=0; v<n; v++)
				V[v] = (n-1)-v;
		}
	
	    int nv = n;
	    // Guard: if a whole pass of 2*nv tries clips no ear, the polygon is self-intersecting or
	    // degenerate, and the partial result is returned.
	    int count = 2*nv;
	    
	    for (int m=0,v=nv-1; nv>2; )
		{
			// we slipped into an infinite loop..
			if( count-- <= 0 )
				return indices.ToArray();
			
			int u = v; 
			if (nv <= u)
		    	u = 0; // previous
			v = u+1;
			if (nv <= v)
		    	v = 0; // new v    
			int w = v+1;
			if (nv <= w)
		    	w = 0; // next
			
			if (Snip (u, v, w, nv, V)) {
				int a, b, c;
		    
				a = V[u]; 
				b = V[v]; 
				c = V[w];
		    
				// add triangle
				indices.Add(a);
				indices.Add(b);
				indices.Add(c);
		   
		    	++ m;
		    
				int s, t;
				// Removes v from the active list by shifting later entries down by one.
				for (s=v,t=v+1; t<nv; s++,t++) 
					V[s] = V[t]; 
				
				--nv;
		
				// reset error detection counter
				count = 2 * nv;
			}
		}
		
		// The triangles are found counter-clockwise; reversing the list makes them clockwise.
		indices.Reverse();
    	return indices.ToArray();
	}
	
		
	  // Calculate area of the contour defined by points
	float Area () 
	{
		int n = m_points.Count;
		
		float A = 0.0f;
		// Shoelace formula; a positive result means counter-clockwise order, and a unit square
		// gives 1.
		for (int p = n - 1, q = 0; q < n; p = q++) {
			Vector2 pVal = m_points[p];
			Vector2 qVal = m_points[q];
			A += pVal.x * qVal.y - qVal.x * pVal.y;
		}
   		return (A * 0.5f);
	}
	
	  
	  // Decide if point Px/Py is inside triangle defined by
	  // (Ax,Ay) (Bx,By) (Cx,Cy)
	bool InsideTriangle (Vector2 A, Vector2 B, Vector2 C, Vector2 P) 
	{
		float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
		ax = C.x - B.x;  
		ay = C.y - B.y;
	    bx = A.x - C.x; 
		by = A.y - C.y;
	    cx = B.x - A.x; 
		cy = B.y - A.y;
	    apx = P.x - A.x; 
		apy = P.y - A.y;
	    bpx = P.x - B.x; 
		bpy = P.y - B.y;
	    cpx = P.x - C.x; 
		cpy = P.y - C.y;

		float aCROSSbp, cCROSSap, bCROSScp;

		aCROSSbp = (ax*bpy - ay*bpx);
		cCROSSap = (cx*apy - cy*apx);
		bCROSScp = (bx*cpy - by*cpx);
		
		// Points on an edge count as inside, so a collinear vertex blocks the ear.
		return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
	}
		
	
	bool Snip(int u, int v, int w, int n, int[] V) 
	{

	    Vector2 A = m_points[V[u]];
		Vector2 B = m_points[V[v]];
		Vector2 C = m_points[V[w]];
		
	  	// Rejects reflex or zero-area corners: the cross product must be positive.
	  	if ( float.Epsilon > (((B.x-A.x)*(C.y-A.y)) - ((B.y-A.y)*(C.x-A.x))) )
			return false;
			
		for (int p=0;p<n;p++) {		
			if( (p == u) || (p == v) || (p == w) )
				continue;
			else {
				Vector2 P = m_points[V[p]];
				if (InsideTriangle(A,B,C,P))
					return false;
			}
		}
		
		return true;
	}
} 
	
/* End Triangulator.cs */
