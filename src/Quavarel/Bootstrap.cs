/*
 * Runs the loading screen from start-up until the first game scene is activated. Awake picks a
 * screen resolution from the main camera's aspect, positions the splash image, installs logging
 * and profiling, loads tips by reflection and registers for the loader's completion event. Each
 * Update rotates tips and eases the progress bar toward a weighted loader/download figure, firing
 * the completion events once. Once player info, static variables and the serializer are ready, it
 * starts loading the comic or main scene asynchronously with activation held back. When the
 * minimum load time has passed and loading is complete, ActivateScene plays the transition, waits
 * for the fade, then activates the scene. The loadOperation, hasFiredEvents and isActivatingScene
 * flags keep each of these steps to a single run.
 */
using System.IO;
using System.Collections.Generic;
using System.Reflection;

using Catastrophe;

using Quavarel.Managers;
using Quavarel.Sideloading;
using Quavarel.Extensions;
using Quavarel.Utils;

using UnityEngine;
using UnityEngine.UI;

namespace Quavarel
{
    public class Bootstrap : KoBaseMonoBehaviour, IEventListener
    {
        /// <summary>
        /// Dispatched once from Update after the loader reports completion.
        /// </summary>
        public const string LOADERS_COMPLETE = "LoadersComplete";
        #region Fields
        [Header("Splashscreen")]
        [SerializeField,
         ContextMenuItem("Print Position", "PrintSplashScreenPosition")]
        protected RectTransform catsSplashTransform = null;

        [Header("Downloading")]
        [SerializeField] protected Slider downloadProgressBar = null;
        /// <summary>
        /// Used as lerpRate * deltaTime, the share of the remaining gap closed per frame, e.g. 2 at
        /// 60 fps closes about 3.3% each frame.
        /// </summary>
        [SerializeField, Range(0.1f, 5f)] protected float lerpRate = 0f;
        [SerializeField] protected Text downloadProgressLabel = null;

        [SerializeField] protected Animator animator = null;
        protected bool loadingComplete;

        [SerializeField] protected string mainSceneToLoad = "main";
        [SerializeField] protected string comicSceneToLoad = "ComicScene";

        /// <summary>
        /// Non-null once the scene load has started; activation stays held back until
        /// ActivateScene.
        /// </summary>
        protected AsyncOperation loadOperation;

        protected List<string> tips = null;
        protected int tipIndex = 0;
        protected float tipTimeRemaining = 0f;

        [Header("Animation")]
        [SerializeField]
        protected float minimumLoadTime = 5f;

        protected bool isActivatingScene = false;
        protected bool hasFiredEvents = false;

        #endregion

        #region Splashscreen

        protected void PrintSplashScreenPosition()
        {
            if (catsSplashTransform != null)
            {
                Debug.Log(catsSplashTransform.localPosition);
            }
        }

        #endregion

        #region Execution & Methods

        protected override void Awake()
        {
			//aspect ratio of main camera is being used as a reference
            float currentAR = 0.0f;
            // Requires a GameObject named "Main Camera" with a Camera component.
            currentAR = GameObject.Find("Main Camera").GetComponent<Camera>().aspect;
            Debug.Log("CURRENT RESOLUTION: " + Screen.currentResolution.width + "x" + Screen.currentResolution.height);
            // Aspect 1.6 up to below 1.7 (16:10 is 1.6) gets 1280x800 and 1.7 or more (16:9 is
            // about 1.78) gets a 16:9 size; other aspects such as 4:3 keep the current resolution.
            if (currentAR != 0)
            {
                // 16:10
                if ((currentAR >= 1.6f) && (currentAR < 1.7f))
                {
                    Debug.Log("CURRENT ASPECT RATIO 16:10");
                    Debug.Log("CHANGING RESOLUTION TO 1280x800");
                    Screen.SetResolution(1280, 800, true);
                }
                // 16:9
                if (currentAR >= 1.7f)
                {
                    Debug.Log("CURRENT ASPECT RATIO 16:9");
                    // Two cores or fewer get the smaller 1024x576.
                    if (SystemInfo.processorCount <= 2)
                    {
						//Not all 2 core systems has massive processing power, so better keeping a lower resolution
                        Screen.SetResolution(1024, 576, true);
                        Debug.Log("2 CORE SYSTEM, CHANGING RESOLUTION TO 1024x576");
                    }
                    else
                    {
                        Screen.SetResolution(1280, 720, true);
                        Debug.Log("CHANGING RESOLUTION TO 1280x720");
                    }
                }
            }

            base.Awake();

			//Clip BackdropCat
            ClipSplashscreen();

            UnityLogger.Install();
            UnityProfiler.Install ();
	
            LoadTips();
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            // The handler only sets loadingComplete; the scene switch itself waits for Update.
            KoEvents.RegisterEventListener("loader|LOADING_COMPLETE", this, LoadScene);
        }

