// Stand-in for the document viewer ActiveX type library (namespace OUTSIDEXLib): the position
// object DALLATIX creates. Here a position is a character count into the viewed document's text.
namespace OUTSIDEXLib
{
    public interface OixPos
    {
    }

    public class OixPosClass : OixPos
    {
        internal int count;
    }
}
