/*
 * Keeps its object inactive until its room activates. At Start it finds the room at its position,
 * or a Room parent, hides the object and registers a callback. If no room is found, the object
 * stays inactive.
 */
using UnityEngine;

public class DeactivateUntilRoomActivation : MonoBehaviour
{
    protected Room _room;

    public void Start()
    {
        _room = Globals.GetInstance().GetDungeon().GetRoomAtPosition(transform.position);

        if (_room == null)
        {
            _room = GetComponentInParent<Room>();
        }

        gameObject.SetActive(false);


        if (_room != null)
        {
            _room.AddRoomActivationCallback(OnRoomActivated);
        }
    }

    public void OnDestroy()
    {
        if (_room != null)
        {
            _room.RemoveRoomActivationCallback(OnRoomActivated);
        }
    }

    public void OnRoomActivated()
    {
        // Clearing _room first makes the OnDestroy caused by Destroy(this) skip unregistering.
        _room = null;
        if(gameObject != null)
        {
            gameObject.SetActive(true);
        }

        Destroy(this);
    }
}
