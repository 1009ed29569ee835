/*
 * Implements IPlatformInfo with fixed placeholder values. Every inset and screen dimension is
 * zero, and every string getter returns an empty string, so layout math built on it sees a
 * zero-sized screen.
 */
using System;

namespace Services
{
    public class PlatformInfoStub : IPlatformInfo
    {
        public event System.Action Changed;

        public double SafeAreaInsetsLeft => 0;

        public double SafeAreaInsetsRight => 0;

        public double SafeAreaInsetsTop => 0;

        public double SafeAreaInsetsBottom => 0;

        public double ScreenWidth => 0;

        public double ScreenHeight => 0;

        /// <summary>
        /// Not part of IPlatformInfo; it reports false, so callers that check it first never reach
        /// the empty OpenSystemSettingsApp.
        /// </summary>
        public bool CanOpenSystemSettingsApp()
        {
            return false;
        }

        public void OpenSystemSettingsApp()
        {
        }

        public string GetAppVersion() => "";

        public string GetDeviceName() => "";

        public string GetSystemName() => "";

        public string GetAppInfo() => "";
    }
}
