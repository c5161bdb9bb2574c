/*
 * Names four split layouts; as a plain enum, ResultsOnly is 0 and ViewOnly is 3.
 */
namespace DALLATIX
{

    public enum ViewSplitMode
    {
        ResultsOnly,
        LeftRight,
        TopBottom,
        ViewOnly,
    }

}
