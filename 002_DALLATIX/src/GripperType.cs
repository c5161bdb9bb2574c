/*
 * Lists the gripper orientations, each with a show and a hide state.
 */
namespace DALLATIX
{

    public enum GripperType
    {
        LeftRightShow = 0,
        LeftRightHide = 1,
        TopBottomShow = 2,
        TopBottomHide = 3,
    }

}
