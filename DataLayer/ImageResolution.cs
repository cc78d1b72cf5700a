/*
 * Image resolution levels, declared as thumbnail, low, then high.
 */
namespace Galtarix.GALNEREL.DataLayer
{
  public enum ImageResolution
  {
    ThumbnailRes,
    LowRes,
    HiRes,
  }
}
