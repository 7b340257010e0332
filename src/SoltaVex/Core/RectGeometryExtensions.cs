using System.Collections.Generic;
using UnityEngine;

namespace SoltaVex.Core {
	/// <summary>
	/// Combination of convenience extensions on rect for modifying its structure either by modifying the Rect itself or returning a new instance of a Rect
	/// </summary>
	public static class RectGeometryExtensions {

		/// <summary>
		/// Offsets the center of the rect by specified amount
		/// </summary>
		/// <param name="offset">The amount the Rect is offset. This is relative to itself, not the window or the world</param>
		public static Rect Offset(this Rect self, Vector2 offset) { return Offset(self, offset.x, offset.y); }

		/// <summary>
		/// Offsets the center of the rect by specified amount
		/// </summary>
		/// <param name="x">Amount to offset in X</param>
		/// <param name="y">Amount to offset in Y</param>
		public static Rect Offset(this Rect self, float x, float y) {
			Rect r = self;

			// The size is unchanged. Only x and y move.
			r.x += x;
			r.y += y;

			return r;
		}

		/// <summary>
		/// Evenly expands the rect's perimeter by the specified amount
		/// </summary>
		/// <param name="border">The border amount in pixels</param>
		public static Rect Expand(this Rect self, float border) {
			Rect r = self;

			r.width += border;
			r.height += border;
			// Re-centering splits the growth over both sides. Example: 10x10 at (0,0) with border
			// 4 gives 14x14 at (-2,-2).
			r.center = self.center;

			return r;
		}

		/// <summary>
		/// Evenly expands the rect's width by the specified amount
		/// </summary>
		/// <param name="border">The border amount in pixels</param>
		public static Rect ExpandHorizontal(this Rect self, float border) {
			Rect r = self;

			r.width += border;
			// Each side grows by border/2, and the center stays fixed.
			r.center = self.center;

			return r;
		}

		/// <summary>
		/// Evenly expands the rect's height by the specified amount
		/// </summary>
		/// <param name="border">The border amount in pixels</param>
		public static Rect ExpandVertical(this Rect self, float border) {
			Rect r = self;

			r.height += border;
			// Each side grows by border/2 vertically, and the center stays fixed.
			r.center = self.center;

			return r;
		}

		/// <summary>
		/// Split the Rect horizontally from left to right into <paramref name="pieces"/> of rects (like a fence)
		/// </summary>
		/// <param name="pieces">The rect is split into this value's worth in pieces</param>
		/// <returns>An array of rects taht were "split"</returns>
		public static Rect[] SplitX(this Rect self, int pieces = 2) {
			// Zero pieces returns an empty array. A negative count throws when the array is
			// created.
			Rect[] results = new Rect[pieces];
			float width = self.width / pieces;
			for(int i = 0; i < pieces; i++) {
				// Example: width 90 split in 3 gives x, x+30 and x+60, each 30 wide.
				results[i] = new Rect(self.x + i * width, self.y, width, self.height);
			}
			return results;
		}

		/// <summary>
		/// Split the Rect vertically from top to bottom into <paramref name="pieces"/> of rects (like a fence)
		/// </summary>
		/// <param name="pieces">The rect is split into this value's worth in pieces</param>
		/// <returns>An array of rects taht were "split"</returns>
		public static Rect[] SplitY(this Rect self, int pieces = 2) {
			Rect[] results = new Rect[pieces];
			float height = self.height / pieces;
			for(int i = 0; i < pieces; i++) {
				results[i] = new Rect(self.x, self.y + i * height, self.width, height);
			}
			return results;
		}

		/// <summary>
		/// Slices off an a <see cref="Rect"/> defined by a percentage of the total width starting from the left
		/// </summary>
		/// <param name="widthProportion"> A value between 0 and 1 representing the percentage of the x axis to search </param>
		/// <returns>An array of size 2 containing the rect that was cut first, followed by the remainder, respectively</returns>
		public static Rect[] SliceProportionX(this Rect self, float widthProportion) {
			// No clamping. Example: width 100 with 0.25 gives 25 wide, then 75 starting at x+25. A
			// value above 1 leaves a negative remainder.
			float splitWidth = self.width * widthProportion;
			Rect proportion = new Rect(self.x, self.y, splitWidth, self.height);
			self.x += splitWidth;
			self.width -= splitWidth;
			return new Rect[] { proportion, self };
		}

