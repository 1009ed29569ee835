/*
 * Declares platform facts: safe-area insets and screen size as doubles, a Changed event, and
 * string getters for app version, device name, system name and app info.
 */
using System;

namespace Services
{
    public interface IPlatformInfo
    {
        double SafeAreaInsetsLeft { get; }
        double SafeAreaInsetsRight { get; }
        double SafeAreaInsetsTop { get; }
        double SafeAreaInsetsBottom { get; }

        double ScreenWidth { get; }
        double ScreenHeight { get; }

        event System.Action Changed;

        string GetAppVersion();
        string GetDeviceName();
        string GetSystemName();
        string GetAppInfo();
    }
}
