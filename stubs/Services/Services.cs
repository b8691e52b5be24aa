// Stand-in for Unity Services (Core, Analytics) and Sentry: they log what they did; nothing leaves the machine.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initializing,
        Initialized
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; internal set; }

        public static async Task InitializeAsync()
        {
            State = ServicesInitializationState.Initializing;
            // This only steps State to Initialized after one yield; the real InitializeAsync
            // initializes the service packages and can throw.
            await Task.Yield();
            State = ServicesInitializationState.Initialized;
        }
    }
}

namespace Unity.Services.Analytics
{
    public class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        public void StartDataCollection() => Debug.Log("Analytics: data collection started (stand-in, nothing is sent)");
    }
}

namespace Sentry.Unity
{
    public class SentryUnityOptions
    {
        public bool Enabled { get; set; } = true;
    }

    public static class SentryUnity
    {
        public static void Init(Action<SentryUnityOptions> configure)
        {
            SentryUnityOptions options = new SentryUnityOptions();
            configure?.Invoke(options);
            Debug.Log($"Sentry: initialized, enabled {options.Enabled} (stand-in, nothing is sent)");
        }
    }
}
