/*
 * Loads 3D model files under a holder Transform, keeps one child active, and mirrors loads, model
 * selection, animation, 3D cursor and post-processing changes between two processes over the
 * InterProcessCommunicator. Messages are JSON envelopes holding a type name and the inner JSON of
 * a MessageData subclass, and MessageReceived switches on that name. LoadModel picks the first
 * registered IModelAssetLoader accepting the extension, tells the other process to load the same
 * path when reportOverIPC is true, then parents the result, runs optional scene setup and raises
 * events. Loads received over IPC are not sent back; selection is forwarded only from the non-LKG
 * side.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Crosstales.FB;
using MireVio;
using MireVio.ModelViewer;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Serialization;
using System.Threading.Tasks;
using System;
using MireVio.DualMonitorApplication;
using WebSocketSharp;
using Debug = UnityEngine.Debug;

public class MV_LoadModel : MonoBehaviour, IModelViewer
{
    public event ModelLoadStartCallback onModelLoadStarted;
    /// <summary>
    /// Raised with the attempt whose exception field holds the error.
    /// </summary>
    public event ModelLoadStartCallback onModelLoadFailed;
    public event ModelLoadCallback onModelLoaded;
    public event Action onActiveModelChanged;

    [SerializeField] internal UIController uiController;
    [SerializeField] internal bool isLkg;
    [SerializeField] internal InterProcessCommunicator ipc;
    [SerializeField] private bool testNoIPC;
    [SerializeField] internal Cursor3D cursor3D;
    [SerializeField] internal PostProcessLayer postProcessLayer;

    [Tooltip("The Transform parent that contains all loaded models.")]
    [FormerlySerializedAs("modelHolder")]
    [SerializeField] internal Transform modelHolder = null;
    [Tooltip("The 0-based index of the currently-active model. This corresponds to the children of the modelHolder Transform.")]
    [FormerlySerializedAs("currentModel")]
    [SerializeField] internal int activeIndex;
    [SerializeField] internal string testLoadModelPath = null;

    public MV_Environment environment;
    

    const string MessageLKGAppReady = "MessageLKGAppReady";

    [System.Serializable]
    public class MessageObject
    {
        public string type;
        public string data;

        /// <summary>
        /// Parses the inner JSON string into the requested message type.
        /// </summary>
        public T GetData<T>() where T : MessageData => JsonUtility.FromJson<T>(data);
    }
    [System.Serializable]
    public class MessageData
    {
        /// <summary>
        /// Wraps the message in an envelope named after its runtime class, e.g.
        /// MessageSetModelActive with modelIndex 2 becomes
        /// {"type":"MessageSetModelActive","data":"{\"modelIndex\":2}"}; renaming a message class
        /// changes the string MessageReceived must match.
        /// </summary>
        public string SerializeWrapped() => JsonUtility.ToJson(new MessageObject
        {
            type = GetType().Name,
            data=JsonUtility.ToJson(this),
        });
    }
    public class MessageModelLoading : MessageData
    {
        public string filePath;
    }
    public class MessagePlayAnimation : MessageData
    {
        public string animName;
    }
    public class MessageSet3DCursorActive : MessageData
    {
        public bool active;
    }

    public class MessageSetPostProcessingActive : MessageData
    {
        public bool active;
    }
    public class MessageSetModelActive : MessageData
    {
        public int modelIndex;
    }

    public int ImportedModelCount => modelHolder.childCount;
    public GameObject GetImportedModel(int index) => modelHolder.GetChild(index).gameObject;
    public int ActiveModelIndex => activeIndex;

    /// <summary>
    /// Null when activeIndex lies outside the holder's children, e.g. before any model is loaded.
    /// </summary>
    public GameObject ActiveModel
    {
        get
        {
            if (activeIndex < 0 || activeIndex >= modelHolder.childCount)
                return null;
            Transform transform = modelHolder.GetChild(activeIndex);
            if (transform == null)
                return null;
            return transform.gameObject;
        }
    }

    /// <summary>
    /// Null when there is no active model or it has no MV_AnimationManager.
    /// </summary>
    public MV_AnimationManager ActiveAnimations
    {
        get
        {
            GameObject obj = ActiveModel;
            if (obj == null) return null;
            return obj.GetComponent<MV_AnimationManager>();
        }
    }

    void Start()
    {
        ipc.OnMessageReceived += MessageReceived;

        // In the editor or with testNoIPC, an optional test path is loaded at start and still
        // reported over IPC.
        if (UnityEngine.Application.isEditor || testNoIPC)
        {


            if (!string.IsNullOrWhiteSpace(testLoadModelPath))
            {
                LoadModel(testLoadModelPath, true);
            }
        }

        if (isLkg)
        {
            // The LKG side announces it has started; the other side instead gets a 1200×800
            // window.
            ipc.SendData("LKGWindowLoaded");
        }
        else
        {
            Screen.SetResolution(1200, 800, false);
        }
        UnityEngine.Application.targetFrameRate = 60;
    }

    void OnDestroy()
    {
        ipc.OnMessageReceived -= MessageReceived;
    }

    void MessageReceived(string message)
    {
        try
        {
            MessageObject obj = JsonUtility.FromJson<MessageObject>(message);
            switch (obj.type)
            {
                case nameof(MessageModelLoading):
                    MessageModelLoading loading = obj.GetData<MessageModelLoading>();
                    Debug.Log("got message to load model at path: \n" + loading.filePath);
                    // False here keeps the path from being sent back to the sender and loaded
                    // there a second time.
                    LoadModel(loading.filePath, false);
                    break;
                case nameof(MessagePlayAnimation):
                    MessagePlayAnimation play = obj.GetData<MessagePlayAnimation>();
                    ActiveAnimations.PlayAnimation(play.animName, ipc, isLkg);
                    break;
               
                case nameof(MessageSet3DCursorActive):
                    if (cursor3D != null) //set active for both pc and lkg side
                    {
                        MessageSet3DCursorActive set3DCursor = obj.GetData<MessageSet3DCursorActive>();
                        // Both the component and its cursor object are toggled.
                        cursor3D.enabled = set3DCursor.active;
                        cursor3D.cursorGameObject.SetActive(set3DCursor.active);
                    }
                    break;
                case nameof(MessageSetPostProcessingActive):
                    if (postProcessLayer != null)
                    {
                        MessageSetPostProcessingActive postProcessing = obj.GetData<MessageSetPostProcessingActive>();
                        postProcessLayer.enabled = postProcessing.active;
                    }
                    break;
                case nameof(MessageSetModelActive):
                    {
                        MessageSetModelActive setModelActive = obj.GetData<MessageSetModelActive>();
                        // On the LKG side SetModelActive does not resend, so the selection settles
                        // there.
                        SetModelActive(setModelActive.modelIndex);
                    }
                    break;
            }
        }
        // Unless we process a valid JSON message, we juse silently ignore it. The other process sends messages
        // that we don't care about, frequently.
        catch { }
    }

    /// <summary>
    /// Changes nothing locally; the cursor changes only where MessageReceived handles the message.
    /// </summary>
    public void Set3DCursorActive(bool active)
    {
        ipc.SendData(new MessageSet3DCursorActive { active = active }.SerializeWrapped());
    }

    public void SetPostProcessingActive(bool active)
    {
        ipc.SendData(new MessageSetPostProcessingActive { active = active }.SerializeWrapped());
    }

    /// <summary>
    /// Strips double quotes and turns backslashes into slashes: "C:\Models\a.fbx" with its quotes
    /// becomes C:/Models/a.fbx.
    /// </summary>
    static string CleanWindowsCopiedPath(string path) => path.Replace("\"", "").Replace(@"\", "/");

    public async Task LoadModel(string filePath, bool reportOverIPC = true)
    {
        filePath = CleanWindowsCopiedPath(filePath);

        IEnumerable<IModelAssetLoader> modelAssetLoaders = ServiceLocator.Default.GetSystems<IModelAssetLoader>();
        string[] supportedExtensions = modelAssetLoaders.GetAllFileSupportedExtensions();

        // File selection file pickers
        if (filePath.IsNullOrEmpty())
        {
            // An empty path opens a blocking file picker filtered to every extension the
            // registered loaders support.
            Debug.Log("no model path, opening file picker");
            Crosstales.FB.FileBrowser.Instance.AllowSyncCalls = true;
            var filter = supportedExtensions.GetOSFileFilter();
            filePath = Crosstales.FB.FileBrowser.Instance.OpenSingleFile(
                    "Select a 3D Model",
                    "",
                    "",
                    new ExtensionFilter[] { filter }
            );
        }

        // Model checks
        if (!File.Exists(filePath))
        {
            // File.Exists is also false for null or empty paths, so those end here without raising
            // onModelLoadFailed.
            Debug.LogError("tried to load model at path that doesn't exist: \n" + filePath);
            return;
        }
        // GetExtension keeps the dot, e.g. ".fbx", and the first matching loader wins. If none
        // matches, fileLoader stays null and the await below throws inside the try, so the failure
        // is reported through onModelLoadFailed.
        string modelExtension = Path.GetExtension(filePath);
        IModelAssetLoader fileLoader = null;
        foreach (IModelAssetLoader loader in modelAssetLoaders)
            if (loader.SupportsFileExtension(modelExtension))
            {
                fileLoader = loader;
                break;
            }

        ModelLoadAttempt attempt = new ModelLoadAttempt() { filePath = filePath };
        try
        {
            // Exceptions thrown by event handlers are caught too and reported as a failed load.
            onModelLoadStarted?.Invoke(attempt);

            ModelLoadContext context = new ModelLoadContext()
            {
                filePath = filePath,
                reportOverIPC = reportOverIPC,
                godClass = this
            };

            // Sent before this side starts loading, so the request goes out even if the local load
            // then fails.
            if (reportOverIPC)
            {
                Debug.Log("IPC message to load model (from " + DualMonitorApplicationBaseIPC.GetInCurrentScene(gameObject.scene).display.ToString() + ": " + filePath);
                var msg = new MessageModelLoading();
                msg.filePath = filePath;
                ipc.SendData(msg.SerializeWrapped());
            }

            ModelLoadResults results = await fileLoader.LoadModel(filePath, context);

            // Listeners and scene setup get an empty array instead of null.
            if (results.animationNames == null)
                results.animationNames = new string[0];

            if (results.gameObject == null)
                throw new System.Exception("Model could not be loaded. Internal system did not return a GameObject.");

            // Parenting first makes the new model ActiveModel before scene setup and onModelLoaded
            // run.
            OnModelLoaded(results);

            ISceneSetupSystem sceneSetup = ServiceLocator.Default.GetSystem<ISceneSetupSystem>();
            if (sceneSetup != null)
                sceneSetup.SetupModelInScene(results.gameObject, results.animationNames, context);

            Debug.Log($"Model fully loaded on {DualMonitorApplicationBaseIPC.GetInCurrentScene(gameObject.scene).display.ToString()}.");
            onModelLoaded?.Invoke(results);
        }
        catch (Exception ex)
        {
            Debug.LogError($"An error occurred while loading your Model:\n\n{ex.GetType().Name}: {ex.Message}\n{ex.StackTrace}\n\n");
            attempt.exception = ex;
            onModelLoadFailed?.Invoke(attempt);
        }
    }

    /// <summary>
    /// Hides the current child and appends the new model as the last child, keeping its world pose;
    /// e.g. with two models and index 0 active, child 0 is hidden and the new model becomes index
    /// 2. The new model's own active state is not set here.
    /// </summary>
    void OnModelLoaded(ModelLoadResults model)
    {
        //disable the current model
        if (modelHolder.childCount > 0)
        {
            modelHolder.GetChild(activeIndex).gameObject.SetActive(false);
        }

        model.gameObject.transform.SetParent(modelHolder, true);
        activeIndex = modelHolder.childCount - 1;

    }

    /// <summary>
    /// Expects an index within the holder's children, since ActiveModel is null otherwise and
    /// SetActive would throw. Every other child is hidden and the chosen one shown; the non-LKG
    /// side forwards the index, then listeners run and the environment resets model and camera
    /// position.
    /// </summary>
    public void SetModelActive(int modelIndex)
    {
        activeIndex = modelIndex;
        //disable all other models
        for (int i = 0; i < ImportedModelCount; i++)
        {
            if (i != modelIndex)
                GetImportedModel(i).SetActive(false);
        }

        ActiveModel.SetActive(true);


        if (!isLkg)
        {
            //send message to lkg window for syncin active model
            ipc.SendData(new MessageSetModelActive
            {
                modelIndex = modelIndex
            }.SerializeWrapped());
        }



        onActiveModelChanged?.Invoke();

        environment.ResetModelAndCameraPosition();
    }
}
