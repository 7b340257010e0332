/*
 * Returns a new texture whose pixels are the source pixels multiplied with a color, channel by
 * channel. The copy keeps the source size and format, has no mipmaps and leaves the source
 * unchanged.
 */
using UnityEngine;

namespace SoltaVex.Core {
    public static class Texture2DExtensions {
        public static Texture2D MultiplyWithColor(this Texture2D self, Color color) {
            Texture2D result = new Texture2D(self.width, self.height, self.format, false);
            Color[] original = self.GetPixels();
            for(int i = 0; i < original.Length; i++) {
                original[i] = new Color(original[i].r * color.r, original[i].g * color.g, original[i].b * color.b, original[i].a * color.a);
            }
            result.SetPixels(original);
            result.Apply();
            return result;
        }
   }   
}
