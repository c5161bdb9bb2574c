/*
 * Eight node types; Unknown is 0, the default value.
 */
namespace DALLATIX
{

    public enum SearchNodeTypes
    {
        Unknown,
        Search,
        Folder,
        ServerFolder,
        ServerStatus,
        Category,
        FacetTerm,
        Placeholder,
    }

}
