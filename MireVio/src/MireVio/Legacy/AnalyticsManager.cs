/*
 * Starts Unity Gaming Services and analytics data collection when the component wakes. If services
 * are already initialized, it only logs their state.
 */
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine;
namespace MireVio.Legacy;

public class AnalyticsManager : MonoBehaviour
{
    void Awake()
    {
        InitializeAnalytics();
    }

    private void Update()
    {

    }

    /// <summary>
    /// Awake does not wait for this async void method. Data collection starts only after
    /// InitializeAsync has completed.
    /// </summary>
    async void InitializeAnalytics()
    {
        if (UnityServices.State != ServicesInitializationState.Initialized)
        {
            Debug.Log("Initializing analytics");
            await UnityServices.InitializeAsync();
            Debug.Log("Analytics initialized with state: " + UnityServices.State.ToString());
            AnalyticsService.Instance.StartDataCollection();
        }
        else
        {
            Debug.Log("Analytics already initialized with state: " + UnityServices.State.ToString());
        }
    }
}
