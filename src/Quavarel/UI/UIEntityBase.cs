/*
 * Base component for UI screens driven by a UI manager. The manager calls OnInitialize with a
 * handle and arguments; the entity then plays its in-animation, registers for the back button when
 * asked, and announces itself through string events keyed by prototype ID. Close, Hide and
 * AnimateAndClose each hand the handle back to the manager and set IsClosedOrClosing, so a second
 * close only logs a warning. OnTerminate releases the back-button registration, and the
 * canvas-group helpers toggle visibility and input without involving the manager.
 */
using UnityEngine;

namespace Quavarel.UI
{
    [DisallowMultipleComponent]
    public class UIEntityBase : KoBaseMonoBehaviour, IUIEntity
    {
        /// <summary>
        /// Event names dispatched with the prototype ID as their parameter, so listeners can react
        /// to any screen opening, closing or animating.
        /// </summary>
        public const string UI_ANIMATE_IN = "UI_ANIMATE_IN";
        public const string UI_ANIMATE_OUT = "UI_ANIMATE_OUT";
        public const string UI_OPEN = "UI_OPEN";
        public const string UI_CLOSE = "UI_CLOSE";

        /// <summary>
        /// Set by every close path and by OnTerminate. Once it is true, Close, Hide and
        /// AnimateAndClose only warn, and popup return values can no longer be replaced.
        /// </summary>
        public bool IsClosedOrClosing { get; protected set; }

        protected IUIAnimation outAnimation;
        protected IUIAnimation inAnimation;
        protected IUIPrototype prototype;

        private UIHandle handle;
        private IUIManager manager;

        [SerializeField]
        [HideInInspector]
        protected bool shouldRegisterBackAction;

        /// <summary>
        /// Stays the default empty GUID unless a back action was registered, which is how
        /// OnTerminate knows whether to dequeue one.
        /// </summary>
        private System.Guid backActionGUID = default(System.Guid);

        public UIHandle Handle { get { return handle; } private set { handle = value; } }
        public IUIManager Manager { get { return manager; } private set { manager = value; } }
        public virtual IUIPrototype Prototype { get { return prototype; } set { prototype = value; } }

        /// <summary>
        /// Changing the layer re-sorts the handle through the manager; writing the same value skips
        /// the sort.
        /// </summary>
        public int LayerZ
        {
            get
            {
                return handle.layerZ;
            }
            set
            {
                if (handle.layerZ != value)
                {
                    handle.layerZ = value;
                    Manager.Sort(handle, true);
                }
            }
        }

        /// <summary>
        /// Handle and Manager are stored first because everything after this reads them, including
        /// subclasses' OnInitialize(args).
        /// </summary>
        public virtual void OnInitialize(UIHandle handle, IUIManager manager, object[] args)
        {
            Handle = handle;
            Manager = manager;

            OnInitialize(args);

            // Checked after OnInitialize(args) because popups assign inAnimation there.
            if (inAnimation != null)
            {
                KoEvents.DispatchEvent(UI_ANIMATE_IN, Handle.entity.Prototype.ID);
                Manager.AnimateEntity(inAnimation, null, 1f);
            }

            // Registration is skipped when no back-action listener singleton exists or the
            // serialized flag is off. Reset sets the flag to false for plain entities and to true
            // for popups.
            if (Managers.KoSingletonManager<KoBackActionListener>.Exists && shouldRegisterBackAction)
            {
                backActionGUID = Managers.KoSingletonManager<KoBackActionListener>.Get.EnqueueAction(OnBackButtonPressed);
            }

            KoEvents.DispatchEvent(UI_OPEN, Handle.entity.Prototype.ID);
        }

        public virtual void OnInitialize(object[] args)
        {
        }

        public virtual void OnReInitialize(object[] args)
        {
        }

        public virtual void OnSleep()
        {
        }

