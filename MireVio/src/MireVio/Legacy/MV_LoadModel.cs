/*
 * Loads 3D model files with TriLib and keeps each loaded model as a child of modelHolder, with one
 * shown at a time. The main window picks files and sends path, model and animation changes as JSON
 * messages; the receiving window applies them in MessageReceived. A load runs LoadModel and then
 * TriLib's callbacks. OnProgress forwards a picked path, OnLoad fits, sets up animation and
 * parents the model, and OnMaterialsLoad ends the loading state and lists the model. currentModel
 * is shared by these steps as the index of the shown child.
 */
using System.Collections.Generic;
using TriLibCore;
using UnityEngine;
using UnityEngine.UI;
using TriLibCore.Extensions;
using MireVio;
using System.Linq;
using System.IO;
using System;
using UnityEngine.Rendering.PostProcessing;
using TMPro;
using Crosstales.Common.Util;
using Crosstales.FB;
using WebSocketSharp;
using File = System.IO.File;
using Path = System.IO.Path;
namespace MireVio.Legacy;

public class MV_LoadModel : MonoBehaviour
{
    [SerializeField] private UIController uiController;
    const string MessageLKGAppReady = "MessageLKGAppReady";
    private GameObject _loadedGameObject;
    [SerializeField] private Button _loadModelButton;
    /// <summary>
    /// Roots of models whose materials finished loading, in load order; the models dropdown is
    /// rebuilt from this list.
    /// </summary>
    public List<GameObject> importedModels = new List<GameObject>();
    public bool isLkg;
    public InterProcessCommunicator ipc;

    /// <summary>
    /// True in the editor regardless of testNoIPC. When true, Start loads testLoadModelPath
    /// directly.
    /// </summary>
    public bool TestNoIPC => Application.isEditor || testNoIPC;
    public bool testNoIPC;
    public TMP_Dropdown animationsDropdown;
    public Cursor3D cursor3D;
    public PostProcessLayer postProcessLayer;
    public Transform modelHolder;
    /// <summary>
    /// Child index of the shown model under modelHolder. OnLoad sets it to the new model's index
    /// before parenting, and SetModelActive sets it to the chosen index.
    /// </summary>
    public int currentModel;
    /// <summary>
    /// True only between choosing a file in the picker and the next progress callback, which sends
    /// that path to the other window once.
    /// </summary>
    bool shouldOpenModelIPC = false;
    public string testLoadModelPath;

    /// <summary>
    /// Envelope for every message: type holds a typeName constant and data holds the JSON of the
    /// message class. The receiver reads type first and then parses data as that class. For
    /// example, playing Walk gives
    /// {"type":"MessagePlayAnimation","data":"{\"animName\":\"Walk\"}"}.
    /// </summary>
    [Serializable]
    public class MessageObject
    {
        public string type;
        public string data;
    }

    public class MessageModelLoading
    {

        public string filePath;
        /// <summary>
        /// Being const, typeName is not written into data; it appears only in the envelope's type.
        /// </summary>
        public const string typeName = "MessageModelLoading";
        public string AsMessageObjectString() { return JsonUtility.ToJson(new MessageObject() { type = typeName, data = JsonUtility.ToJson(this) }); }
    }

    public class MessagePlayAnimation
    {
        public string animName;
        public const string typeName = "MessagePlayAnimation";
        public string AsMessageObjectString() { return JsonUtility.ToJson(new MessageObject() { type = typeName, data = JsonUtility.ToJson(this) }); }
    }

    public class MessageSet3DCursorActive
    {
        public bool active;
        public const string typeName = "MessageSet3DCursorActive";
        public string AsMessageObjectString() { return JsonUtility.ToJson(new MessageObject() { type = typeName, data = JsonUtility.ToJson(this) }); }
    }

    public class MessageSetPostProcessingActive
    {
        public bool active;
        public const string typeName = "MessageSetPostProcessingActive";
        public string AsMessageObjectString() { return JsonUtility.ToJson(new MessageObject() { type = typeName, data = JsonUtility.ToJson(this) }); }
    }

    public class MessageSetModelActive
    {
        public int modelIndex;
        public const string typeName = "MessageSetModelActive";
        public string AsMessageObjectString() { return JsonUtility.ToJson(new MessageObject() { type = typeName, data = JsonUtility.ToJson(this) }); }
    }

    /// <summary>
    /// For example, "C:\models\a.fbx" pasted with quotes becomes C:/models/a.fbx.
    /// </summary>
    string CleanWindowsCopiedPath(string path)
    {
        //remove quotes
        path = path.Replace("\"", "");
        //fix backslashes
        path = path.Replace("\\", "/");

        return path;
    }

