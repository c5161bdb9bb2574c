/*
 * Two action types, Annotate (0) and CopyFilesToFolder (1).
 */
namespace DALLATIX
{

    public enum PSATypes
    {
        Annotate,
        CopyFilesToFolder,
    }

}
