/*
 * Keeps one persistent input object that turns keyboard keys, Unity axes and an XInput gamepad
 * into named buttons and axes, which other code polls by name. Each Update reads the devices once
 * and stores the results. It writes a signed hold counter into every KeyBinding and a value into
 * every AxisBinding. It also flips joystickActive when the other device class produces input, then
 * fires inputChangeCallback so listeners can refresh their prompts. GetButton, GetButtonDown,
 * GetButtonUp and GetAxisRaw only read those stored values, and LateUpdate passes input to the
 * frontmost registered GameInputReceiver root. Keyboard bindings can be saved to and loaded from a
 * string dictionary, and can be rebound through a popup coroutine that waits for a key captured in
 * OnGUI.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

public class GameInput : MonoBehaviour
{
    /// <summary>
    /// Serialized configuration for one digital button; its runtime state lives in holdTime, which
    /// Update rewrites every frame.
    /// </summary>
    [System.Serializable]
    public class KeyBinding
    {
        /// <summary>
        /// Key in _bindingLookup and the token matched as [buttonName] by GetControlText;
        /// lowercased with spaces turned into underscores, it also forms the saved dictionary key.
        /// </summary>
        public string buttonName;
        public KeyCode keyboardButton;
        public KeyCode joystickButton;
        /// <summary>
        /// Optional joystick axis that also presses this button; a trailing + or - chooses which
        /// direction counts, and GetAxisName parses it.
        /// </summary>
        public string axisName;
        /// <summary>
        /// Signed frame counter: 1 on the press frame, 2, 3 and so on while held, -1 on the frame
        /// of release, and 0 when idle.
        /// </summary>
        public int holdTime;
        public bool notRebindable; // Used to prevent modification of specific keys in the inputs screen
        /// <summary>
        /// Once set, GetAxisName returns the cached _axisName, so later edits to axisName are not
        /// parsed again.
        /// </summary>
        protected bool _processedAxisName;
        protected string _axisName = string.Empty;
        /// <summary>
        /// Overwritten by the first GetAxisName call, so any serialized value is replaced by what
        /// the axisName suffix implies.
        /// </summary>
        public AxisButtonMode buttonMode;

        /// <summary>
        /// Example: "Axis 7-" gives "Axis 7" with buttonMode Negative, and "Axis 7" with no suffix
        /// gives itself with mode None, which CheckAxisButton treats as never pressed; a null or
        /// empty axisName is returned as it is, with mode None.
        /// </summary>
        public string GetAxisName()
        {
            if (_processedAxisName == false)
            {
                _axisName = axisName;
                buttonMode = AxisButtonMode.None;

                if (string.IsNullOrEmpty(_axisName) == false)
                {
                    // Only the last character is examined and at most one character is stripped,
                    // so "Axis 2++" keeps one plus in the name.
                    if (_axisName[_axisName.Length - 1] == '+')
                    {
                        _axisName = _axisName.Remove(_axisName.Length - 1);
                        buttonMode = AxisButtonMode.Positive;
                    }
                    else if (_axisName[_axisName.Length - 1] == '-')
                    {
                        _axisName = _axisName.Remove(_axisName.Length - 1);
                        buttonMode = AxisButtonMode.Negative;
                    }
                }

                _processedAxisName = true;
            }

            return _axisName;
        }
    }

    /// <summary>
    /// The direction an axis must be pushed before CheckAxisButton reports the button as held.
    /// </summary>
    public enum AxisButtonMode
    {
        None,
        Positive,
        Negative
    }

    /// <summary>
    /// One named analog input. Update overwrites value every frame with 0, the keyboard axis
    /// reading, plus or minus 1 from the key pair, or a rescaled joystick value.
    /// </summary>
    [System.Serializable]
    public class AxisBinding
    {
        public string axisName;
        public KeyCode positiveKey;
        public KeyCode negativeKey;
        /// <summary>
        /// When this is non-empty, Update reads this Unity input axis and does not check
        /// positiveKey or negativeKey.
        /// </summary>
        public string keyboardAxis;
        public string joystickAxis;
        /// <summary>
        /// Flips the sign of the joystick reading before the dead-zone test and the rescale.
        /// </summary>
        public bool invertJoystick;
        public float value;
        public bool notRebindable; // Used to prevent modification of specific keys in the inputs screen
        /// <summary>
        /// GetDeadZone uses this only while no XInput pad is connected.
        /// </summary>
        public float joystickDeadZone = 0.25f;
    }

    /// <summary>
    /// A queued rumble: curve is sampled at age divided by duration (0 to 1) and scaled by
    /// multiplier, and Update drops the entry once age reaches duration.
    /// </summary>
    [System.Serializable]
    public class GamepadVibration
    {
        public bool highFrequency;
        public AnimationCurve curve;
        public float duration;

        /// <summary>
        /// Runtime-only, so the templates edited in the inspector keep age 0; Vibrate always queues
        /// a fresh instance.
        /// </summary>
        [System.NonSerialized]
        public float age;

        [System.NonSerialized]
        public float multiplier;
    }

    /// <summary>
    /// Set by GetInstance; any other GameInput removes itself in Start.
    /// </summary>
    protected static GameInput _instance;
    /// <summary>
    /// The device class the game currently shows prompts for: false after Initialize, and changed
    /// only by Update when the other class produces input.
    /// </summary>
    public bool joystickActive;
    public float scrollTime = 0.15f;
    public List<KeyBinding> bindings;
    public List<AxisBinding> axisBindings;
    /// <summary>
    /// Built by Initialize from bindings; a later entry with a duplicate buttonName replaces an
    /// earlier one.
    /// </summary>
    protected Dictionary<string, KeyBinding> _bindingLookup;
    protected Dictionary<string, AxisBinding> _axisLookup;
    public JoystickDefinition joystickDefinition;
    /// <summary>
    /// Receivers competing for focus; UpdateInputFocus sorts them and the last one wins.
    /// </summary>
    protected List<GameInputReceiver> _inputFocusRoots;
    protected GameInputReceiver _focusedInputReceiver;
    /// <summary>
    /// The frame on which focus last changed; button queries and LateUpdate dispatch are suppressed
    /// for that one frame.
    /// </summary>
    protected int _focusedFrame;
    public delegate void Callback();
    /// <summary>
    /// Multicast delegate fired by OnInputChange, both on a device switch and after bindings are
    /// loaded.
    /// </summary>
    public Callback inputChangeCallback;

    // Gamepad
    public List<GamepadVibration> vibrations;
    /// <summary>
    /// The first connected XInput slot found by CheckXInput; every later read and vibration call
    /// uses it.
    /// </summary>
    public XInputDotNetPure.PlayerIndex playerIndex;
    /// <summary>
    /// Snapshot refreshed once per Update by UpdateXInput; GetJoystickAxis and GetJoystickButton
    /// read it, so all reads within a frame agree.
    /// </summary>
    public XInputDotNetPure.GamePadState inputState;
    public bool connectedXInput;
    /// <summary>
    /// Set when a full scan finds no pad. Nothing in this class clears it, so from then on
    /// ShouldIgnoreGamepad returns true and XInput is never polled again.
    /// </summary>
    public bool xInputFailed;
    /// <summary>
    /// Recomputed in each Update from KeyBindings only; axes never set it.
    /// </summary>
    protected bool _anyKeyHeld; // If a joystick button or a key is held
    /// <summary>
    /// Totals rebuilt each Update from the queued vibrations and sent by UpdateXInput; the sums are
    /// not clamped.
    /// </summary>
    public float lowFrequencyVibration;
    public float highFrequencyVibration;
    /// <summary>
    /// The last key or mouse button seen by OnGUI; the rebind coroutines reset it to None and then
    /// wait for it to change.
    /// </summary>
    protected KeyCode _anyKeyCode;

    public GameInputReceiver GetFocusedInputReceiver()
    {
        return _focusedInputReceiver;
    }

    /// <summary>
    /// If GetInstance already found or created a different GameInput, this duplicate's whole
    /// GameObject is destroyed at once.
    /// </summary>
    public void Start()
    {
        if (GetInstance() != this)
        {
            DestroyImmediate(gameObject);
            return;
        }
    }

    /// <summary>
    /// Returns 0 while an XInput pad is connected, so Update's rescale (|raw| - 0) / (1 - 0) leaves
    /// values unchanged and any nonzero reading counts as input.
    /// </summary>
    public float GetDeadZone(AxisBinding axis_binding)
    {
        if (connectedXInput)
            return 0f;

        return axis_binding.joystickDeadZone;
    }

    /// <summary>
    /// Finds a scene instance or instantiates the "Game Input" resource prefab, and calls
    /// Initialize only on that first lookup. It returns null while Globals.isQuitting is set, which
    /// is why IsJoystick and the callback methods check that flag before calling it.
    /// </summary>
    public static GameInput GetInstance()
    {
        // Don't instantiate when Unity thinks we're quitting; this is bad
        if (Globals.isQuitting == true)
        {
            Debug.LogError("Instantiating this when we ought not to!");
            return null;
        }

        // Find or create prefab instance
        if (_instance == null)
        {
            _instance = FindObjectOfType<GameInput>();

            if (_instance == null)
                _instance = (Instantiate(Resources.Load("Game Input")) as GameObject).GetComponent<GameInput>();

            // Initialize runs here, not in Awake, so the name lookups and the focus list exist
            // only after the first GetInstance call.
            _instance.Initialize();
        }

        return _instance;
    }

    /// <summary>
    /// Rebuilds both name lookups from the serialized lists and starts an empty focus-root list;
    /// calling it again discards every registered root.
    /// </summary>
    public void Initialize()
    {
        _inputFocusRoots = new List<GameInputReceiver>();

        Debug.Log("Initializing Game Input.");

        // Keeps the bindings, focus roots and device state across scene loads.
        DontDestroyOnLoad(gameObject);

        // Only bind the keyboard on game start up 
        joystickActive = false;

        _bindingLookup = new Dictionary<string, KeyBinding>();
        _axisLookup = new Dictionary<string, AxisBinding>();

        foreach (KeyBinding binding in bindings)
            _bindingLookup[binding.buttonName] = binding;

        foreach (AxisBinding binding in axisBindings)
            _axisLookup[binding.axisName] = binding;
    }

    // Check if any of the joysticks are actually connected
    public void CheckXInput()
    {
        // Scanning stops for good once a pad is found or a scan has failed; after that this
        // returns at once.
        if (xInputFailed == true)
            return;

        if (connectedXInput == false && xInputFailed == false)
        {
            try
            {
                // Checks XInput's four player slots in order and keeps the first connected one;
                // for example, a pad only in slot 2 sets playerIndex to (PlayerIndex)2.
                for (int n = 0; n < 4; ++n)
                {
                    XInputDotNetPure.PlayerIndex testPlayerIndex = (XInputDotNetPure.PlayerIndex)n;
                    XInputDotNetPure.GamePadState state = XInputDotNetPure.GamePad.GetState(testPlayerIndex);
                    if (state.IsConnected)
                    {
                        playerIndex = testPlayerIndex;
                        connectedXInput = true;
                        Debug.Log("Detected XInput device.");
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // On an exception both flags stay false, so xInputFailed is not set and the next
                // call scans again.
                Debug.Log(e.Message);
                connectedXInput = false;
                return;
            }
            
            // Marking failure here turns off all gamepad handling through ShouldIgnoreGamepad.
            if (connectedXInput == false)
                xInputFailed = true;
        }
    }

    /// <summary>
    /// Vibration is only sent while the gamepad is the active device; otherwise the motors are set
    /// to zero. The connection flag drops
    /// when the pad disappears, which lets CheckXInput search again.
    /// </summary>
    public void UpdateXInput()
    {
        // Makes no XInput calls after a failed scan.
        if (xInputFailed == true)
            return;

        if (connectedXInput == true)
        {
            inputState = XInputDotNetPure.GamePad.GetState(playerIndex);

            if (IsJoystick())
                XInputDotNetPure.GamePad.SetVibration(playerIndex, lowFrequencyVibration, highFrequencyVibration);
            else
                XInputDotNetPure.GamePad.SetVibration(playerIndex, 0f, 0f);

            if (inputState.IsConnected == false)
                connectedXInput = false;
        }
    }

    /// <summary>
    /// Lets an axis hold a digital button. With axisName "Axis 2+", the button is held while
    /// GetJoystickAxis("Axis 2") exceeds 0.15, and readings from -0.15 to 0.15 never count.
    /// GetAxisName must run first, because it is what sets buttonMode.
    /// </summary>
    public bool CheckAxisButton(KeyBinding binding)
    {
        string axis_name = binding.GetAxisName();

        if (binding.buttonMode == AxisButtonMode.None)
            return false;

        if (binding.buttonMode == AxisButtonMode.Positive)
            return (GetJoystickAxis(axis_name) > 0.15f);
        else if (binding.buttonMode == AxisButtonMode.Negative)
            return (GetJoystickAxis(axis_name) < -0.15f);

        return false;
    }

    /// <summary>
    /// Copies the template's settings into a new entry, so the template's own age is never
    /// advanced.
    /// </summary>
    public void Vibrate(GamepadVibration template, float multiplier = 1f)
    {
        Vibrate(template.highFrequency, template.curve, template.duration, multiplier);
    }

    public void Vibrate(bool high_frequency, AnimationCurve animation_curve, float duration, float multiplier = 1f)
    {
        // A zero duration is dropped here, so Update never divides age by zero.
        if (duration == 0f)
            return;

        GamepadVibration vibration = new GamepadVibration();
        vibration.highFrequency = high_frequency;
        vibration.curve = animation_curve;
        vibration.duration = duration;
        vibration.multiplier = multiplier;
        // Entries stack: Update adds every active entry into the motor totals.
        vibrations.Add(vibration);
    }

    /// <summary>
    /// Maps Unity joystick axis names onto the XInput snapshot: Axis 1 and 2 are the left stick, 4
    /// and 5 the right stick, 6 and 7 the d-pad, and 9 and 10 the triggers. Unknown names, a
    /// non-XInput device or a disabled gamepad all give 0.
    /// </summary>
    public float GetJoystickAxis(string axis_name)
    {
        if (ShouldIgnoreGamepad())
            return 0f;

        if (connectedXInput)
        {
            if (axis_name == "Axis 1")
                return inputState.ThumbSticks.Left.X;
            if (axis_name == "Axis 2")
                return -inputState.ThumbSticks.Left.Y;
            if (axis_name == "Axis 4")
                return inputState.ThumbSticks.Right.X;
            if (axis_name == "Axis 5")
                return -inputState.ThumbSticks.Right.Y;

            // The d-pad gives -1, 1 or 0; Left beats Right and Up beats Down when both are
            // pressed.
            if (axis_name == "Axis 6")
            {
                if (inputState.DPad.Left == XInputDotNetPure.ButtonState.Pressed)
                    return -1f;
                else if (inputState.DPad.Right == XInputDotNetPure.ButtonState.Pressed)
                    return 1f;
            }
            else if (axis_name == "Axis 7")
            {
                if (inputState.DPad.Up == XInputDotNetPure.ButtonState.Pressed)
                    return 1f;
                else if (inputState.DPad.Down == XInputDotNetPure.ButtonState.Pressed)
                    return -1f;
            }

            if (axis_name == "Axis 9")
                return inputState.Triggers.Left;
            if (axis_name == "Axis 10")
                return inputState.Triggers.Right;
        }

        return 0f;
    }

    /// <summary>
    /// With XInput connected, only Joystick1Button0 to Joystick1Button9 map to pad buttons and
    /// every other code reads false. Without XInput it falls back to Unity's Input.GetKey, which
    /// also accepts keyboard codes.
    /// </summary>
    public bool GetJoystickButton(KeyCode button)
    {
        if (connectedXInput)
        {
            // A, B, X, Y, LB, RB, Back, Start, L3, and R3
            if (button == KeyCode.Joystick1Button0)
                return (inputState.Buttons.A == XInputDotNetPure.ButtonState.Pressed);
            if (button == KeyCode.Joystick1Button1)
                return (inputState.Buttons.B == XInputDotNetPure.ButtonState.Pressed);
            if (button == KeyCode.Joystick1Button2)
                return (inputState.Buttons.X == XInputDotNetPure.ButtonState.Pressed);
            if (button == KeyCode.Joystick1Button3)
                return (inputState.Buttons.Y == XInputDotNetPure.ButtonState.Pressed);
            if (button == KeyCode.Joystick1Button4)
                return (inputState.Buttons.LeftShoulder == XInputDotNetPure.ButtonState.Pressed);
            if (button == KeyCode.Joystick1Button5)
                return (inputState.Buttons.RightShoulder == XInputDotNetPure.ButtonState.Pressed);
            if (button == KeyCode.Joystick1Button6)
                return (inputState.Buttons.Back == XInputDotNetPure.ButtonState.Pressed);
            if (button == KeyCode.Joystick1Button7)
                return (inputState.Buttons.Start == XInputDotNetPure.ButtonState.Pressed);
            if (button == KeyCode.Joystick1Button8)
                return (inputState.Buttons.LeftStick == XInputDotNetPure.ButtonState.Pressed);
            if (button == KeyCode.Joystick1Button9)
                return (inputState.Buttons.RightStick == XInputDotNetPure.ButtonState.Pressed);
            return false;
        }
        else
            return Input.GetKey(button);
    }

    // WARNING: This simulates Input.GetKeyDown!
    public bool GetKeyDown(KeyCode button)
    {
        // If something else has input focus, then it gets to consume all input on the frame it gains focus so we don't
        // have other stuff riding on that first button press
        if (ShouldIgnoreFrameInput() == true)
            return false;

        // Unlike GetButtonDown, this reads Unity directly by KeyCode and skips the bindings, but
        // it still honors the frame on which focus changed.
        return Input.GetKeyDown(button);
    }

    /// <summary>
    /// In gamepad mode this uses _anyKeyHeld from the last Update, which covers bound keys and pad
    /// buttons only. In keyboard mode it uses Unity's anyKey, which also counts unbound keys and
    /// mouse buttons.
    /// </summary>
    public bool IsAnyKeyHeld()
    {
        if (joystickActive)
            return _anyKeyHeld;
        return Input.anyKey;
    }

    /// <summary>
    /// The order of steps matters. Vibration totals are built before UpdateXInput sends them, and
    /// the pad snapshot is refreshed before axes and buttons read it. Axes run before buttons, so
    /// keyboard_pressed and joystick_pressed carry over from one loop to the next. Once one device
    /// class reports input, later bindings in the same frame skip the other class, and the keyboard
    /// is checked first.
    /// </summary>
    public void Update()
    {
        _anyKeyHeld = false;
        bool keyboard_pressed = false;
        bool joystick_pressed = false;
        bool any_key = true;

        lowFrequencyVibration = 0f;
        highFrequencyVibration = 0f;

        // Ignore keyboard input completely
        bool ignore_keyboard = false;
        // While a UI element is selected in the EventSystem, KeyBindings see no input, so their
        // counters fall to release or idle; axes are still read.
        if (EventSystem.current.currentSelectedGameObject != null)
            ignore_keyboard = true;

        // Handle joystick vibration
        for (int n = 0; n < vibrations.Count; n++)
        {
            GamepadVibration vibration = vibrations[n];
            vibration.age += RealTime.deltaTime;

            // Removing the entry and stepping n back keeps the next entry from being skipped.
            if (vibration.age >= vibration.duration)
            {
                vibrations.RemoveAt(n);
                n--;
                continue;
            }

            if (vibration.highFrequency)
                highFrequencyVibration += vibration.curve.Evaluate(vibration.age / vibration.duration) * vibration.multiplier;
            else
                lowFrequencyVibration += vibration.curve.Evaluate(vibration.age / vibration.duration) * vibration.multiplier;
        }

        if (ShouldIgnoreGamepad() == false && xInputFailed == false)
            UpdateXInput();

        for (int n = 0; n < axisBindings.Count; ++n)
        {
            AxisBinding binding = axisBindings[n];
            float value = 0f;

            // The keyboard is read only if no earlier axis this frame took joystick input.
            if (joystick_pressed == false)
            {
                if (string.IsNullOrEmpty(binding.keyboardAxis) == false)
                {
                    float raw = Input.GetAxisRaw(binding.keyboardAxis);

                    if (raw != 0f)
                    {
                        keyboard_pressed = true;
                        value = raw;
                    }
                }
                else if (binding.positiveKey != KeyCode.None || binding.negativeKey != KeyCode.None)
                {
                    value = 0f;

                    // Holding both keys cancels to 0 and does not count as keyboard input.
                    if (Input.GetKey(binding.positiveKey) && Input.GetKey(binding.negativeKey))
                    {
                        value = 0f;
                    }
                    else if (Input.GetKey(binding.positiveKey))
                    {
                        keyboard_pressed = true;
                        value = 1f;
                    }
                    else if (Input.GetKey(binding.negativeKey))
                    {
                        keyboard_pressed = true;
                        value = -1f;
                    }
                }
            }

            // The joystick is read only if no keyboard input has been seen so far this frame,
            // including by earlier axes.
            if (ShouldIgnoreGamepad() == false && keyboard_pressed == false)
            {
                if (binding.joystickAxis != string.Empty)
                {
                    float raw = GetJoystickAxis(binding.joystickAxis);

                    if (binding.invertJoystick)
                        raw *= -1;

                    if (raw < -GetDeadZone(binding) || raw > GetDeadZone(binding))
                    {
                        joystick_pressed = true;
                        // Rescales the part beyond the dead zone to the range 0 to 1 and keeps the
                        // sign. With dead zone 0.25, raw -0.625 gives (0.625 - 0.25) / 0.75 = 0.5,
                        // so the result is -0.5.
                        raw = (Mathf.Abs(raw) - GetDeadZone(binding)) / (1f - GetDeadZone(binding)) * Mathf.Sign(raw);
                        value = raw;
                    }
                }
            }

            // Written every frame, so an axis with no input drops back to 0.
            binding.value = value;
        }

        for (int n = 0; n < bindings.Count; ++n)
        {
            KeyBinding binding = bindings[n];
            any_key = false;

            if (ignore_keyboard == false)
            {
                if (joystick_pressed == false)
                {
                    if (Input.GetKey(binding.keyboardButton))
                    {
                        keyboard_pressed = true;
                        any_key = true;
                    }
                }

                if (ShouldIgnoreGamepad() == false && keyboard_pressed == false)
                {
                    if (GetJoystickButton(binding.joystickButton) ||
                        CheckAxisButton(binding))
                    {
                        any_key = true;
                        joystick_pressed = true;
                    }
                }
            }

            // Trace for a press lasting two frames: 0 when idle, then 1 (GetButtonDown), 2, then
            // -1 on the first frame up (GetButtonUp), then 0.
            if (any_key == true)
            {
                _anyKeyHeld = true;

                // A -1 left over from a release is raised to 0 before counting, so a quick
                // re-press still starts at 1.
                if (binding.holdTime < 0)
                    binding.holdTime = 0;
                binding.holdTime++;
            }
            else
            {
                if (binding.holdTime > 0)
                    binding.holdTime = -1;
                else
                    binding.holdTime = 0;
            }
        }

        // Keyboard input wins when both classes were seen. Switching to the pad also needs
        // CheckXInput to find a connected pad, so buttons from a non-XInput joystick alone never
        // switch modes.
        if (keyboard_pressed == true)
        {
            if (joystickActive == true)
            {
                joystickActive = false;
                OnInputChange();
            }
        }
        else if (joystick_pressed == true)
        {
            CheckXInput();

            if (connectedXInput == true && joystickActive == false)
            {
                joystickActive = true;
                OnInputChange();
            }
        }
    }

    // Reset input state when we end up switching around
    public void OnInputChange()
    {
        // Clearing holdTime to 0 rather than -1 means no GetButtonUp fires across the switch; a
        // button still held reads as a fresh press (1) on the next frame.
        foreach (AxisBinding binding in axisBindings)
            binding.value = 0f;
        foreach (KeyBinding binding in bindings)
            binding.holdTime = 0;

        if (inputChangeCallback != null)
            inputChangeCallback();
    }

    // In LateUpdate; this has it's own special update order or some business
    public void LateUpdate()
    {
        // Check for input focus. Ignore this if the frame we're marked as ignoring input
        if (ShouldIgnoreFrameInput() == true)
            return;

        // Dispatch goes only to the frontmost root, which passes input down its own focus chain
        // through DoHandleInput.
        if (_focusedInputReceiver != null)
            _focusedInputReceiver.DoHandleInput();
    }

    // Disable all gamepad support
    public bool ShouldIgnoreGamepad()
    {
        // debug override
        if (Globals.GetInstance().disableGamepad == true)
            return true;

        // No controller connected
        if (xInputFailed == true)
            return true;

        return false;
    }

    /// <summary>
    /// Orders receivers by their position in the scene hierarchy, so after Sort the last one is the
    /// frontmost. It builds each receiver's path from root to leaf and compares sibling indices
    /// depth by depth until they differ. Example: if A is under child 0 of a shared parent and B is
    /// under child 2, A sorts first and B gets focus.
    /// </summary>
    public int SortInputFocusReceivers(GameInputReceiver a, GameInputReceiver b)
    {
        Transform t;

        // Build path
        Transform path_a = null;
        List<Transform> _path_a = new List<Transform>();

        Transform path_b = null;
        List<Transform> _path_b = new List<Transform>();

        t = a.transform;
        while (t != null)
        {
            _path_a.Insert(0, t);
            t = t.parent;
        }

        t = b.transform;
        while (t != null)
        {
            _path_b.Insert(0, t);
            t = t.parent;
        }

        int idx_a;
        int idx_b;
        int v = 0;

        // Crawl down each hierarchy and compare indices of shared nodes
        while (_path_a.Count > 0 && _path_b.Count > 0)
        {
            path_a = _path_a[0];
            path_b = _path_b[0];

            idx_a = path_a.GetSiblingIndex();
            idx_b = path_b.GetSiblingIndex();

            // If super has tabbed root, they get the highest sibling index
            if (path_a == Globals.GetInstance().transform)
                idx_a = int.MaxValue;

            // int.MaxValue means any path through the Globals object sorts after every sibling at
            // that depth.
            if (path_b == Globals.GetInstance().transform)
                idx_b = int.MaxValue;

            v = idx_a.CompareTo(idx_b);

            if (v != 0)
                return v;

            _path_a.RemoveAt(0);
            _path_b.RemoveAt(0);
        }

        // One tree went longer than the other; shorter goes last
        if (_path_a.Count == 0)
            return 1;

        // Example: if a is the parent of b, a's path runs out first and 1 is returned, so the
        // ancestor sorts after its descendant and takes focus.
        return -1;
    }

    /// <summary>
    /// Picks the last root after sorting. On a change, it calls DoLoseFocus on the old receiver,
    /// marks this frame as ignored, then calls DoReceiveFocus on the new one; each call cascades
    /// down that receiver's own focus chain.
    /// </summary>
    public void UpdateInputFocus()
    {
        GameInputReceiver target = null;

        // Invalidate rogue receivers
        for (int n = 0; n < _inputFocusRoots.Count; ++n)
        {
            // Unity's overloaded == also matches destroyed objects, so roots destroyed without
            // being unregistered are dropped here before sorting reads their transforms.
            if (_inputFocusRoots[n] == null)
            {
                _inputFocusRoots.RemoveAt(n);
                n--;
            }
        }

        // Ask all focus roots who has input
        _inputFocusRoots.Sort(SortInputFocusReceivers);

        // With no roots left, target stays null and focus is cleared.
        if (_inputFocusRoots.Count > 0)
            target = _inputFocusRoots[_inputFocusRoots.Count - 1];

        // No change means no callbacks and no ignored frame.
        if (_focusedInputReceiver == target)
            return;

        // Remove focus from original recipient (or revert to Main Controller?)
        if (_focusedInputReceiver != null)
            _focusedInputReceiver.DoLoseFocus();

        _focusedInputReceiver = target;
        // Set before DoReceiveFocus, so any button query made inside that callback already sees
        // this frame as ignored.
        IgnoreFrameInputs();

        if (_focusedInputReceiver != null)
            _focusedInputReceiver.DoReceiveFocus();
    }

    /// <summary>
    /// Focus is always re-evaluated, even when target was never registered.
    /// </summary>
    public void UnregisterInputFocusRoot(GameInputReceiver target)
    {
        if (target != null)
            _inputFocusRoots.Remove(target);

        UpdateInputFocus();
    }

    /// <summary>
    /// Adding the same receiver twice has no effect; focus is re-evaluated either way.
    /// </summary>
    public void RegisterInputFocusRoot(GameInputReceiver target)
    {
        if (target != null && _inputFocusRoots.Contains(target) == false)
            _inputFocusRoots.Add(target);

        UpdateInputFocus();
    }

    // Queries
    public bool ShouldIgnoreFrameInput()
    {
        // True only during the single frame stored by IgnoreFrameInputs.
        return (_focusedFrame == Time.frameCount);
    }

    public void IgnoreFrameInputs()
    {
        // Also called by GameInputReceiver.SetInputFocus when focus changes inside a receiver
        // chain.
        _focusedFrame = Time.frameCount;
    }

    /** Returns true the frame the button is pressed. *Ignores input when Focused and the current frame is when the focus changes.* */
    public bool GetButtonDown(string button)
    {
        if (ShouldIgnoreFrameInput() == true)
            return false;

        // 1 is only the first held frame; later frames count upward.
        return (_GetButtonTime(button) == 1);
    }

    /** Returns true the frame the button is released. */
    public bool GetButtonUp(string button)
    {
        if (ShouldIgnoreFrameInput() == true)
            return false;

        // -1 exists only on the frame right after the last held frame.
        return (_GetButtonTime(button) == -1);
    }

    /** Returns true every frame the button is down. */
    public bool GetButton(string button)
    {
        if (ShouldIgnoreFrameInput() == true)
            return false;

        // True on every held frame, including the press frame.
        return (_GetButtonTime(button) > 0);
    }

    /// <summary>
    /// Checks the binding for the device class now in use: pad mode accepts a joystickButton or a
    /// non-empty axisName, and keyboard mode needs a keyboardButton. Unknown names give false.
    /// </summary>
    public bool HasBinding(string button)
    {
        if (GetBinding(button) == null)
            return false;

        if (IsJoystick())
        {
            if (GetBinding(button).joystickButton != KeyCode.None)
                return true;
            if (GetBinding(button).axisName != string.Empty)
                return true;
        }
        else
        {
            if (GetBinding(button).keyboardButton != KeyCode.None)
                return true;
        }

        return false;
    }

    public KeyBinding GetBinding(string button)
    {
        KeyBinding binding = null;
        if (_bindingLookup.TryGetValue(button, out binding) == true)
            return binding;
        else
            return null;
    }

    public AxisBinding GetAxisBinding(string axis)
    {
        AxisBinding binding = null;
        if (_axisLookup.TryGetValue(axis, out binding) == true)
            return binding;
        else
            return null;
    }

    /// <summary>
    /// An unknown name reads as 0, so all three button queries return false for it.
    /// </summary>
    protected int _GetButtonTime(string button)
    {
        KeyBinding binding = GetBinding(button);

        if (binding != null)
            return binding.holdTime;

        return 0;
    }

    /// <summary>
    /// Returns the value stored by the last Update; an unknown name gives 0.
    /// </summary>
    public float GetAxisRaw(string axis)
    {
        AxisBinding binding = GetAxisBinding(axis);

        if (binding != null)
            return binding.value;

        return 0;
    }

    /// <summary>
    /// May create the instance through GetInstance if none exists yet.
    /// </summary>
    public static bool IsJoystick()
    {
        // Do not let this be called if Unity is quitting, this is DANGEROUS!
        if (Globals.isQuitting)
            return false;

        return GetInstance().joystickActive;
    }

    /** Registers a method to fire each time we swap from keyboard to gamepad or gamepad to keyboard. */
    public static void RegisterInputChangeCallback(Callback callback)
    {
        // Do not let this be called if Unity is quitting, this is DANGEROUS!
        if (Globals.isQuitting)
            return;

        // Delegate combination keeps duplicates, so registering the same method twice makes it run
        // twice per switch.
        GetInstance().inputChangeCallback += callback;

        // Fire the new callback once, so that whoever's there can update their icons
        if (callback != null)
            callback();
    }

    /** Unregisters a callback registered with RegisterInputChangeCallback. Call when your object is destroyed / removed from the world. */
    public static void UnregisterInputChangeCallback(Callback callback)
    {
        // Do not let this be called if Unity is quitting, this is DANGEROUS!
        if (Globals.isQuitting)
            return;

        GetInstance().inputChangeCallback -= callback;
    }

    /// <summary>
    /// In keyboard mode this returns the key's name; in pad mode it returns quad markup built from
    /// joystickDefinition's lowercased icon, with the button checked before the axis. Unbound or
    /// unknown entries give an empty string.
    /// </summary>
    public string GetIcon(string button)
    {
        KeyBinding binding = GetBinding(button);
        if (binding == null)
            return string.Empty;

        if (!IsJoystick())
        {
            if (binding.keyboardButton == KeyCode.None)
                return string.Empty;

            return KeyNameUtil.GetKeyName(binding.keyboardButton);
        }
        else
        {
            if (binding.joystickButton != KeyCode.None)
            {
                JoystickButtonDefinition jbd = joystickDefinition.GetButton(binding.joystickButton);
                if (jbd != null)
                    return "<quad class=\"" + jbd.icon.ToLower() + "\"/>";
                else
                    return string.Empty;
            }
            else if (binding.axisName != string.Empty)
            {
                JoystickButtonDefinition jbd = joystickDefinition.GetButton(binding.axisName);
                if (jbd != null)
                    return "<quad class=\"" + jbd.icon.ToLower() + "\"/>";
            }
        }

        return string.Empty;
    }

    // Returns a _string_ for a specific key binding. If joysticks are on, then it returns the JOYSTICK'S nice name.
    //  otherwise it returns the keyboard key's name
    public string GetNiceName(string button)
    {
        KeyBinding binding = GetBinding(button);
        if (binding == null)
            return string.Empty;

        if (!IsJoystick())
        {
            return KeyNameUtil.GetKeyName(binding.keyboardButton);
        }
        else
        {
            if (binding.joystickButton != KeyCode.None)
            {
                JoystickButtonDefinition jbd = joystickDefinition.GetButton(binding.joystickButton);
                if (jbd != null)
                    return jbd.niceName;
                else
                    return string.Empty;
            }
            else
            {
                JoystickButtonDefinition jbd = joystickDefinition.GetButton(binding.axisName);
                if (jbd != null)
                    return jbd.niceName;
            }
        }

        return string.Empty;
    }

    // Changes all of our bindings based on properties read off of the dictionary
    public void LoadBindingDictionary(Dictionary<string, string> dictionary)
    {
        if (dictionary == null)
            return;
        
        foreach (KeyBinding key in bindings)
        {
            // Don't bother attempting rebinding this key in game
            if (key.notRebindable == true)
                continue;

            string dictionary_key_field = "key_" + GetDictionaryKeyName(key.buttonName);

            // Check the value of each key in the dictionary to reset the bindings
            if (dictionary.ContainsKey(dictionary_key_field))
            {
                try
                {
                    // Enum.Parse accepts KeyCode names and numeric strings, case-sensitively;
                    // anything else throws and the catch below keeps the old code.
                    KeyCode value = (KeyCode)Enum.Parse(typeof(KeyCode), dictionary[dictionary_key_field].Trim());

                    // In the editor, left control is remapped to left shift
                    if (value == KeyCode.LeftControl && Application.isEditor)
                        value = KeyCode.LeftShift;

                    key.keyboardButton = value;
                }
                catch (Exception)
                {
                    // Unparsable values are ignored
                }
            }
        }

        foreach (AxisBinding key in axisBindings)
        {
            // Don't bother attempting rebinding this key in game
            if (key.notRebindable == true)
                continue;

            string dictionary_key_field = "axis_" + GetDictionaryKeyName(key.axisName);

            // Check the value of each key in the dictionary to reset the bindings
            if (dictionary.ContainsKey(dictionary_key_field + "_positive"))
            {
                try
                {
                    KeyCode value = (KeyCode)Enum.Parse(typeof(KeyCode), dictionary[dictionary_key_field + "_positive"].Trim());
                    key.positiveKey = value;
                }
                catch (Exception)
                {
                    // Unparsable values are ignored
                }
            }

            if (dictionary.ContainsKey(dictionary_key_field + "_negative"))
            {
                try
                {
                    KeyCode value = (KeyCode)Enum.Parse(typeof(KeyCode), dictionary[dictionary_key_field + "_negative"].Trim());
                    key.negativeKey = value;
                }
                catch (Exception)
                {
                    // Unparsable values are ignored
                }
            }
        }

        OnInputChange();
    }

    // Writes all of our key bindings to a dictionary which you can then stuff into Prefs or whatev
    public Dictionary<string, string> GetBindingDictionary()
    {
        Dictionary<string, string> dictionary = new Dictionary<string, string>();

        foreach (KeyBinding key in bindings)
        {
            // Don't bother attempting rebinding this key in game
            if (key.notRebindable == true)
                continue;

            string dictionary_key_field =  "key_" + GetDictionaryKeyName(key.buttonName);

            // Write key binding value
            dictionary[dictionary_key_field] = key.keyboardButton.ToString();

            // Joystick buttons are not written
        }

        foreach (AxisBinding key in axisBindings)
        {
            // Don't bother attempting rebinding this key in game
            if (key.notRebindable == true)
                continue;

            string dictionary_key_field = "axis_" + GetDictionaryKeyName(key.axisName);

            dictionary[dictionary_key_field + "_positive"] = key.positiveKey.ToString();
            dictionary[dictionary_key_field + "_negative"] = key.negativeKey.ToString();

            // Joystick axes are not written
        }

        return dictionary;
    }

    public delegate void RebindCallback(KeyCode key);

    // Does magical ui things to rebind a key
    public void PromptRebindKey(KeyBinding binding, RebindCallback on_rebind)
    {
        StartCoroutine(_PromptRebindKey(binding, on_rebind));
    }

    public System.Collections.IEnumerator _PromptRebindKey(KeyBinding binding, RebindCallback on_rebind)
    {
        PopupManager popup = Globals.GetInstance().popup;

        popup.BeginPopup("Key Binding");
        popup.AddWidget<PopupLabel>(string.Empty).SetLabel("Press the button you wish to bind for");
        popup.AddWidget<PopupLabel>(string.Empty).SetLabel((binding.buttonName));
        popup.AddWidget<PopupSpacer>(string.Empty);
        popup.AddWidget<PopupLabel>(string.Empty).SetLabel("(Currently bound to: " + binding.keyboardButton.ToString() + ")");
        popup.AddWidget<PopupSpacer>(string.Empty);
        popup.AddWidget<PopupLabel>(string.Empty).SetLabel("Delete to clear. Escape to cancel");
        popup.EndPopup();

        // Reset before waiting, so a key pressed before the prompt appeared cannot answer it.
        _anyKeyCode = KeyCode.None;
        // Each yield waits one frame until OnGUI records a key or mouse press.
        while (_anyKeyCode == KeyCode.None)
            yield return 0;

        popup.ClosePopup();

        // Starts from the current binding, so Escape hands it back unchanged.
        KeyCode key_code = binding.keyboardButton;

        // Delete gives KeyCode.None and Escape keeps the current code; any other key or mouse
        // button captured by OnGUI becomes the new code.
        if (_anyKeyCode == KeyCode.Delete)
            key_code = KeyCode.None;
        else if (_anyKeyCode != KeyCode.Escape)
            key_code = _anyKeyCode;
        
        if (on_rebind != null)
            on_rebind(key_code);
    }

    // Does magical ui things to rebind an axis
    public void PromptRebindAxis(AxisBinding binding, bool positive, RebindCallback on_rebind)
    {
        StartCoroutine(_PromptRebindAxis(binding, positive, on_rebind));
    }

    /// <summary>
    /// Same flow as _PromptRebindKey for one side of the axis, except that function keys cannot be
    /// chosen.
    /// </summary>
    public System.Collections.IEnumerator _PromptRebindAxis(AxisBinding binding, bool positive, RebindCallback on_rebind)
    {
        PopupManager popup = Globals.GetInstance().popup;

        popup.BeginPopup("Key Binding");
        popup.AddWidget<PopupLabel>(string.Empty).SetLabel("Press the button you wish to bind for");
        popup.AddWidget<PopupLabel>(string.Empty).SetLabel((binding.axisName + (positive ? "+" : "-")));
        popup.AddWidget<PopupSpacer>(string.Empty);
        popup.AddWidget<PopupLabel>(string.Empty).SetLabel("(Currently bound to: " + (positive ? binding.positiveKey.ToString() : binding.negativeKey.ToString()) + ")");
        popup.AddWidget<PopupSpacer>(string.Empty);
        popup.AddWidget<PopupLabel>(string.Empty).SetLabel("Delete to clear. Escape to cancel");
        popup.EndPopup();

        _anyKeyCode = KeyCode.None;

        // Skip function keys
        while (_anyKeyCode == KeyCode.None || (_anyKeyCode >= KeyCode.F1 && _anyKeyCode <= KeyCode.F15))
            yield return 0;

        popup.ClosePopup();

        // Starts from the side being edited, so Escape returns positiveKey or negativeKey
        // unchanged.
        KeyCode key_code = positive ? binding.positiveKey : binding.negativeKey;

        if (_anyKeyCode == KeyCode.Delete)
            key_code = KeyCode.None;
        else if (_anyKeyCode != KeyCode.Escape)
            key_code = _anyKeyCode;

        if (on_rebind != null)
            on_rebind(key_code);
    }

    /// <summary>
    /// Records the latest key or mouse press for the rebind prompts; when several events arrive
    /// before a coroutine checks, the last one wins.
    /// </summary>
    public void OnGUI()
    {
        Event e = Event.current;

        if (e.type == EventType.KeyDown && e.isKey)
        {
            if (e.keyCode != KeyCode.None)
                _anyKeyCode = e.keyCode;
        }
        else if (e.type == EventType.MouseDown)
        {
            // Mouse buttons 0 to 5 map to KeyCode.Mouse0 onward, so button 1 gives Mouse1; higher
            // buttons are not recorded.
            for (int i = 0; i < 6; i++)
            {
                if (e.button == i)
                {
                    _anyKeyCode = KeyCode.Mouse0 + i;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Replaces each [buttonName] token with that binding's GetIcon output for the current device.
    /// Tokens with no matching binding stay as written, and bound names with no icon become empty.
    /// </summary>
    public string GetControlText(string text)
    {
        if (text.IndexOf("[") != -1)
        {
            for (int j = 0; j < GameInput.GetInstance().bindings.Count; ++j)
            {
                GameInput.KeyBinding keyBinding = GameInput.GetInstance().bindings[j];
                text = text.Replace("[" + keyBinding.buttonName + "]", GameInput.GetInstance().GetIcon(keyBinding.buttonName));
            }
        }
        return text;
    }

    // Turns a binding name into its dictionary key
    public string GetDictionaryKeyName(string key)
    {
        // Example: "Move Left" gives "move_left".
        return (key.ToLower()).Replace(" ", "_");
    }

    public void OnApplicationQuit()
    {
    }
}
