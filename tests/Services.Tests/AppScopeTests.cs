/*
 * Exercises AppScope, which maps interfaces to instances, types or factory lambdas and fills
 * constructor parameters from its other registrations. The tests cover resolution through a module
 * and each RegisterCtor overload, and lazy Func and ordered IEnumerable resolution. They also
 * cover lookup that falls from a child scope to its parent, which registrations Dispose disposes,
 * and AsInterface with an interface the type does not implement.
 */
namespace Services.Tests;

public interface IClock { }
public interface IGreeter { IClock Clock { get; } }
public class Clock : IClock, IDisposable
{
    /// <summary>
    /// Static count of Clock constructions shared by all tests, so tests compare it before and
    /// after a step rather than with a fixed number.
    /// </summary>
    public static int Built;
    public bool Disposed;
    public Clock() { Built++; }
    public void Dispose() => Disposed = true;
}
public class Greeter(IClock clock) : IGreeter
{
    public IClock Clock { get; } = clock;
}

public class AppScopeTests
{
    private class Module : IAppScopeModule
    {
        public void Register(IAppScope scope) => scope.RegisterType<Greeter>().AsInterface<IGreeter>();
    }

    [Fact]
    public void RegistersAndResolvesByInterface()
    {
        var scope = new AppScope("app");
        var clock = new Clock();
        scope.RegisterInstance(clock).AsInterface<IClock>();
        scope.RegisterModule(new Module());
        Assert.Same(clock, scope.Get<IGreeter>().Clock);

        // The lambda runs at resolution, so Get returns a Clock built by it.
        scope.RegisterCtor(() => new Clock()).AsInterface<IDisposable>();
        Assert.IsType<Clock>(scope.Get<IDisposable>());
        // This overload receives its IClock already resolved from the scope; the one on the next
        // step receives the scope itself and resolves by hand.
        scope.RegisterCtor<Greeter, IClock>(c => new Greeter(c)).AsInterface<IGreeter>();
        Assert.Same(clock, scope.Get<IGreeter>().Clock);
        scope.RegisterCtor<Greeter>(s => new Greeter(s.Get<IClock>())).AsInterface<IGreeter>();
        Assert.Same(clock, scope.Get<IGreeter>().Clock);
    }

    [Fact]
    public void FuncIsLazyAndEnumerableHoldsAllInOrder()
    {
        var scope = new AppScope();
        var first = new Clock();
        scope.RegisterInstance(first).AsInterface<IClock>();
        var built = Clock.Built;
        // The later registration for IClock is the one Get uses, as the factory result below is a
        // newly built Clock and not first.
        scope.RegisterType<Clock>().AsInterface<IClock>();

        // Getting the Func builds nothing; its first call builds the Clock, and later calls and
        // Get<IClock> return that same object, so the count rises by exactly one.
        var factory = scope.Get<Func<IClock>>();
        Assert.Equal(built, Clock.Built);
        Assert.Same(factory(), factory());
        Assert.Equal(built + 1, Clock.Built);
        Assert.Same(factory(), scope.Get<IClock>());
        // The enumerable holds every IClock registration in registration order: the instance
        // first, then the built clock.
        Assert.Equal([first, factory()], scope.Get<IEnumerable<IClock>>());
    }

    [Fact]
    public void ChildFallsBackToParentAndShadowsIt()
    {
        var parent = new AppScope("parent");
        var parentClock = new Clock();
        parent.RegisterInstance(parentClock).AsInterface<IClock>();
        // The parent argument makes it the fallback for any type the child has no registration
        // for.
        var child = new AppScope("child", parent);
        child.RegisterType<Greeter>().AsInterface<IGreeter>();
        // Greeter is built in the child, yet its IClock comes from the parent.
        Assert.Same(parentClock, child.Get<IGreeter>().Clock);

        var childClock = new Clock();
        child.RegisterInstance(childClock).AsInterface<IClock>();
        Assert.Same(childClock, child.Get<IClock>());
        Assert.Same(parentClock, parent.Get<IClock>());
        // Lookups never go downward, so the parent does not know IGreeter.
        Assert.Throws<Exception>(() => parent.Get<IGreeter>());
    }

    [Fact]
    public void DisposeDisposesOnlyWhatTheScopeOwns()
    {
        var scope = new AppScope();
        var owned = new Clock();
        var kept = new Clock();
        scope.RegisterInstance(owned).AsInterface<IClock>();
        // DoNotDispose leaves ownership with the caller; the plain registration above is disposed
        // with the scope.
        scope.RegisterInstance(kept).AsInterface<IDisposable>().DoNotDispose();
        // DoNotDispose also covers objects the scope creates itself.
        scope.RegisterType<Clock>().AsInterface<Clock>().DoNotDispose();
        var lazyKept = scope.Get<Clock>();

        scope.Dispose();
        Assert.True(owned.Disposed);
        Assert.False(kept.Disposed);
        Assert.False(lazyKept.Disposed);
        Assert.Throws<ObjectDisposedException>(() => scope.RegisterInstance(new Clock()));
        Assert.Throws<ObjectDisposedException>(() => scope.RegisterType<Clock>());
    }

    [Fact]
    public void AsInterfaceOfAnotherTypeThrows()
    {
        var scope = new AppScope();
        // Clock does not implement IGreeter, so AsInterface throws, and the next line shows
        // nothing was registered.
        Assert.Throws<ArgumentException>(() => scope.RegisterInstance(new Clock()).AsInterface<IGreeter>());
        Assert.Throws<Exception>(() => scope.Get<IGreeter>());
    }
}
