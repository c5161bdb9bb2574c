/*
 * Sets up the shared action handlers once. The logic layer's handler setup runs first, then both
 * copy handlers are created, and the annotation handler is created only when its feature state
 * reads "fsEnabled".
 */
namespace DALLATIX
{
    public class PSA
    {
        private static CopyFileItems copyFileItems;
        private static CopyFileLCTs copyFileLCTs;
        private static Annotate annotate;

        public static void Initialize()
        {
            ToLogic.InitPSAs();
            
            copyFileItems = new CopyFileItems();
            copyFileLCTs = new CopyFileLCTs();
            
            if (ToLogic.GetFeatureState("fAnnotations") == "fsEnabled")
                annotate = new Annotate();
        }
    }
}
