/*
 * Builds a capped cone-frustum mesh along +Y, with a bottom disc of baseRadius at y=0 and a top
 * disc at y=length that widens by tan(angle)·length. Vertices sit in three blocks: the bottom cap
 * (centre and ring), the top cap (centre and ring), and the side wall as top/bottom pairs per ring
 * step. Because of this the caps and the wall carry separate normals and UVs. Normals, UVs and
 * triangle indices are all derived from `sides` by index arithmetic that depends on this layout.
 * DynamicGeo supplies the mesh and calls SetupGeo.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DynamicCone : DynamicGeo {

    #region Assignables
    public float length = 1f;
    public float baseRadius = 0.05f;
    /// <summary>
    /// Flare in degrees: 0 gives a straight cylinder, and a negative value narrows the top.
    /// </summary>
    public float angle = 30f;
    #endregion
    /// <summary>
    /// Segments per ring; every array size and index below is derived from it.
    /// </summary>
    private int sides = 18;
    
    #region Overrides
    public override void SetupGeo(Mesh mesh) {
       
        mesh.Clear();
        
        int capVerts = sides + 1;
        // Example: angle 30, length 1 and baseRadius 0.05 give tan(30°)·1 + 0.05 ≈ 0.627.
        float topRadius = (Mathf.Tan((angle*Mathf.Deg2Rad))*length) + baseRadius;
        
        // For 18 sides: 19 bottom + 19 top + 36 wall vertices + 2 seam copies = 76.
        Vector3[] verts = new Vector3[capVerts+capVerts+(sides*2)+2];
        int i = 0;
        float angleDelta;

        float maxAngle = Mathf.PI*2;
        // The ring angles start at 1/sides, so with 18 sides the first ring vertex is at 20° and
        // the last at 360°.
        verts[i++] = new Vector3(0,0,0);
        for (; i<=sides; i++) {
            angleDelta = (((float)i)/((float)sides))*maxAngle;
            verts[i] = new Vector3(Mathf.Cos(angleDelta)*baseRadius, 0,Mathf.Sin(angleDelta)*baseRadius);
        }

        verts[i++] = new Vector3(0,length, 0);
        for (; i<=sides*2+1; i++) {
            angleDelta = (((float)(i-sides-1))/((float)sides))*maxAngle;
            verts[i] = new Vector3(Mathf.Cos(angleDelta)*topRadius, length, Mathf.Sin(angleDelta)*topRadius);
        }
        int ii = 0;
        // Fills the wall pairs (top, then bottom) at angles ii/sides and leaves the final two
        // slots free; with 18 sides this covers indices 38 to 73.
        while (i<=(verts.Length-4)) {
            angleDelta = (((float)ii)/((float)sides))*maxAngle;
            verts[i] = new Vector3(Mathf.Cos(angleDelta)*topRadius, length, Mathf.Sin(angleDelta)*topRadius);
            verts[i+1] = new Vector3(Mathf.Cos(angleDelta)*baseRadius, 0, Mathf.Sin(angleDelta)*baseRadius);
            i+=2; ii++;
        }
        // Repeats the first wall pair at the end, so the last wall quad can reach u=1 instead of
        // wrapping back to u=0.
        verts[i] = verts[sides*2+2];
        verts[i+1] = verts[sides*2+3];
        
        Vector3[] normals = new Vector3[verts.Length];
        i = 0;
        while (i<=sides) {
            normals[i++] = Vector3.down;
        }
        while (i<=sides*2+1) {
            normals[i++] = Vector3.up;
        }
        float temp;
        float cos;
        float sin;
        ii = 0;
        while (i<=(verts.Length-4)) {
            temp = (((float)ii)/((float)sides))*maxAngle;
            cos = Mathf.Cos(temp); sin = Mathf.Sin(temp);
            // Each wall pair shares a normal that points away from the Y axis in the XZ plane.
            normals[i] = new Vector3(cos, 0f, sin); 
            normals[i+1] = normals[i];
            i+=2; ii++;
        }
        normals[i] = normals[sides*2+2];
        normals[i+1] = normals[sides*2+3];
       
        Vector2[] uvs = new Vector2[verts.Length];
        int uvi = 0;
        uvs[uvi++] = new Vector2(0.5f, 0.5f);
        for (; uvi<=sides; uvi++) {
            angleDelta = (((float)uvi)/((float)sides))*maxAngle;
            uvs[uvi] = new Vector2(Mathf.Cos(angleDelta) * 0.5f + 0.5f, Mathf.Sin(angleDelta) * 0.5f + 0.5f);
        }
        uvs[uvi++] = new Vector2(0.5f, 0.5f);
        for (; uvi<=sides*2+1; uvi++) {
            angleDelta = (((float)uvi)/((float)sides))*maxAngle;
            uvs[uvi] = new Vector2(Mathf.Cos(angleDelta) * 0.5f + 0.5f, Mathf.Sin(angleDelta) * 0.5f + 0.5f);
        }
        int uvii = 0;
        while (uvi<=(uvs.Length-4)) {
            temp = (((float)uvii)/((float)sides));
            // The Vector3 is implicitly converted to a Vector2, and z is dropped.
            uvs[uvi] = new Vector3(temp, 1f);
            uvs[uvi+1] = new Vector3(temp, 0f);
            uvi+=2; uvii++;
        }
        uvs[uvi] = new Vector2(1f, 1f);
        uvs[uvi+1] = new Vector2(1f, 0f);
        
        // For 18 sides this is 72; the array holds one more triangle, 73 in all.
        int capTris = sides+sides+(sides*2);
        int[] tris = new int[(capTris*3)+3];
        int ti = 0;
        int tii = 0;
        // Bottom fan around centre vertex 0; the triangle after the loop closes it back to ring
        // vertex 1.
        while (ti<(sides-1)) {
            tris[tii] = 0;
            tris[tii+1] = ti+1;
            tris[tii+2] = ti+2;
            ti++;
            tii+=3;
        }
        tris[tii] = 0;
        tris[tii+1] = ti+1;
        tris[tii+2] = 1;
        ti++; tii+=3;
        while (ti<(sides*2)) {
            tris[tii] = ti+2;
            tris[tii+1] = ti+1;
            tris[tii+2] = capVerts;
            ti++;
            tii+=3;
        }
        tris[tii] = capVerts+1;
        tris[tii+1] = ti+1;
        tris[tii+2] = capVerts;
        ti++;
        tii+=3;
        // Moves ti to 38, the first wall vertex for 18 sides, so that from here on ti is used
        // directly as a vertex index.
        ti++;
        // Each pass makes the two triangles of one wall quad; at ti=38 they are (40,39,38) and
        // (40,41,39).
        while(ti<=capTris) {
            tris[tii] = ti+2;
            tris[tii+1] = ti+1;
            tris[tii+2] = ti;       
            ti++; tii+=3;
            tris[tii] = ti+1;
            tris[tii+1] = ti+2;
            tris[tii+2] = ti;
            ti++; tii+=3;
        }

        // Vertices are assigned before triangles so that the indices refer to the new vertex
        // count; the Clear at the top keeps the old triangles from clashing with it.
        mesh.vertices = verts;
        mesh.normals = normals;
        mesh.uv = uvs; 
        mesh.triangles = tris;
        mesh.RecalculateBounds();
        mesh.Optimize();
    }
    #endregion
}
