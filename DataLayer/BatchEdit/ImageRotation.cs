/*
 * The direction and amount by which a batch edit turns an image.
 */
namespace Galtarix.GALNEREL.DataLayer.BatchEdit
{
  public enum ImageRotation
  {
    RotateLeft90,
    RotateRight90,
    Rotate180,
  }
}
