/*
 * Enumerates where a notification came from and how it was reacted to; None is the zero value of
 * both.
 */
namespace Services
{
    public enum NotificationSourceEnum
    {
        None,
        Local,
        Remote,
    }

    public enum ReactionEnum
    {
        None,
        Displayed,
        OpenedByUser,
        CanceledByUser,
        CanceledByApp,
        CustomReactionByUser
    }
}
