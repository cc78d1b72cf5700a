/*
 * Numbering starts at one, so default(GroupBehaviour) is zero and matches no named member.
 */
namespace Galtarix.GALNEREL.DataLayer
{
  public enum GroupBehaviour
  {
    AlwaysOpen = 1,
    AlwaysClosed = 2,
    OpenWhenInvalid = 3,
    OpenWhenFilled = 4,
  }
}