		/// <summary>
		/// Slices off an a <see cref="Rect"/> of a specified width starting from the left
		/// </summary>
		/// <param name="width">The width to split</param>
		/// <returns>An array of size 2 containing the rect that was cut first, followed by the remainder, respectively</returns>
		public static Rect[] SliceX(this Rect self, float width) {
			// A width larger than the rect leaves a remainder with negative width.
			Rect proportion = new Rect(self.x, self.y, width, self.height);
			self.x += width;
			self.width -= width;
			return new Rect[] { proportion, self };
		}

		/// <summary>
		/// Slices off an a <see cref="Rect"/> defined by a percentage of the total height starting from the top
		/// </summary>
		/// <param name="heightProportion"> A value between 0 and 1 representing the percentage of the y axis to search </param>
		/// <returns>An array of size 2 containing the rect that was cut first, followed by the remainder, respectively</returns>
		public static Rect[] SliceProportionY(this Rect self, float heightProportion) {
			// Example: height 80 with 0.5 gives 40 from the top, then 40 starting at y+40.
			float splitHeight = self.height * heightProportion;
			Rect proportion = new Rect(self.x, self.y, self.width, splitHeight);
			self.y += splitHeight;
			self.height -= splitHeight;
			return new Rect[] { proportion, self };
		}

		/// <summary>
		/// Slices off an a <see cref="Rect"/> of a specified height starting from the top
		/// </summary>
		/// <param name="height">The height to split</param>
		/// <returns>An array of size 2 containing the rect that was cut first, followed by the remainder, respectively</returns>
		public static Rect[] SliceY(this Rect self, float height) {
			// A height larger than the rect leaves a remainder with negative height.
			Rect proportion = new Rect(self.x, self.y, self.width, height);
			self.y += height;
			self.height -= height;
			return new Rect[] { proportion, self };
		}

		/// <summary>
		/// Transforms this rect into screen space
		/// </summary>
		/// <returns></returns>
		public static Rect ToScreenSpace(this Rect self) {
			// GUIToScreenPoint uses the current GUI clip and matrix, so call this during OnGUI.
			Vector2 topLeft = GUIUtility.GUIToScreenPoint(new Vector2(self.x, self.y));
			return new Rect(topLeft.x, topLeft.y, self.width, self.height);
		}

		/// <summary>
		/// Normalizes a vector2 into a vector2 ranging from {0,0} to {1,1} for position within the proportionate rect
		/// </summary>
		/// <param name="rect">The rect to get proportions of</param>
		/// <param name="clamp">Clamps the normalized vector2 in case the vector2 was not in the rect space</param>
		/// <returns></returns>
		public static Vector2 NormalizeWithin(this Vector2 self, Rect rect, bool clamp = true) {
			// A zero width or height divides by zero. Example: (150,50) in (100,0,100,100) gives
			// (0.5,0.5).
			Vector2 res = new Vector2((self.x - rect.xMin) / rect.width, (self.y - rect.yMin) / rect.height);
			if(clamp) {
				res.x = Mathf.Clamp01(res.x);
				res.y = Mathf.Clamp01(res.y);
			}
			return res;
		}

		/// <summary>
		/// Gets the aspect ratio of a rect which is the ratio between the width and the height
		/// </summary>
		/// <param name="rect">Rect</param>
		/// <returns></returns>
		public static float GetAspectRatio(this Rect rect) {
			// Zero height divides by zero.
			return rect.width / rect.height;
		}

		public static Rect Combine(this Rect self, Rect other) {
			float xMin = Mathf.Min(self.xMin, other.xMin);
			float yMin = Mathf.Min(self.yMin, other.yMin);
			float xMax = Mathf.Max(self.xMax, other.xMax);
			float yMax = Mathf.Max(self.yMax, other.yMax);

			// Bounding box. Example: (0,0,10,10) with (5,5,10,10) gives (0,0,15,15).
			return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
		}

		public static Rect GetEncompassingRect(this IEnumerable<Rect> rects) {
			// The first rect seeds the bounds, so the origin of Rect.zero is not pulled in. Empty
			// input returns Rect.zero.
			bool valueInitalized = false;
			Rect encompassingRect = Rect.zero;
			foreach(Rect r in rects) {
				if(!valueInitalized) {
					encompassingRect = r;
					valueInitalized = true;
				} else {
					encompassingRect = encompassingRect.Combine( r );
				}
			}

			return encompassingRect;
		}
	}
}
