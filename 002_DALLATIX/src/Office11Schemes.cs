/*
 * Lists four schemes; None is 0, so a default value is None.
 */
namespace DALLATIX
{

    public enum Office11Schemes
    {
        None,
        NormalColor,
        Homestead,
        Metallic,
    }

}
