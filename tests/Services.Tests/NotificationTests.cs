/*
 * Turns off parallel test runs for the assembly, since Console here swaps the process-wide
 * Console.Out and Clock.Built is a shared static counter. The tests cover NotificationDataMapper
 * JSON encoding of LocalNotificationRequest and NotificationReaction and of their lists. They also
 * cover null on bad JSON, and the value equality and copy helpers of both types. Last, they cover
 * NotificationServiceBase's merging of stored reactions, consuming them, and token logging.
 */
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Services.Tests;

public class NotificationTests
{
    private static readonly DateTimeOffset Time = new(2024, 5, 6, 7, 8, 9, TimeSpan.Zero);
    private static readonly LocalNotificationRequest Request = new("id", "title", "body", Time, ("a", "1"), ("b", "2"));
    private static readonly NotificationReaction Reaction = new(NotificationSourceEnum.Remote, ReactionEnum.Displayed,
        "title", "body", Time, new Dictionary<string, string> { ["k"] = "v" });

    /// <summary>
    /// Captures what is written to Console.Out while action runs, restoring the old writer in
    /// finally even when action throws.
    /// </summary>
    internal static string Console(Action action)
    {
        var old = System.Console.Out;
        var writer = new StringWriter();
        System.Console.SetOut(writer);
        try { action(); } finally { System.Console.SetOut(old); }
        return writer.ToString();
    }

    [Fact]
    public void EncodesAndDecodesRequestsAndReactions()
    {
        var json = NotificationDataMapper.Encode(Request);
        // Payload pairs are written as one JSON object in the order given.
        Assert.Contains("\"payload\":{\"a\":\"1\",\"b\":\"2\"}", json);
        Assert.Equal(Request, NotificationDataMapper.Decode<LocalNotificationRequest>(json));
        Assert.Equal(Reaction, NotificationDataMapper.Decode<NotificationReaction>(NotificationDataMapper.Encode(Reaction)));

        var requests = new List<LocalNotificationRequest> { Request, Request.WithDate(Time.AddDays(1)) };
        Assert.Equal(requests, NotificationDataMapper.DecodeList<LocalNotificationRequest>(NotificationDataMapper.Encode(requests)));
        var reactions = new List<NotificationReaction> { Reaction, Reaction.ChangeReaction(ReactionEnum.OpenedByUser) };
        Assert.Equal(reactions, NotificationDataMapper.DecodeList<NotificationReaction>(NotificationDataMapper.Encode(reactions)));

        // TestAll's console output is swallowed; the test only checks that it does not throw.
        Console(NotificationDataMapper.TestAll);
    }

    [Fact]
    public void DecodeOfBadJsonLogsAndGivesNull()
    {
        LocalNotificationRequest decoded = Request;
        // Truncated JSON does not throw out of Decode: it logs the exception at Error level and
        // returns null, replacing the non-null starting value.
        var output = Console(() => decoded = NotificationDataMapper.Decode<LocalNotificationRequest>("{\"id\": "));
        Assert.Null(decoded);
        Assert.StartsWith("[Error] System.Text.Json.JsonReaderException", output);
        // DecodeList of null gives an empty list, not null.
        Assert.Empty(NotificationDataMapper.DecodeList<NotificationReaction>(null));
    }

    [Fact]
    public void RequestEqualityAndWithDate()
    {
        // Payload order does not affect equality or hash code, but a changed value or a missing
        // pair does.
        var same = new LocalNotificationRequest("id", "title", "body", Time, ("b", "2"), ("a", "1"));
        Assert.True(Request == same);
        Assert.Equal(Request.GetHashCode(), same.GetHashCode());
        Assert.NotEqual(Request, new LocalNotificationRequest("id", "title", "body", Time, ("a", "1"), ("b", "3")));
        Assert.NotEqual(Request, new LocalNotificationRequest("id", "title", "body", Time, ("a", "1")));

        // WithDate returns a copy with only Time changed, so setting the old time back gives an
        // equal request.
        var later = Request.WithDate(Time.AddHours(1));
        Assert.Equal(Time.AddHours(1), later.Time);
        Assert.Equal(Request, later.WithDate(Time));
    }