    private void Start()
    {
        uiController.mvl = this;
        // Subscribed for the component's lifetime; OnDestroy removes the handler.
        ipc.OnMessageReceived += MessageReceived;

        // Only in the editor or in test mode is a non-empty test path loaded at start, without
        // opening the picker.
        if (TestNoIPC && testLoadModelPath != "")
        {
            LoadModel(CleanWindowsCopiedPath(testLoadModelPath));
        }

        if (isLkg)
        {
            // The LKG window announces over the channel that it has loaded. Only the main window
            // resizes itself, to 1200×800 windowed.
            ipc.SendData("LKGWindowLoaded");
        }

        if (!isLkg)
        {
            Screen.SetResolution(1200, 800, false);
        }
        Application.targetFrameRate = 60;
    }

    private void OnDestroy()
    {
        ipc.OnMessageReceived -= MessageReceived;
    }

    void MessageReceived(string message)
    {
        // The whole dispatch sits in one try, so a parse failure or any exception from a handler
        // ends in the same warning.
        try
        {
            MessageObject messageObject = JsonUtility.FromJson<MessageObject>(message);
            // Type is compared against each typeName; an unknown type matches no branch and is
            // ignored without a log.
            if (messageObject.type == MessageModelLoading.typeName)
            {
                MessageModelLoading messageModelLoading = JsonUtility.FromJson<MessageModelLoading>(messageObject.data);
                Debug.Log("got message to load model at path: " + "\n" + messageModelLoading.filePath);
                // Loading from a received path leaves shouldOpenModelIPC false, so the path is not
                // echoed back.
                LoadModel(messageModelLoading.filePath);
            }
            else if (messageObject.type == MessagePlayAnimation.typeName)
            {

                MessagePlayAnimation messagePlayAnimation = JsonUtility.FromJson<MessagePlayAnimation>(messageObject.data);
                Debug.Log(messagePlayAnimation);
                // The animation manager of the currently shown child plays the clip, and the clip
                // length is then shown in the UI.
                MV_AnimationManager animationManager = modelHolder.GetChild(currentModel).GetComponent<MV_AnimationManager>();
                Debug.Log(animationManager);
                animationManager.PlayAnimation(messagePlayAnimation.animName, ipc, isLkg);
                uiController.animationTotalTime.text = animationManager.animComponent.clip.length.ToString();
            }
            else if (messageObject.type == MessageSet3DCursorActive.typeName)
            {
                if (cursor3D != null)
                {
                    MessageSet3DCursorActive messageSet3DCursorActive = JsonUtility.FromJson<MessageSet3DCursorActive>(messageObject.data);

                    // Enabling turns the component on before showing the cursor object; disabling
                    // hides the object before turning the component off.
                    if(messageSet3DCursorActive.active)
                    {
                        cursor3D.enabled = true;
                        cursor3D.cursorGameObject.SetActive(true);
                    }
                    else
                    {
                        cursor3D.cursorGameObject.SetActive(false);
                        cursor3D.enabled = false;
                    }
                }
            }
            else if (messageObject.type == MessageSetPostProcessingActive.typeName)
            {
                if (postProcessLayer != null)
                {
                    MessageSetPostProcessingActive messageSetPostProcessingActive = JsonUtility.FromJson<MessageSetPostProcessingActive>(messageObject.data);
                    postProcessLayer.enabled = messageSetPostProcessingActive.active;
                }
            }
            else if (messageObject.type == MessageSetModelActive.typeName)
            {
                // SetModelActive sends onward only when isLkg is false, so applying this in the
                // LKG window does not echo.
                MessageSetModelActive messageSetModelActive = JsonUtility.FromJson<MessageSetModelActive>(messageObject.data);
                SetModelActive(messageSetModelActive.modelIndex);
            }
        }

        catch
        {
            Debug.LogWarning("received message that wasn't MessageObject: \n" + message);
        }
    }

    /// <summary>
    /// This and SetPostProcessingActive only send a message; the effect is applied by the window
    /// that handles it in MessageReceived.
    /// </summary>
    public void Set3DCursorActive(bool active)
    {
        MessageSet3DCursorActive messageSet3DCursorActive = new MessageSet3DCursorActive();
        messageSet3DCursorActive.active = active;
        ipc.SendData(messageSet3DCursorActive.AsMessageObjectString());
    }

    public void SetPostProcessingActive(bool active)
    {
        MessageSetPostProcessingActive messageSetPostProcessingActive = new MessageSetPostProcessingActive();
        messageSetPostProcessingActive.active = active;
        ipc.SendData(messageSetPostProcessingActive.AsMessageObjectString());
    }

