/*
 * Each value has one bit, so they combine: foundName | highlightText gives 3.
 */
namespace DALLATIX
{

    public enum PseudoContactLookUpFlags
    {
        foundName = 0x00000001,
        highlightText = 0x00000002,
        collapseSingleItemDisplay = 0x00000004,
        editExisting = 0x00000008,
    }

}