        /// <summary>
        /// Moves the splash image vertically by aspect ratio: -34 for 16:9, -79 for 4:3 (1.3 to
        /// below 1.35) and the origin for the rest.
        /// </summary>
        protected void ClipSplashscreen()
        {
			float currentAR = 0.0f;
            currentAR = GameObject.Find("Main Camera").GetComponent<Camera>().aspect;
            if (currentAR != 0)
            {
                if (catsSplashTransform != null)
                {
                    // 16:10
                    if ((currentAR >= 1.6f) && (currentAR < 1.7f))
                    {
                        catsSplashTransform.localPosition = new Vector3(0, 0, 0);
                    }
                    // 16:9
                    else if (currentAR >= 1.7f)
                    {
                        catsSplashTransform.localPosition = new Vector3(0, -34, 0);
                    }
                    //4:3
                    else if ((currentAR >= 1.3f) && (currentAR < 1.35f))
                    {
                        catsSplashTransform.localPosition = new Vector3(0, -79, 0);
                    }
                    // 3:2
                    else if (currentAR.EpsilonCompare(1.5f, 0.1f))
                    {
                        catsSplashTransform.localPosition = new Vector3(0, 0, 0);
                    }
                    // All other resolutions
                    else
                    {
                        catsSplashTransform.localPosition = new Vector3(0, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Loader progress counts failed managers as finished and weighs 30%, downloads 70%; e.g. 4
        /// of 8 managers done and downloads at 0.2 gives 0.15 + 0.14 = 0.29.
        /// </summary>
        public float GetLoadingProgress()
        {
            float loaderProgress = 0f;
            float downloadProgress = 0f;

            // TotalManagers > 0 guards the division.
            if (KoSingletonManager<KoLoader>.Exists && KoSingletonManager<KoLoader>.Get.TotalManagers > 0)
            {
                loaderProgress = Mathf.Clamp01((float)(KoSingletonManager<KoLoader>.Get.LoadedManagers + KoSingletonManager<KoLoader>.Get.FailedManagers) / (float)KoSingletonManager<KoLoader>.Get.TotalManagers);
            }

            if (KoSingletonManager<KoSideloader>.Exists)
            {
                downloadProgress = KoSingletonManager<KoSideloader>.Get.RequiredFilesProgress.Progress;
            }

            return Mathf.Clamp01(loaderProgress * 0.3f + downloadProgress * 0.7f);
        }

        public void LoadScene(EventParamsInfo epi)
        {
            loadingComplete = true;

            KoLogger.Log(string.Format("Time: {0}, Source: {1}",
                                         KoSingletonManager<KoTimeManager>.Get.TimeFromSource(KoSingletonManager<KoTimeManager>.Get.defaultSource),
                                         KoSingletonManager<KoTimeManager>.Get.defaultSource));
        }

        void Update()
        {
            // Tips only rotate when there are at least two; every 1.5 s a random index is chosen,
            // which may repeat the current tip, and since tipTimeRemaining starts at 0 the first
            // pick happens on the first frame.
            if (tips != null && tips.Count > 1)
            {
                tipTimeRemaining -= Time.deltaTime;

                if (tipTimeRemaining <= 0f)
                {
                    tipTimeRemaining = 1.5f;
                    tipIndex = UnityEngine.Random.Range(0, tips.Count);
                }
            }

            if (downloadProgressBar != null && KoSingletonManager<KoSideloader>.Exists)
            {
                // The bar eases toward the target rather than jumping, so it trails the real
                // progress.
                downloadProgressBar.value = Mathf.Lerp(downloadProgressBar.value, GetLoadingProgress(), lerpRate * UnityEngine.Time.deltaTime);
            }

            if (downloadProgressLabel != null && tips != null)
            {
                // tipIndex stays 0 until a rotation, so with a single tip that tip is always
                // shown.
                downloadProgressLabel.text = tips[tipIndex];
            }

            // hasFiredEvents makes both events fire exactly once.
            if (loadingComplete && hasFiredEvents == false)
            {
                KoEvents.DispatchEvent("TimeSinceStart", "LoadersCompleted", Time.realtimeSinceStartup);
                KoEvents.DispatchEvent(LOADERS_COMPLETE);

                hasFiredEvents = true;
            }

            // The loadOperation null check makes this run once, on the first frame all three
            // singletons exist and two report loaded.
            if (loadOperation == null && KoSingletonManager<PlayerInfo>.Exists
                && KoSingletonManager<PlayerInfo>.Get.IsLoaded
                && KoSingletonManager<StaticVariables>.Exists
                && KoSingletonManager<StaticVariables>.Get.IsLoaded
                && KoSingletonManager<KoSerializationManager>.Exists)
            {
                FileInfo info = new FileInfo(CatSerializationManager.Get.SavePath());
                string sceneToLoad = comicSceneToLoad;

                bool replayIntroComic = KoSingletonManager<StaticVariables>.Get.GetBool("introComicReplays");

                // An existing save with replays off goes straight to the main scene; otherwise the
                // comic plays and WatchedIntro is set before it starts.
                if ((info.Exists == true) && (replayIntroComic == false))
                {					
                    sceneToLoad = mainSceneToLoad;
                }
                else
                {
                    KoSingletonManager<PlayerInfo>.Get.WatchedIntro = true;
                }

                loadOperation = KoSceneTools.LoadSceneAsync(sceneToLoad);
                // With activation held back, the scene loads in the background but is not switched
                // to until ActivateScene re-enables it.
                loadOperation.allowSceneActivation = false;
            }

            // Keeps counting down below zero; only the comparison with 0 matters.
            minimumLoadTime -= Time.deltaTime;

            if (loadOperation != null && minimumLoadTime <= 0 && isActivatingScene == false && loadingComplete)
            {
                // Set before the coroutine starts, so later frames cannot start it a second time.
                isActivatingScene = true;

                StartCoroutine(ActivateScene());
            }
        }

        public void LoadTips()
        {
            // This local shadows the tipIndex field, which LoadTips leaves untouched.
            int tipIndex = 0;
            FieldInfo fieldInfo = null;
            System.Type tipsType = typeof(LoadingTips);
            tips = new List<string>();

            // Searches for all constants in the class with the tip_ prefix
            do
            {
                // Probes tip_0, tip_1 and so on, stopping at the first missing number, so a gap
                // ends the list, e.g. tip_0, tip_1, tip_3 loads only two tips; GetRawConstantValue
                // reads const fields.
                fieldInfo = tipsType.GetField("tip_" + tipIndex++);

                if (fieldInfo != null)
                {
                    tips.Add((string)fieldInfo.GetRawConstantValue());
                }
            } while (fieldInfo != null);
        }

        #endregion

        #region Coroutines

        protected System.Collections.IEnumerator ActivateScene()
        {
            // Requires animator to be assigned; the trigger starts the fade out of the loading
            // screen.
            animator.SetTrigger("TransitionToGame");

            yield return new WaitForSeconds(.75f); // Length of fade transition.

            // The scene switches only after the fade wait, then the audio event for the new level
            // is dispatched.
            loadOperation.allowSceneActivation = true;
            KoEvents.DispatchEvent("LOAD_LEVEL_AUDIO", "tech");
        }

        #endregion
    }
}
