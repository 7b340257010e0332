/*
 * Masking types and offset modes, each with explicit values starting at 0.
 */
namespace TMPro
{
    public enum MaskingTypes { MaskOff = 0, MaskHard = 1, MaskSoft = 2 }

    public enum MaskingOffsetMode { Percentage = 0, Pixel = 1 }
}