        /// <summary>
        /// Dequeues the back action only when one was registered, then marks the entity closed so
        /// that later close calls just warn.
        /// </summary>
        public virtual void OnTerminate()
        {
            if (Managers.KoSingletonManager<KoBackActionListener>.Exists)
            {
                if (backActionGUID != default(System.Guid))
                {
                    Managers.KoSingletonManager<KoBackActionListener>.Get.Dequeue(backActionGUID);
                }
            }

            IsClosedOrClosing = true;
        }

        /// <summary>
        /// Despawns through the manager immediately, with no out-animation.
        /// </summary>
        public void Close()
        {
            if (!IsClosedOrClosing)
            {
                manager.DespawnHandle(Handle);

                IsClosedOrClosing = true;
            }
            else
            {
                KoLogger.LogWarning("[UIEntityBase] Close: This entity has already been closed");
            }
        }

        /// <summary>
        /// Passes the handle to the manager's HideEntity instead of despawning it, but still marks
        /// the entity closed, so Close and AnimateAndClose afterwards only warn.
        /// </summary>
        public void Hide()
        {
            if (!IsClosedOrClosing)
            {
                manager.HideEntity(Handle);

                IsClosedOrClosing = true;
            }
            else
            {
                KoLogger.LogWarning("[UIEntityBase] Close: This entity has already been closed");
            }
        }

        /// <summary>
        /// UI_CLOSE is sent in both branches. With an out-animation, the manager despawns through a
        /// UIAnimator that wraps it; otherwise this falls back to Close. A null handle does
        /// nothing: no event and no flag change.
        /// </summary>
        public virtual void AnimateAndClose()
        {
            if (!IsClosedOrClosing)
            {
                if (handle != null)
                {
                    KoEvents.DispatchEvent(UI_CLOSE, Handle.entity.Prototype.ID);

                    if (outAnimation != null)
                    {
                        KoEvents.DispatchEvent(UI_ANIMATE_OUT, Handle.entity.Prototype.ID);
                        Manager.DespawnHandle(handle, new UIAnimator(outAnimation));
                    }
                    else
                    {
                        Close();
                    }

                    IsClosedOrClosing = true;
                }
            }
            else
            {
                KoLogger.LogWarning("[UIEntityBase] AnimateAndClose: This entity has already been closed");
            }
        }

        protected virtual void OnBackButtonPressed()
        {
            AnimateAndClose();
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; plain entities
        /// default to no back-button registration.
        /// </summary>
        protected virtual void Reset()
        {
            shouldRegisterBackAction = false;
        }

        /// <summary>
        /// Restores alpha and interactable but leaves blocksRaycasts as it is, unlike
        /// EnableCanvasGroup, which also turns raycasts on. Every canvas-group helper does nothing
        /// when the object has no CanvasGroup.
        /// </summary>
        public virtual void ShowCanvasGroup()
        {
            CanvasGroup cGroup = gameObject.GetComponent<CanvasGroup>();

            if (cGroup)
            {
                cGroup.alpha = 1;
                cGroup.interactable = true;
            }
        }

        /// <summary>
        /// Sets the same three values as DisableCanvasGroup.
        /// </summary>
        public virtual void HideCanvasGroup()
        {
            CanvasGroup cGroup = gameObject.GetComponent<CanvasGroup>();

            if (cGroup)
            {
                cGroup.alpha = 0;
                cGroup.interactable = false;
                cGroup.blocksRaycasts = false;
            }
        }

        public virtual void EnableCanvasGroup()
        {
            CanvasGroup cGroup = gameObject.GetComponent<CanvasGroup>();

            if (cGroup)
            {
                cGroup.alpha = 1;
                cGroup.interactable = true;
                cGroup.blocksRaycasts = true;
            }
        }

        public virtual void DisableCanvasGroup()
        {
            CanvasGroup cGroup = gameObject.GetComponent<CanvasGroup>();

            if (cGroup)
            {
                cGroup.alpha = 0;
                cGroup.interactable = false;
                cGroup.blocksRaycasts = false;
            }
        }
    }
}
