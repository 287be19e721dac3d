/*
 * Extends the Selectable on the same object with lock state, text, colour, sprite swapping and
 * click handling routed through EventSystemExtensions. On first Awake, which the Locked setter and
 * the button getter also trigger, it replaces a Button's onClick or a Toggle's onValueChanged with
 * a new event. That event's listener checks that the event system is unlocked and accepts
 * Register(this), plays the lock or click sound, then invokes the original event and Clicked. A
 * SelectableControl gets the same checks on submit and pointer click. OnEnable and OnDisable
 * register and unregister the button as a back or auto-select button.
 */
using System;
using UI4;
using UnityEngine;
using UnityEngine.UI;

namespace UI4
{
    [RequireComponent(typeof(Selectable))]
    public class ButtonExtension : MonoBehaviour, IHaveRegister
    {
        [SerializeField]
        private bool locked;

        /// <summary>
        /// The setter forces Awake first, so the Selectable is resolved even before Unity calls
        /// Awake. A locked button is made non-interactable.
        /// </summary>
        public bool Locked
        {
            get
            {
                return locked;
            }
            set
            {
                if (!wasAwaked)
                    Awake();

                if (button != null)
                    button.interactable = !value;

                locked = value;
            }
        }

        [SerializeField]
        private string id = string.Empty;

        public string Id
        {
            get { return id; }
        }

        private Selectable _button;

        private bool toggleValue;

        public UISpecialSelection.SelectionType SelectionType = UISpecialSelection.SelectionType.TYPE_NONE;
        public bool isBackButton;
        public bool isAutoSelectButon;

        public bool CanUnregister
        {
            get { return true; }
        }

        /// <summary>
        /// Reading forces Awake to resolve the Selectable. The value is null when the object has
        /// none.
        /// </summary>
        public Selectable button
        {
            get
            {
                if (!wasAwaked)
                    Awake();
                return _button;
            }
            private set
            {
                _button = value;
            }
        }

        /// <summary>
        /// Invoked after the original click event, and only when the click passes the event-system
        /// checks and the button is unlocked.
        /// </summary>
        public System.Action Clicked;

        /// <summary>
        /// The stored value, not user input, decides the Toggle's state. The wrapped listener
        /// resets isOn to this value on every change, so only this setter changes what the toggle
        /// shows.
        /// </summary>
        public bool ToggleValue
        {
            get
            {
                return toggleValue;
            }
            set
            {
                toggleValue = value;
                Toggle toggle = _button as Toggle;
                if (toggle == null)
                    return;
                toggle.isOn = toggleValue;
            }
        }

        [SerializeField]
        private Text text_element;

        [SerializeField]
        private IgGUIManager.CLICKS soundOnClick;

        [SerializeField]
        private IgGUIManager.CLICKS soundOnLock = IgGUIManager.CLICKS.LOCK;

        [SerializeField]
        private Graphic image;

