/*
 * Writes four UVs from pIndex as the corners of a rectangle, in the order bottom-left,
 * bottom-right, top-left, top-right, then assigns the array back because Mesh.uv returns a copy.
 */
using UnityEngine;

namespace ElriNix
{
    public static class EtMeshExtension
    {
        public static void UpdateUvs(this Mesh tpMesh, int pIndex, float pX, float pY, float pWidth, float pHeight)
        {
            Vector2[] uv = tpMesh.uv;
            uv[pIndex] =  new Vector2(pX, pY);
            uv[pIndex + 1] = new Vector2(pX + pWidth, pY);
            uv[pIndex + 2] = new Vector2(pX, pY + pHeight);
            uv[pIndex + 3] = new Vector2(pX + pWidth, pY + pHeight);
            tpMesh.uv = uv;
        }
    }
}
