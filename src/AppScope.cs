/*
 * Resolves services from a per-scope map keyed by type. Each registration wraps either a ready
 * instance or a constructor function in a BuildingInfo. RegistrationBuilder.AsInterface then makes
 * that info resolvable in three ways: as the interface itself, as a Func of it, and as one entry
 * in an IEnumerable of it. A registration that never calls AsInterface cannot be resolved. Get
 * checks this scope's map and then walks up the Parent chain, throwing if nothing matches. Dispose
 * disposes what the map holds and empties it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Services
{
    public sealed class AppScope : IAppScope
    {
        /// <summary>
        /// Holds one registration: Get yields the object, GetImplType gives the type AsInterface
        /// checks against, and DoNotDispose keeps the object out of the scope's disposal.
        /// </summary>
        private abstract class BuildingInfo : IDisposable
        {
            #region Public - Abstract/Virtual methods

            public abstract object Get();
            public abstract Type GetImplType();

            #endregion

            #region Protected/Private - Abstract/Virtual methods

            /// <summary>
            /// Does nothing by default, so entries that own no object (the enumerable and Func
            /// entries) can be disposed without effect.
            /// </summary>
            protected virtual void Dispose(bool disposing) { }

            #endregion

            #region Initialization & Cleanup

            protected BuildingInfo() { }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            public virtual void DoNotDispose() { }

            #endregion
        }

        /// <summary>
        /// Wraps an object that already exists; if it implements IDisposable, the scope disposes it
        /// unless DoNotDispose was called.
        /// </summary>
        private class SingleInstanceInfo : BuildingInfo
        {
            #region Private Fields

            private readonly object _obj;
            private IDisposable _disposable;

            #endregion

            #region Protected/Private - Methods

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _disposable?.Dispose();
                }
                // Clearing the reference means the object is disposed only once, even though the
                // same info sits under several map keys and Dispose reaches it once per key.
                _disposable = null;
            }

            #endregion

            #region Initialization & Cleanup

            public SingleInstanceInfo(object obj)
            {
                _obj = obj;
                _disposable = _obj as IDisposable;
            }

            public override void DoNotDispose()
            {
                _disposable = null;
            }

            #endregion

            public override object Get()
            {
                return _obj;
            }

            public override Type GetImplType()
            {
                return _obj.GetType();
            }
        }

        /// <summary>
        /// Builds its object lazily on the first Get and caches it, so one registration yields one
        /// object per scope.
        /// </summary>
        private class SingleTypeInfo<TImpl>(Func<TImpl> buildFunc) : BuildingInfo where TImpl : class
        {
            #region Private Fields

            private readonly Func<TImpl> _buildFunc = buildFunc;
            private TImpl _obj;
            private IDisposable _disposable;
            /// <summary>
            /// Needed because DoNotDispose can be called before the object exists; without the
            /// flag, the first Get would capture the disposable again.
            /// </summary>
            private bool _doNotDispose;

            #endregion

            #region Protected/Private - Methods

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _disposable?.Dispose();
                }
                _disposable = null;
            }

            #endregion

            #region Initialization & Cleanup

            public override void DoNotDispose()
            {
                _doNotDispose = true;
                _disposable = null;
            }

            #endregion

            public override object Get()
            {
                // If buildFunc returns null, nothing is cached and the next Get calls buildFunc
                // again.
                if (_obj is null)
                {
                    _obj = _buildFunc();
                    _disposable = _doNotDispose ? null : _obj as IDisposable;
                }
                return _obj;
            }

            public override Type GetImplType()
            {
                // Returns the declared TImpl rather than a runtime type, so AsInterface can
                // validate the registration without building the object.
                return typeof(TImpl);
            }
        }

        /// <summary>
        /// Collects every registration made for TInterface. Each Get returns a new list with one
        /// Get result per registration, in registration order, which builds any lazy objects not
        /// yet created.
        /// </summary>
        private class EnumerableTypeInfo<TInterface> : BuildingInfo
        {
            public void Add(BuildingInfo info)
            {
                _infos.Add(info);
            }

            public override object? Get()
            {
                return _infos.Select(it => it.Get()).Cast<TInterface>().ToList();
            }

            public override Type? GetImplType()
            {
                return null;
            }
            private readonly List<BuildingInfo> _infos = [];
        }

        /// <summary>
        /// Get returns the stored delegate itself rather than its result, so resolving
        /// Func&lt;TInterface&gt; defers building until the caller invokes it.
        /// </summary>
        private class FuncInfo<TInterface> : BuildingInfo
        {
            public FuncInfo(Func<TInterface> func)
            {
                _func = func;
            }

            public override object? Get()
            {
                return _func;
            }

            public override Type? GetImplType()
            {
                return null;
            }
            private readonly Func<TInterface> _func;
        }

        private class RegistrationBuilder : IRegistrationBuilder
        {
            internal RegistrationBuilder(IDictionary<Type, BuildingInfo> map, BuildingInfo info)
            {
                _map = map;
                _info = info;
            }

            public IRegistrationBuilder AsInterface<TInterface>()
            {
                // Rejects an interface that the implementation type does not implement, throwing
                // ArgumentException before anything is written to the map.
                if (!typeof(TInterface).IsAssignableFrom(_info.GetImplType()))
                    throw new ArgumentException();
                // The indexer overwrites, so the latest registration wins for a single-type
                // lookup, while the enumerable entry below keeps all of them.
                _map[typeof(TInterface)] = _info;
                // The lambda captures the same info, so invoking the Func returns the same cached
                // object that a direct Get would return.
                _map[typeof(Func<TInterface>)] = new FuncInfo<TInterface>(() => (TInterface)_info.Get());
                // The first registration for an interface creates the enumerable entry; later ones
                // append to it.
                if (!_map.TryGetValue(typeof(IEnumerable<TInterface>), out var eInfo))
                    _map[typeof(IEnumerable<TInterface>)] = eInfo = new EnumerableTypeInfo<TInterface>();
                ((EnumerableTypeInfo<TInterface>)eInfo).Add(_info);
                return this;
            }

            /// <summary>
            /// Works whether it is called before or after AsInterface, because the map keys all
            /// point to this same info object.
            /// </summary>
            public IRegistrationBuilder DoNotDispose()
            {
                _info.DoNotDispose();
                return this;
            }
            private readonly IDictionary<Type, BuildingInfo> _map;
            private readonly BuildingInfo _info;
        }
        public AppScope? Parent { get; }
        public string? Name { get; }

        public AppScope(string? name = null, AppScope? parent = null)
        {
            Parent = parent;
            Name = name;
            // The scope registers itself under its concrete type only, not under IAppScope.
            // DoNotDispose stops the scope's own Dispose from disposing itself again through the
            // map.
            var it = new SingleInstanceInfo(this);
            it.DoNotDispose();
            _map[GetType()] = it;
        }

        /// <summary>
        /// Affects only this scope's map; Parent and its registrations are left untouched.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            foreach (var x in _map.Values)
                x.Dispose();
            _map.Clear();
        }

        private void VerifyDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException($"AppScope({Name})");
        }

        public IRegistrationBuilder RegisterInstance(object instance)
        {
            VerifyDisposed();
            var info = new SingleInstanceInfo(instance);
            return new RegistrationBuilder(_map, info);
        }

        public IRegistrationBuilder RegisterType<TImpl>() where TImpl : class
        {
            // Constructor arguments are resolved through this scope when the object is first
            // built, not at registration time.
            return this.RegisterCtor<TImpl>(_ => CtorByReflection<TImpl>());
        }

        public IRegistrationBuilder RegisterCtor<TImpl>(Func<IAppScope, TImpl> ctorFunc) where TImpl : class
        {
            VerifyDisposed();
            // ctorFunc always receives the scope it was registered in. A child scope that falls
            // through to a parent therefore gets an object whose dependencies come from the
            // parent's map and its ancestors.
            var info = new SingleTypeInfo<TImpl>(() => ctorFunc(this));
            return new RegistrationBuilder(_map, info);
        }

        public TInterface? Get<TInterface>() where TInterface : class
        {
            return Get(typeof(TInterface)) as TInterface;
        }

        public object? Get(Type interfaceType)
        {
            // The own map is checked first, so a child's registration shadows a parent's
            // registration for the same type.
            if (_map.TryGetValue(interfaceType, out var info))
                return info.Get();
            if (Parent is not null)
                return Parent.Get(interfaceType);
            throw new Exception($"AppScope. The type '{interfaceType}' could not be resolved");
        }

        private T? CtorByReflection<T>() where T : class
        {
            // Single throws InvalidOperationException unless the type has exactly one public
            // constructor.
            var ctor = typeof(T).GetConstructors().Single();
            var pTypes = ctor.GetParameters().Select(it => it.ParameterType).ToArray();
            // Each parameter is resolved by type through Get, so one unresolvable parameter throws
            // and nothing is built.
            var services = pTypes.Select(Get).ToArray();
            return ctor.Invoke(services) as T;
        }

        /// <summary>
        /// Shared by reference with every RegistrationBuilder this scope hands out, which writes
        /// its entries straight into it.
        /// </summary>
        private readonly IDictionary<Type, BuildingInfo> _map = new Dictionary<Type, BuildingInfo>();
        private bool _disposed;
    }

    /// <summary>
    /// The RegisterCtor overloads adapt delegates taking zero to five parameters. Each parameter is
    /// fetched with Get&lt;T&gt; from the scope passed to the constructor function at build time.
    /// </summary>
    public static class AppScopeExtensions
    {
        public static void RegisterModule(this IAppScope self, IAppScopeModule module)
        {
            module.Register(self);
        }

        public static IRegistrationBuilder RegisterCtor<TImpl>(this IAppScope self, Func<TImpl> func)
            where TImpl : class
        {
            return self.RegisterCtor<TImpl>(_ => func());
        }

        public static IRegistrationBuilder RegisterCtor<TImpl, T1>(this IAppScope self, Func<T1, TImpl> func)
            where TImpl : class where T1 : class
        {
            return self.RegisterCtor<TImpl>(c => func(c.Get<T1>()));
        }

        public static IRegistrationBuilder RegisterCtor<TImpl, T1, T2>(this IAppScope self, Func<T1, T2, TImpl> func)
            where TImpl : class where T1 : class where T2 : class
        {
            return self.RegisterCtor<TImpl>(c => func(c.Get<T1>(), c.Get<T2>()));
        }

        public static IRegistrationBuilder RegisterCtor<TImpl, T1, T2, T3>(this IAppScope self,
            Func<T1, T2, T3, TImpl> func)
            where TImpl : class where T1 : class where T2 : class where T3 : class
        {
            return self.RegisterCtor<TImpl>(c => func(c.Get<T1>(), c.Get<T2>(), c.Get<T3>()));
        }

        public static IRegistrationBuilder RegisterCtor<TImpl, T1, T2, T3, T4>(this IAppScope self,
            Func<T1, T2, T3, T4, TImpl> func)
            where TImpl : class
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
        {
            return self.RegisterCtor<TImpl>(c => func(c.Get<T1>(), c.Get<T2>(), c.Get<T3>(), c.Get<T4>()));
        }

        public static IRegistrationBuilder RegisterCtor<TImpl, T1, T2, T3, T4, T5>(this IAppScope self,
            Func<T1, T2, T3, T4, T5, TImpl> func)
            where TImpl : class
            where T1 : class
            where T2 : class
            where T3 : class
            where T4 : class
            where T5 : class
        {
            return self.RegisterCtor<TImpl>(c => func(c.Get<T1>(), c.Get<T2>(), c.Get<T3>(), c.Get<T4>(), c.Get<T5>()));
        }
    }
}