    /// <summary>
    /// An empty path opens a synchronous file picker limited to model formats and zip. The chosen
    /// path is loaded and later forwarded by OnProgress.
    /// </summary>
    public void LoadModel(string modelPath)
    {
        Singleton<FileBrowser>.Instance.AllowSyncCalls = true;

        string[] extensions = new string[] { "fbx", "obj", "gltf", "glb", "stl", "ply", "3mf", "dae", "zip" };
        ExtensionFilter loadModelFilter = new ExtensionFilter("", extensions);

        shouldOpenModelIPC = false;

        var assetLoaderOptions = AssetLoader.CreateDefaultLoaderOptions(false, true);
        assetLoaderOptions.UseUnityNativeNormalCalculator = true;
        assetLoaderOptions.AlphaMaterialMode = TriLibCore.General.AlphaMaterialMode.None;
        bool exportIsPlyFile = Path.GetExtension(modelPath).ToLower().Contains("ply");

        if (modelPath.IsNullOrEmpty())
        {
            Debug.Log("no model path, opening file picker");
            modelPath = Singleton<FileBrowser>.Instance.OpenSingleFile("Select a 3D Model", "", "", loadModelFilter);
            shouldOpenModelIPC = true;
        }

        // A missing file stops here, before OnBeginLoad, so the button and loading panel are left
        // unchanged.
        if (!File.Exists(modelPath))
        {
            Debug.LogError("tried to load model at path that doesn't exist: " + "\n" + modelPath);
            return;
        }
        Debug.Log("attempting to load model at: " + "\n" + modelPath);

        AssetLoader.LoadModelFromFile(
            modelPath,
            (AssetLoaderContext assetLoaderContext) => OnLoad(assetLoaderContext),
            (AssetLoaderContext assetLoaderContext) => OnMaterialsLoad(assetLoaderContext),
            (AssetLoaderContext assetLoaderContext, float progress) => OnProgress(assetLoaderContext, progress),
            (IContextualizedError obj) => OnError(obj),
            null, assetLoaderOptions);
        // OnBeginLoad disables the button and shows the loading panel; OnMaterialsLoad or OnError
        // restore them.
        OnBeginLoad(true);
    }

    void OnBeginLoad(bool filesSelected)
    {
        if (_loadModelButton != null)
        {
            _loadModelButton.interactable = !filesSelected;
        }

        uiController.ToggleLoadingPanel("MODEL");
    }

    private void OnError(IContextualizedError obj)
    {
        Debug.LogError($"An error occurred while loading your Model: {obj.GetInnerException()}");

        // Ends the load as OnMaterialsLoad does, so another model can be loaded
        if (!isLkg)
        {
            uiController.ToggleLoadingPanel("NONE");
        }
        if (_loadModelButton != null)
        {
            _loadModelButton.interactable = true;
        }
    }

    private void OnProgress(AssetLoaderContext assetLoaderContext, float progress)
    {
        // Progress is reported repeatedly; clearing the flag after the first call sends the path
        // only once per picked file.
        if (shouldOpenModelIPC)
        {
            Debug.Log("path to model selected: " + assetLoaderContext.Filename);
            MessageModelLoading messageModelLoading = new MessageModelLoading();
            messageModelLoading.filePath = assetLoaderContext.Filename;
            ipc.SendData(messageModelLoading.AsMessageObjectString());
        }
        shouldOpenModelIPC = false;
    }

    void OnMaterialsLoad(AssetLoaderContext assetLoaderContext)
    {
        // A null root means the import produced nothing, so the main window shows the
        // import-failed screen instead of closing the loading panel.
        if (assetLoaderContext.RootGameObject != null)
        {
            Debug.Log("Model fully loaded.");

            if (!isLkg)
            {
                uiController.ToggleLoadingPanel("NONE");
            }
        }
        else
        {
            Debug.Log("Model could not be loaded.");
            if (!isLkg)
            {
                uiController.ImportFailedScreen(true);
            }
        }

        // Resets information on the button
        if (_loadModelButton != null)
        {
            _loadModelButton.interactable = true;
        }

        // A model that could not be loaded has nothing to list
        if (assetLoaderContext.RootGameObject == null)
        {
            return;
        }

        // Add the name of the GameObject to the dropdown
        importedModels.Add(assetLoaderContext.RootGameObject);
        // The dropdown is cleared and refilled from the whole list, so option positions follow
        // importedModels order.
        if (!isLkg)
        {
            uiController.modelsDropdown.ClearOptions();
        }
        for (int i = 0; i < importedModels.Count; i++)
        {
            if (!isLkg)
            {
                uiController.modelsDropdown.options.Add(new TMP_Dropdown.OptionData(importedModels[i].name));
            }
        }

        // Visual fixes to the dropdown
        if (!isLkg)
        {
            uiController.modelsDropdown.SetValueWithoutNotify(importedModels.Count);
        }
    }

