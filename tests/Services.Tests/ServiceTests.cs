/*
 * Tests several small services. It covers SignalBus delivery by type, including firing and
 * subscribing from inside a handler and a handler that throws. It also covers the typed save and
 * load extensions on a dictionary-backed IStorage, UsingKeepScreenOn, CompositeAnalyticsService
 * with Track and TrackOnce, and DisposablePattern running Dispose(bool) once.
 */
namespace Services.Tests;

public class SignalBusTests
{
    private class Ping { public int Count; }

    [Fact]
    public void FiresToSubscribersUntilUnsubscribed()
    {
        var bus = new SignalBus();
        var got = new List<string>();
        // Held in a variable so Unsubscribe gets the same delegate Subscribe received.
        Action<string> handler = got.Add;
        bus.Subscribe(handler);
        bus.Fire("a");
        bus.Unsubscribe(handler);
        bus.Fire("b");
        Assert.Equal(["a"], got);

        bus.Subscribe<Ping>(p => p.Count++);
        // Count reaches 2 on the second fire only if both fires share one Ping and the
        // incrementing handler runs before the later one.
        bus.Fire<Ping>();
        var counts = new List<int>();
        bus.Subscribe<Ping>(p => counts.Add(p.Count));
        bus.Fire<Ping>();
        Assert.Equal([2], counts);
    }

    [Fact]
    public void FireAndSubscribeInsideAHandlerRunAfterIt()
    {
        var bus = new SignalBus();
        var log = new List<string>();
        // A Subscribe or Fire made during delivery takes effect afterwards: Fire(2) runs once both
        // handlers finish with 1, and the late handler sees only 2.
        bus.Subscribe<int>(n =>
        {
            if (n == 1)
            {
                bus.Subscribe<int>(m => log.Add($"late {m}"));
                bus.Fire(2);
            }
            log.Add($"first {n}");
        });
        bus.Subscribe<int>(n => log.Add($"second {n}"));
        bus.Fire(1);
        Assert.Equal(["first 1", "second 1", "first 2", "second 2", "late 2"], log);
    }

    [Fact]
    public void AHandlerThatThrowsDoesNotStopTheBus()
    {
        var bus = new SignalBus();
        var got = new List<int>();
        // The exception reaches the caller of Fire, yet the bus keeps delivering on later fires.
        bus.Subscribe<int>(n => { if (n == 1) throw new InvalidOperationException(); });
        Assert.Throws<InvalidOperationException>(() => bus.Fire(1));
        bus.Subscribe<int>(got.Add);
        bus.Fire(2);
        Assert.Equal([2], got);
    }
}

public class StorageTests
{
    private class Storage : IStorage
    {
        public readonly Dictionary<string, string> Data = [];
        /// <summary>
        /// Returns defolt when the key is absent.
        /// </summary>
        public string LoadString(string key, string defolt) => Data.GetValueOrDefault(key, defolt);
        public void SaveString(string key, string value) => Data[key] = value;
    }

    [Fact]
    public void SavesAndLoadsTypedValues()
    {
        var storage = new Storage();
        storage.SaveBool("b", true);
        storage.SaveInt("i", -7);
        storage.SaveDouble("d", 1.5);
        var time = new DateTimeOffset(2024, 1, 2, 3, 4, 5, TimeSpan.FromHours(2));
        storage.SaveDateTime("t", time);

        Assert.True(storage.LoadBool("b", false));
        Assert.Equal(-7, storage.LoadInt("i", 0));
        Assert.Equal(1.5, storage.LoadDouble("d", 0));
        // Doubles are stored as text with a period, 1.5 as "1.5".
        Assert.Equal("1.5", storage.Data["d"]);
        // Storage keeps the offset as well as the instant.
        Assert.Equal((time, time.Offset), (storage.LoadDateTime("t", default), storage.LoadDateTime("t", default).Offset));
    }