    [Fact]
    public void ReactionHelpersAndEquality()
    {
        var before = DateTimeOffset.Now;
        // From copies title, body and payload from the request and marks the source Local; its
        // timestamp is checked by bracketing it between two readings of Now.
        var from = NotificationReaction.From(ReactionEnum.OpenedByUser, Request);
        Assert.Equal((NotificationSourceEnum.Local, ReactionEnum.OpenedByUser, "title", "body", "2"),
            (from.Source, from.Reaction, from.Title, from.Body, from.GetPayload("b")));
        Assert.InRange(from.Timestamp, before, DateTimeOffset.Now);
        // GetPayload returns null for a key that is absent.
        Assert.Null(from.GetPayload("missing"));

        var changed = Reaction.ChangeReaction(ReactionEnum.CanceledByUser);
        Assert.Equal(ReactionEnum.CanceledByUser, changed.Reaction);
        Assert.True(changed != Reaction);
        Assert.Equal(Reaction, changed.ChangeReaction(ReactionEnum.Displayed));

        // ChangeTimestamp gives a new time at or after the start of the test and keeps the
        // payload.
        var stamped = Reaction.ChangeTimestamp();
        Assert.True(stamped.Timestamp >= before);
        Assert.Equal(Reaction.Payload, stamped.Payload);
    }
}

public class NotificationServiceBaseTests
{
    /// <summary>
    /// Abstract members are trivial; the protected storage hooks are exposed so the test can feed
    /// stored reactions and record what is written back.
    /// </summary>
    private class Service() : NotificationServiceBase("test")
    {
        public readonly List<List<NotificationReaction>> Written = [];
        protected override void WriteNotificationReactions(List<NotificationReaction> reactions) => Written.Add(reactions);
        public void Load(IReadOnlyList<NotificationReaction> stored) => SetStoredReactions(stored);
        public void Token(string token) => SetToken(token);
        public override Task<bool> HasPermissionAsync() => Task.FromResult(true);
        public override Task<bool> CanRequestPermissionAsync() => Task.FromResult(true);
        public override Task RequestPermissionAsync() => Task.CompletedTask;
        public override IReadOnlyList<LocalNotificationRequest> ScheduledLocalNotifications => [];
        public override void Schedule(LocalNotificationRequest notificationRequest) { }
        public override void Cancel(LocalNotificationRequest notificationRequest) { }
        public override void CancelAllDisplayedNotifications() { }
    }

    /// <summary>
    /// Reactions differ only by title, so equal titles must compare equal for the duplicate checks
    /// below.
    /// </summary>
    private static NotificationReaction Reaction(string title) => new(NotificationSourceEnum.Local, ReactionEnum.Displayed,
        title, "body", DateTimeOffset.UnixEpoch, new Dictionary<string, string>());

    [Fact]
    public void StoredReactionsAreAddedOnceAndConsumedOnce()
    {
        var service = new Service();
        var changes = 0;
        service.NotificationReactionsChanged += () => changes++;
        // Loading the same two reactions twice raises the change event once. The third load adds
        // only c, once, although c appears twice and b is already held.
        service.Load([Reaction("a"), Reaction("b")]);
        service.Load([Reaction("a"), Reaction("b")]);
        Assert.Equal(1, changes);
        service.Load([Reaction("b"), Reaction("c"), Reaction("c")]);
        Assert.Equal(2, changes);
        Assert.Equal([Reaction("a"), Reaction("b"), Reaction("c")], service.NotificationReactions);

        // Consuming b writes the remaining list once; consuming it again finds nothing, so nothing
        // more is written.
        service.Consume(Reaction("b"));
        service.Consume(Reaction("b"));
        Assert.Equal([[Reaction("a"), Reaction("c")]], service.Written);
        Assert.Equal("test", service.ProviderName);
    }

    [Fact]
    public void SetTokenLogsWithoutTheToken()
    {
        var service = new Service();
        // The log line reports only whether a token is set, never its value.
        var output = NotificationTests.Console(() => service.Token("secret"));
        Assert.Equal("secret", ((INotificationService)service).Token);
        Assert.Equal("[Debug] SetToken() | token set: True", output.Trim());
    }
}