    void OnLoad(AssetLoaderContext assetLoaderContext)
    {
        /// The loaded GameObject is available on the assetLoaderContext.RootGameObject field 
        _loadedGameObject = assetLoaderContext.RootGameObject;
        Debug.Log("looking 1");
        // Steps run in order: fit and centre, attach the animation manager, hide the previous
        // model, then parent the new one under modelHolder.
        if (_loadedGameObject != null)
        {
            /// Adjust the camera position to view the entire object
            if (Camera.main != null)
                Camera.main.FitToBounds2(_loadedGameObject, 3);

            Debug.Log("looking 2");
            // With a hologram camera present, the model is rescaled again to an extent length of
            // 10. It is then shifted by minus its bounds centre so that centre lands on the
            // origin; for example, a centre of (1,2,0) moves it by (-1,-2,0).
            if (HologramCamera.Instance != null)
            {
                //calculate bounds
                var bounds = _loadedGameObject.CalculateBounds();

                _loadedGameObject.transform.localScale *= 10f / bounds.extents.magnitude;

                bounds = _loadedGameObject.CalculateBounds();
                // Skips centring when the rescaled bounds come out NaN.
                if (!float.IsNaN(bounds.extents.magnitude))
                {
                    _loadedGameObject.transform.position -= bounds.center;
                }
            }

            var animComponent = _loadedGameObject.AddComponent<MV_AnimationManager>();
            Debug.Log("looking 3");
            animComponent.SetupAnimations(_loadedGameObject, assetLoaderContext.RootModel);
            Debug.Log("looking 4");
            if (animationsDropdown != null)
            {
                animComponent.PopulateAnimsDropdown(animationsDropdown, ipc, isLkg);
            }
            Debug.Log("looking 5");
            // Before parenting, childCount equals the index the new model will get. With children
            // 0 and 1, the shown child is hidden and currentModel becomes 2; with no children,
            // currentModel keeps its value.
            if (modelHolder.childCount > 0)
            {
                modelHolder.GetChild(currentModel).gameObject.SetActive(false);
                currentModel = modelHolder.childCount;
            }

            Debug.Log("looking 6");
            _loadedGameObject.transform.parent = modelHolder;

            // Only the main window updates panels. The checks below decide whether the animation
            // panel is shown for the model at currentModel.
            if (!isLkg)
            {
                if (modelHolder.childCount > 0)
                {
                    uiController.ToggleModelAndEnvironmentPanel(true);
                }
                else
                {
                    uiController.ToggleModelAndEnvironmentPanel(false);
                }

                if (modelHolder == null)
                {
                    Debug.Log("modelHolder is null");
                    return;
                }

                if (modelHolder.childCount <= currentModel)
                {
                    Debug.Log("currentModel index is out of range. childCount: " + modelHolder.childCount);
                    return;
                }

                Transform child = modelHolder.GetChild(currentModel);

                if (child == null)
                {
                    Debug.LogError("Child transform is null at index: " + currentModel);
                    return;
                }

                MV_AnimationManager animationManager = child.GetComponent<MV_AnimationManager>();

                if (animationManager == null)
                {
                    Debug.Log("MV_AnimationManager component is missing on child: " + child.name);
                    uiController.ToggleAnimationPanel(false);
                    return;
                }

                if (animationManager.anims == null)
                {
                    Debug.Log("Animation list is null on MV_AnimationManager component.");
                    uiController.ToggleAnimationPanel(false);
                    return;
                }

                if (animationManager.anims.Count > 0)
                {
                    uiController.ToggleAnimationPanel(true);
                }
                else
                {
                    uiController.ToggleAnimationPanel(false);
                }
            }
        }
    }

    /// <summary>
    /// The models dropdown position is used directly as the child index under modelHolder.
    /// </summary>
    public void ChangeActiveModel()
    {
        SetModelActive(uiController.modelsDropdown.value);
    }

    /// <summary>
    /// Shows only the child at modelIndex and hides the rest. The shown model's animations refill
    /// the animation dropdown, and the main window sends the index to the other window.
    /// </summary>
    public void SetModelActive(int modelIndex)
    {
        currentModel = modelIndex;
        for (int i = 0; i < modelHolder.childCount; i++)
        {
            var model = modelHolder.GetChild(i).gameObject;
            if (i == modelIndex)
            {
                model.SetActive(true);
                if (animationsDropdown != null)
                {
                    // Each child is expected to carry an MV_AnimationManager, which OnLoad adds
                    // before parenting.
                    model.GetComponent<MV_AnimationManager>().PopulateAnimsDropdown(animationsDropdown, ipc, isLkg);
                }

                if (!isLkg)
                {
                    MessageSetModelActive messageSetModelActive = new MessageSetModelActive();
                    messageSetModelActive.modelIndex = modelIndex;
                    ipc.SendData(messageSetModelActive.AsMessageObjectString());

                }
            }
            else
            {
                model.SetActive(false);
            }
        }
    }
}