        /// <summary>
        /// Starts white and is replaced by the image colour in Awake, so reads reflect the
        /// inspector colour.
        /// </summary>
        private Color _color = Color.white;

        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                if (image != null)
                    image.color = value;
            }
        }

        private string _text = string.Empty;

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                if (text_element != null)
                    text_element.text = _text;
            }
        }

        /// <summary>
        /// With an IgLocalized component, that component localizes the text and _text is copied
        /// back from the element. Without one, the space tag clears the text and any other tag is
        /// looked up in IgLocalization.
        /// </summary>
        public void Localize(IgLocalizationTag tag)
        {
            if (text_element == null)
                return;
            IgLocalized localized = text_element.gameObject.GetComponentIfExist<IgLocalized>();
            if (localized != null)
            {
                localized.Localize(tag);
                _text = text_element.text;
            }
            else if (tag == IgLocalizationTag.space)
            {
                Text = string.Empty;
            }
            else
            {
                Text = IgSingletonClassic<IgLocalization>.i.GetString(tag);
            }
        }

        [SerializeField]
        private string sprite_tap;

        [SerializeField]
        private string sprite_default;

        private bool _tap;

        public bool Tap
        {
            get
            {
                return _tap;
            }
            set
            {
                // Unchanged values are ignored. Before Awake, the sprite is applied later by the
                // UpdateSprite call at the end of Awake.
                if (_tap == value)
                    return;
                _tap = value;
                if (wasAwaked)
                    UpdateSprite();
            }
        }

        /// <summary>
        /// Changes nothing unless Awake is done, the image is an Image rather than any Graphic, at
        /// least one sprite name is set, a UICustomizer exists and a sprite is found for the chosen
        /// name. Using overrideSprite leaves the Image's own sprite untouched.
        /// </summary>
        public void UpdateSprite()
        {
            if (!wasAwaked || image == null)
                return;
            if (string.IsNullOrEmpty(sprite_tap) && string.IsNullOrEmpty(sprite_default))
                return;

            UICustomizer customizer = UICustomizer.instance;
            if (customizer == null)
                return;

            Image imageImage = image as Image;
            if (imageImage == null)
                return;
            // The name for the current state may be empty while the other is set; it is still
            // passed to the customizer, and a null result ends here.
            UnityEngine.Sprite sprite = UICustomizer.i.Sprite(Tap ? sprite_tap : sprite_default);

            if (sprite == null)
                return;
            imageImage.overrideSprite = sprite;
        }

        private bool wasAwaked;

        private void Awake()
        {
            // The guard makes the setup run once across calls from Locked, button and Unity.
            if (wasAwaked)
                return;
            wasAwaked = true;

            button = gameObject.GetComponentIfExist<Selectable>();
            if (button == null)
            {
                return;
            }

            if (button is Button)
            {
                Button buttonButton = button as Button;

                // The original event, with its inspector listeners, is captured before the swap so
                // it can still be invoked after the checks. Listeners added to onClick after this
                // point join the new event and run without those checks.
                Button.ButtonClickedEvent onClick = buttonButton.onClick;
                Button.ButtonClickedEvent onClickNew = new Button.ButtonClickedEvent();
                onClickNew.AddListener(() =>
                {
                    EventSystemExtensions eventSystem = EventSystemExtensions.i;
                    if (eventSystem != null)
                    {
                        // Register is called only when the system is unlocked. A refused
                        // registration swallows the click with no sound.
                        if (!eventSystem.Locked() && eventSystem.Register(this))
                        {
                            if (Locked)
                            {
                                if (IgGUIManager.isInstantiated)
                                    IgGUIManager.i.PlaySoundClick(soundOnLock);
                            }
                            else
                            {
                                if (IgGUIManager.isInstantiated)
                                    IgGUIManager.i.PlaySoundClick(soundOnClick);
                                if (onClick != null)
                                    onClick.Invoke();
                                if (Clicked != null)
                                {
                                    Clicked();
                                }
                            }
                        }
                    }
                });
                buttonButton.onClick = onClickNew;
            }

            // A SelectableControl has no event to wrap, so its submit and pointer handlers call
            // only Clicked. Registering the control itself is tried only when registering this
            // object is refused.
            if (button is SelectableControl)
            {
                SelectableControl selectableControl = button as SelectableControl;
                selectableControl.onSubmit += e =>
                {
                    EventSystemExtensions eventSystem = EventSystemExtensions.i;
                    if (eventSystem != null && !eventSystem.Locked())
                    {
                        if (eventSystem.Register(this) || eventSystem.Register(selectableControl))
                        {
                            if (Locked)
                            {
                                if (IgGUIManager.isInstantiated)
                                    IgGUIManager.i.PlaySoundClick(soundOnLock);
                            }
                            else
                            {
                                if (IgGUIManager.isInstantiated)
                                    IgGUIManager.i.PlaySoundClick(soundOnClick);
                                if (Clicked != null)
                                {
                                    Clicked();
                                }
                            }
                        }
                    }
                };
                selectableControl.onPointerClick += e =>
                {
                    EventSystemExtensions eventSystem = EventSystemExtensions.i;
                    if (eventSystem != null && !eventSystem.Locked())
                    {
                        if (eventSystem.Register(this) || eventSystem.Register(selectableControl))
                        {
                            if (Locked)
                            {
                                if (IgGUIManager.isInstantiated)
                                    IgGUIManager.i.PlaySoundClick(soundOnLock);
                            }
                            else
                            {
                                if (IgGUIManager.isInstantiated)
                                    IgGUIManager.i.PlaySoundClick(soundOnClick);
                                if (Clicked != null)
                                {
                                    Clicked();
                                }
                            }
                        }
                    }
                };
            }
            if (button is Toggle)
            {
                Toggle toggle = button as Toggle;
                Toggle.ToggleEvent onClick = toggle.onValueChanged;
                Toggle.ToggleEvent onClickNew = new Toggle.ToggleEvent();
                onClickNew.AddListener(v =>
                {
                    // Undoes the user's change, putting the toggle back to ToggleValue before any
                    // handler runs. Handlers still receive the new value v.
                    toggle.isOn = toggleValue;

                    EventSystemExtensions eventSystem = EventSystemExtensions.i;
                    if (eventSystem != null)
                    {
                        if (!eventSystem.Locked() && eventSystem.Register(this))
                        {
                            if (Locked)
                            {
                                if (IgGUIManager.isInstantiated)
                                    IgGUIManager.i.PlaySoundClick(soundOnLock);
                            }
                            else
                            {
                                if (IgGUIManager.isInstantiated)
                                    IgGUIManager.i.PlaySoundClick(soundOnClick);
                                if (onClick != null)
                                    onClick.Invoke(v);
                                if (Clicked != null)
                                {
                                    Clicked();
                                }
                            }
                        }
                    }
                });
                toggle.onValueChanged = onClickNew;
            }
            // Read after the wiring, so Color starts from the inspector colour.
            if (image != null)
                _color = image.color;

            UpdateSprite();

        }

        /// <summary>
        /// Invokes the wrapped event, so the same lock and registration checks apply. It does
        /// nothing for selectables that are not Buttons.
        /// </summary>
        public void InvokeOnClick()
        {
            Button buttonButton = button as Button;
            if (buttonButton != null && buttonButton.onClick != null)
                buttonButton.onClick.Invoke();
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
            // Reading button forces Awake, and registration needs an event-system instance. Each
            // flag adds the button to its matching list.
            if (button != null && EventSystemExtensions.isInstantiated && isBackButton)
                EventSystemExtensions.i.RegisterBackButton(this);

            if (button != null && EventSystemExtensions.isInstantiated && isAutoSelectButon)
                EventSystemExtensions.i.RegisterAutoButton(this);
        }

        protected virtual void OnDisable()
        {
            // Mirrors OnEnable, then stops any Animator playback on the object.
            if (button != null && EventSystemExtensions.isInstantiated && isBackButton)
                EventSystemExtensions.i.UnRegisterBackButton(this);

            if (button != null && EventSystemExtensions.isInstantiated && isAutoSelectButon)
                EventSystemExtensions.i.UnRegisterAutoButton(this);

            Animator animator = gameObject.GetComponent<Animator>();
            if (animator != null)
                animator.StopPlayback();
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Explicit interface member that returns this component's game object.
        /// </summary>
        GameObject IHaveRegister.gameObject
        {
            get { return gameObject; }
        }

    }
}
