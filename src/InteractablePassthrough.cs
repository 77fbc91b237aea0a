/*
 * Forwards every Interactable call to the Interactable component found on the target object, so
 * this object answers interactions on behalf of that one.
 */
using UnityEngine;

public class InteractablePassthrough : MonoBehaviour, Interactable
{
    public GameObject target;
    protected Interactable _interactable;

    public Interactable interactable
    {
        get
        {
            // Looked up on first use and then cached, so target must be set before the first call.
            if (_interactable == null)
                _interactable = target.GetComponent(typeof(Interactable)) as Interactable;
            return _interactable;
        }
    }

    public bool IsInteractable(Player player)
    {
        return interactable.IsInteractable(player);
    }

    public virtual string GetInteractText(Player player)
    {
        return interactable.GetInteractText(player);
    }

    public void OnInteract(Player player)
    {
        interactable.OnInteract(player);
    }

    public void OnTarget(Player player)
    {
        interactable.OnTarget(player);
    }
}
