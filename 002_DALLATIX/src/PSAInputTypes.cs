/*
 * Two input kinds: Items, which is 0 and the default, and Files.
 */
namespace DALLATIX
{

    public enum PSAInputTypes
    {
        Items,
        Files,
    }

}
