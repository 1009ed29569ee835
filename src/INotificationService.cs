/*
 * Declares notification access in three groups. The first covers async permission checks and
 * requests. The second schedules and cancels local requests and lists the scheduled ones. The
 * third exposes a provider name and token, and a list of user reactions with a change event, a
 * per-reaction Consume call and a call that clears displayed notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services
{
    public interface INotificationService
    {
        Task<bool> HasPermissionAsync();
        Task<bool> CanRequestPermissionAsync();
        Task RequestPermissionAsync();

        IReadOnlyList<LocalNotificationRequest> ScheduledLocalNotifications { get; }
        void Schedule(LocalNotificationRequest notificationRequest);
        void Cancel(LocalNotificationRequest notificationRequest);

        string ProviderName { get; }
        string Token { get; }

        IReadOnlyList<NotificationReaction> NotificationReactions { get; }
        event Action NotificationReactionsChanged;
        void Consume(NotificationReaction notificationReaction);
        void CancelAllDisplayedNotifications();
    }
}
