/*
 * Reports the app version, the OS version string and the SDK level.
 */
using System;

using Xamarin.Forms;

namespace TorlaDex {
    public interface IVersionInfo {
        string Version { get; }
        string OSVersion { get; }
        int OSSdkVersion { get; }
    }
}
