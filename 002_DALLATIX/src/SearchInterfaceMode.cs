/*
 * Five modes numbered 0 to 4; STANDARD is the default.
 */
namespace DALLATIX
{

    public enum SearchInterfaceMode
    {
        STANDARD,
        STANDARD_REFINE,
        FEDERATOR_SEARCH,
        FEDERATOR_REFINE,
        GENDOC,
    }

}
