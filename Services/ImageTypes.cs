/*
 * Enums for the image resolution requested by GetPageImage and the rotation passed to
 * RotateDocumentImages, each with explicit values starting at 0.
 */
namespace Galtarix.GALNEREL.Services
{
    public enum ImageResolution
    {
        ThumbnailRes = 0,
        LowRes = 1,
        HiRes = 2
    }

    public enum ImageRotation
    {
        RotateLeft90 = 0,
        RotateRight90 = 1,
        Rotate180 = 2
    }
}
