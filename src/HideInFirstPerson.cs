/*
 * Holds a character field and an empty Start; nothing here runs any behaviour.
 */
using UnityEngine;

public class HideInFirstPerson : MonoBehaviour {
    protected BaseCharacter _character;

    public void Start() {
    }
}
