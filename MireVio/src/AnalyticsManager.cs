/*
 * When the stored OptInStatus preference equals 1, Awake starts Unity Services with analytics data
 * collection and enables Sentry; otherwise neither runs from here, and both public methods can
 * still be called later.
 */
using UnityEngine;
using Unity.Services.Analytics;
using Unity.Services.Core;
using System;


public class AnalyticsManager : MonoBehaviour
{

    private void Awake()
    {
        if (PlayerPrefs.HasKey("OptInStatus") && PlayerPrefs.GetInt("OptInStatus") == 1) 
        {
            InitializeAnalytics();
            ConfigureSentry(true);
        }
    }

    private void Update()
    {
        
    }

    /// <summary>
    /// Being async void it cannot be awaited, so Awake goes on to ConfigureSentry before services
    /// finish starting; data collection begins only after InitializeAsync completes.
    /// </summary>
    public async void InitializeAnalytics()
    {
        if (UnityServices.State != ServicesInitializationState.Initialized)
        {
            Debug.Log("Initializing analytics");
            await UnityServices.InitializeAsync();
            Debug.Log($"Analytics initialized with state: {UnityServices.State}");
            AnalyticsService.Instance.StartDataCollection();
        }
        else
        {
            Debug.Log($"Analytics already initialized with state: {UnityServices.State}");
        }
    }

     public void ConfigureSentry( bool enableSentry)
    {
        Sentry.Unity.SentryUnity.Init(options => 
        {
            options.Enabled = enableSentry;
        });
    }

}
