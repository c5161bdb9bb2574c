/*
 * Names two index locations, Any (0, the default) and Local (1).
 */
namespace DALLATIX
{

    public enum IndexLocations
    {
        Any,
        Local,
    }

}
