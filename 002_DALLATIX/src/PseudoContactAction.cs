/*
 * Four contact actions, numbered 0 to 3 in declaration order.
 */
namespace DALLATIX
{

    public enum PseudoContactAction
    {
        SendEmail,
        ScheduleTime,
        AddToContacts,
        EditContact,
    }

}
