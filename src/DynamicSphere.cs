/*
 * Builds a UV sphere of `radius` from a vertex at each pole and latitudeSegments rings between
 * them. Each ring has longitudeSegments+1 vertices, and the last one repeats the first position so
 * that u can reach 1. Normals are the normalized positions, and UVs run u around the longitude and
 * v down the latitude. The triangles form a fan at the top pole, quads between neighboring rings,
 * and a fan at the bottom pole.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DynamicSphere : DynamicGeo
{
    public float radius = 1.0f;
    public int longitudeSegments = 24;
    public int latitudeSegments = 16;
    
    #region Overrides
    public override void SetupGeo(Mesh mesh)
    {        
        // Clear the mesh first.
        mesh.Clear();
        
        // Longitude |||
        // Latitude ---
        
        Vector3[] vertices = new Vector3[(longitudeSegments  + 1) * latitudeSegments + 2];
        // For the defaults of 24 and 16 segments this is 25·16 + 2 = 402 vertices.
        float _pi = Mathf.PI;
        float _2pi = _pi * 2f;
        
        vertices[0] = Vector3.up * radius;
        for( int lat = 0; lat < latitudeSegments; lat++ ) {
            // Rings sit at (lat+1)/(latitudeSegments+1) of π from the top, so neither pole falls
            // on a ring; with 16 rings the step is π/17.
            float a1 = _pi * (float)(lat + 1) / (latitudeSegments + 1);
            float sin1 = Mathf.Sin(a1);
            float cos1 = Mathf.Cos(a1);
            
            for( int lon = 0; lon <= longitudeSegments; lon++ ) {
                // The last column uses angle 0 instead of 2π, which places it exactly on top of
                // column 0.
                float a2 = _2pi * (float)(lon == longitudeSegments ? 0 : lon) / longitudeSegments;
                float sin2 = Mathf.Sin(a2);
                float cos2 = Mathf.Cos(a2);
                vertices[ lon + lat * (longitudeSegments + 1) + 1] = new Vector3( sin1 * cos2, cos1, sin1 * sin2 ) * radius;
            }
        }
        vertices[vertices.Length-1] = Vector3.up * -radius;
        
        Vector3[] normales = new Vector3[vertices.Length];
        for( int n = 0; n < vertices.Length; n++ )        
            normales[n] = vertices[n].normalized;
        
        
        //UV Calculations
        
        Vector2[] uvs = new Vector2[vertices.Length];
        uvs[0] = Vector2.up;
        uvs[uvs.Length-1] = Vector2.zero;
        for( int lat = 0; lat < latitudeSegments; lat++ )
            for( int lon = 0; lon <= longitudeSegments; lon++ ) {
            // v runs from 1 at the top pole to 0 at the bottom, so ring lat gets 1 −
            // (lat+1)/(latitudeSegments+1).
            uvs[lon + lat * (longitudeSegments + 1) + 1] = new Vector2( (float)lon / longitudeSegments, 1f - (float)(lat+1) / (latitudeSegments + 1) ) ;
        }
        
        
        // Triangles
        int nbFaces = vertices.Length;
        // Sized at two triangles per vertex (804 for 402 vertices), while the loops below fill
        // 2·longitude·latitude triangles (768); the rest of the array stays zero.
        int nbTriangles = nbFaces * 2;
        int nbIndexes = nbTriangles * 3;
        int[] triangles = new int[ nbIndexes ];
        int i = 0;
        
        //Top Cap
        for( int lon = 0; lon < longitudeSegments; lon++ ) {
            
            // Fan over the first ring, whose indices run from 1 to longitudeSegments+1.
            triangles[i++] = lon + 2;
            triangles[i++] = lon + 1;
            triangles[i++] = 0;
        }
        
        //Middle
        for( int lat = 0; lat < latitudeSegments - 1; lat ++ ) {
            for( int lon = 0; lon < longitudeSegments; lon++ ) {
                int current = lon + lat * (longitudeSegments + 1) + 1;
                // `next` is the same column one ring further down, so each quad is split into two
                // triangles.
                int next = current + longitudeSegments + 1;
                
                triangles[i++] = current;
                triangles[i++] = current + 1;
                triangles[i++] = next + 1;
                
                triangles[i++] = current;
                triangles[i++] = next + 1;
                triangles[i++] = next;
                
            }
        }
        
        //Bottom Cap
        for( int lon = 0; lon < longitudeSegments; lon++ ) {
            triangles[i++] = vertices.Length - 1;
            // Fan over the last ring around the bottom pole; for 402 vertices, lon=0 gives (401,
            // 399, 400).
            triangles[i++] = vertices.Length - (lon+2) - 1;
            triangles[i++] = vertices.Length - (lon+1) - 1;
        }        
        
        mesh.vertices = vertices;
        mesh.normals = normales;
        mesh.uv = uvs;
        mesh.triangles =  triangles;
        mesh.RecalculateBounds();
        mesh.Optimize();
    }
    #endregion
}
