/*
 * Once display calibration has loaded, shows the loading panel and starts the LKG view process
 * through the DualMonitorApplicationManager on the same object, but only when at least one LKG
 * display is found. ReLaunchLKGView closes the current process first.
 */
using MireVio;
using MireVio.DualMonitorApplication;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LKGViewController : MonoBehaviour
{
    DualMonitorApplicationManager manager;
    DualMonitorApplicationBaseIPC dma;
    UIController uiController;

    private void Awake()
    {
        if (Application.isEditor)
        {
            // A disabled behaviour never gets Start, so no process is launched in the editor.
            enabled = false;
            return;
        }
    }

    private async void Start()
    {
        manager = GetComponent<DualMonitorApplicationManager>();
        dma = FindAnyObjectByType<DualMonitorApplicationBaseIPC>();
        uiController = FindAnyObjectByType<UIController>();

        if (LKGDisplaySystem.IsLoading)
        {
            await LKGDisplaySystem.WaitForCalibrations();
        }

        LaunchLKGView();
    }

    public void ReLaunchLKGView()
    {
        manager.CloseProcess();
        Debug.Log("close last process");
        LaunchLKGView();
    }

    private void LaunchLKGView()
    {
        if (LKGDisplaySystem.LKGDisplayCount > 0)
        {
            uiController.ToggleLoadingPanel(UIController.LoadStatus.LKGVIEW);
            manager.StartProcess();
            Debug.Log("relaunch new process");
        }
        else
        {
            Debug.Log("cant open new process coz no display is found");
        }
    }
}
