/*
 * Declares a container that registers types, factory delegates or ready instances and resolves
 * them through Get. Each registration call returns a builder for further options.
 */
using System;

namespace Services
{
    public interface IAppScope
    {
        IRegistrationBuilder RegisterType<TImpl>() where TImpl : class;
        IRegistrationBuilder RegisterCtor<TImpl>(Func<IAppScope, TImpl> ctor) where TImpl : class;
        IRegistrationBuilder RegisterInstance(object instance);

        TInterface Get<TInterface>() where TInterface : class;
    }
}
