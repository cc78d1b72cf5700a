/*
 * Numbers four login modules from 1 to 4; no member equals zero.
 */
namespace Galtarix.GALNEREL.Backend
{
    public enum LoginModule
    {
        Validation = 1,
        Verification = 2,
        DocReview = 3,
        Correction = 4,
    }
}
