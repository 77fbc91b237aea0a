using UnityEngine;

/// <summary>
/// A node in a focus chain. Each receiver can hand focus to one child, and the chain is walked for
/// input and focus events.
/// </summary>
public class GameInputReceiver : MonoBehaviour
{
    private GameInputReceiver _focusedInputReceiver;

    public GameInputReceiver GetFocusItem()
    {
        return _focusedInputReceiver;
    }

    // Distributes, then checks yourself for, input handling
    public bool DoHandleInput()
    {
        bool any_input = false;

        if (_focusedInputReceiver != null)
            any_input = _focusedInputReceiver.DoHandleInput();

        if (any_input == true)
            return true;

        return HandleInput();
    }

    // Use this to check for game input
    public virtual bool HandleInput()
    {
        return false;
    }

    // Assigns the focus, and not what you want to call from outside the object
    public void SetInputFocus(GameInputReceiver receiver)
    {
        if (_focusedInputReceiver != null)
            _focusedInputReceiver.DoLoseFocus();

        // Don't want to immediately hit this
        GameInput.GetInstance().IgnoreFrameInputs();
        _focusedInputReceiver = receiver;

        if (_focusedInputReceiver != null)
            _focusedInputReceiver.DoReceiveFocus();
    }

    // Cascaded input focus
    public void DoReceiveFocus()
    {
        OnReceiveFocus();
        if (_focusedInputReceiver != null)
            _focusedInputReceiver.DoReceiveFocus();
    }

    // Cascaded input focus
    public void DoLoseFocus()
    {
        if (_focusedInputReceiver != null)
            _focusedInputReceiver.DoLoseFocus();
        OnLoseFocus();
    }

    // Callback to something who has given this object input focus
    public virtual void OnReceiveFocus()
    {
    }

    // Callback to something who has given this object input focus
    public virtual void OnLoseFocus()
    {
    }

    public bool HasFocus()
    {
        return (_CheckFocus(this, GameInput.GetInstance().GetFocusedInputReceiver()));
    }

    /// <summary>
    /// Walks down the child chain from the global focus root. A receiver has focus only if it lies
    /// on that chain.
    /// </summary>
    protected bool _CheckFocus(GameInputReceiver target, GameInputReceiver current)
    {
        if (current == null)
            return false;

        if (target == null)
            return false;

        if (target == current)
            return true;

        if (current._focusedInputReceiver != null)
            return _CheckFocus(target, current._focusedInputReceiver);
        else
            return false;
    }
}