    [Fact]
    public void MissingOrUnparsableTextGivesTheDefault()
    {
        var storage = new Storage();
        var defolt = DateTimeOffset.UnixEpoch;
        Assert.True(storage.LoadBool("none", true));
        Assert.Equal(3, storage.LoadInt("none", 3));
        Assert.Equal(0.5, storage.LoadDouble("none", 0.5));
        Assert.Equal(defolt, storage.LoadDateTime("none", defolt));

        // Unparsable text gives the default, except LoadBool, which gives false for "x" even when
        // the default is true.
        foreach (var key in new[] { "b", "i", "d", "t" })
            storage.SaveString(key, "x");
        // Text containing '|' with either side unparsable also gives the default.
        storage.SaveString("t2", "1|x");
        storage.SaveString("t3", "x|1");
        Assert.False(storage.LoadBool("b", true));
        Assert.Equal(3, storage.LoadInt("i", 3));
        Assert.Equal(0.5, storage.LoadDouble("d", 0.5));
        Assert.Equal([defolt, defolt, defolt], new[] { "t", "t2", "t3" }.Select(k => storage.LoadDateTime(k, defolt)));
    }
}

public class ScreenOnTests
{
    private class ScreenOn : IScreenOnService
    {
        public bool IsScreenOn => true;
        public event Action Changed { add { } remove { } }
        public bool KeepScreenOn { get; set; }
    }

    [Fact]
    public void UsingKeepScreenOnSetsAndClears()
    {
        var service = new ScreenOn();
        // The returned object's Dispose sets KeepScreenOn back to false.
        using (service.UsingKeepScreenOn())
            Assert.True(service.KeepScreenOn);
        Assert.False(service.KeepScreenOn);
    }
}

public class AnalyticsTests
{
    private class Analytics : IAnalyticsService
    {
        public readonly List<(string, Dictionary<string, string>)> Events = [];
        public readonly List<Exception> Exceptions = [];
        public void LogEvent(string eventName, Dictionary<string, string> eventParams) => Events.Add((eventName, eventParams));
        public void LogException(Exception ex, bool isFatal) => Exceptions.Add(ex);
    }

    [Fact]
    public void CompositeTrackAndTrackOnce()
    {
        var first = new Analytics();
        var second = new Analytics();
        IAnalyticsService composite = new CompositeAnalyticsService(first, second);
        // A repeated key keeps its last value, so screen ends as b.
        composite.Track("open", ("screen", "a"), ("screen", "b"), ("id", "1"));
        // Without parameters each service receives null, not an empty dictionary.
        composite.Track("plain");
        // A unique name keeps the check independent of any earlier TrackOnce with the same name;
        // the second call below logs nothing.
        var name = Guid.NewGuid().ToString();
        composite.TrackOnce(name);
        composite.TrackOnce(name);
        var error = new Exception();
        composite.LogException(error, true);

        foreach (var service in new[] { first, second })
        {
            Assert.Equal(["open", "plain", name], service.Events.Select(it => it.Item1));
            Assert.Equal(new Dictionary<string, string> { ["screen"] = "b", ["id"] = "1" }, service.Events[0].Item2);
            Assert.Null(service.Events[1].Item2);
            Assert.Same(error, Assert.Single(service.Exceptions));
        }
    }
}

public class DisposablePatternTests
{
    private class Resource : DisposablePattern
    {
        /// <summary>
        /// Records the disposing flag of each Dispose(bool) call.
        /// </summary>
        public List<bool> Calls = [];
        protected override void Dispose(bool disposing) => Calls.Add(disposing);
    }

    [Fact]
    public void DisposeRunsOnceThenVerifyThrows()
    {
        var resource = new Resource();
        // Returns normally before disposal and throws ObjectDisposedException after it.
        resource.VerifyIsDisposed();
        resource.Dispose();
        // A second Dispose does not call Dispose(bool) again, and the single call passes true.
        resource.Dispose();
        Assert.Equal([true], resource.Calls);
        Assert.Throws<ObjectDisposedException>(resource.VerifyIsDisposed);
    }
}
