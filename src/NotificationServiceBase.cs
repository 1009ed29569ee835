/*
 * Provides the shared state for notification services: subclasses supply permissions, scheduling
 * and storage of reactions. It also keeps the push token. Reactions loaded from storage are merged
 * in through SetStoredReactions. Consume marks a reaction and hands the still-unconsumed ones to
 * WriteNotificationReactions for persisting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Services;

public abstract class NotificationServiceBase : INotificationService
{
    protected abstract void WriteNotificationReactions(List<NotificationReaction> reactions);

    public abstract Task<bool> HasPermissionAsync();
    public abstract Task<bool> CanRequestPermissionAsync();
    public abstract Task RequestPermissionAsync();
    public abstract IReadOnlyList<LocalNotificationRequest> ScheduledLocalNotifications { get; }
    public abstract void Schedule(LocalNotificationRequest notificationRequest);
    public abstract void Cancel(LocalNotificationRequest notificationRequest);
    public abstract void CancelAllDisplayedNotifications();

    /// <summary>
    /// Returns a copy, and it still includes consumed reactions, since Consume never removes them
    /// from the list.
    /// </summary>
    public IReadOnlyList<NotificationReaction> NotificationReactions => _notificationReactions.ToList();
    public event System.Action? NotificationReactionsChanged;
    protected void SetStoredReactions(IReadOnlyList<NotificationReaction> stored)
    {
        // Except compares by equality and drops duplicates, so the event fires only when at least
        // one new reaction arrives.
        var changes = stored.Except(_notificationReactions).ToList();
        if (changes.Count > 0)
        {
            _notificationReactions.AddRange(changes);
            NotificationReactionsChanged?.Invoke();
        }
    }
    public void Consume(NotificationReaction notificationReaction)
    {
        // HashSet.Add returns false for a reaction already consumed, so consuming twice writes
        // nothing.
        if (_consumedNotificationReactions.Add(notificationReaction))
        {
            var remaining = _notificationReactions.Except(_consumedNotificationReactions).ToList();
            WriteNotificationReactions(remaining);
        }
    }

    public string ProviderName { get; }
    public string? Token { get; private set; }

    private readonly List<NotificationReaction> _notificationReactions = [];
    private readonly HashSet<NotificationReaction> _consumedNotificationReactions = [];
    private static readonly Logger Log = ServicesLoggerBuilder.Get();

    protected NotificationServiceBase(string providerName)
    {
        ProviderName = providerName;
    }

    protected void SetToken(string? token)
    {
        Token = token;
        // Logs only whether a token is present, never the token's value.
        Log.Debug($"SetToken() | token set: {Token is not null}");
    }
}
