/*
 * At start, moves this object under the enclosing character's model. It goes to the child named
 * attachmentTarget when that child is found, and to the model root otherwise.
 */
using UnityEngine;

public class CharacterAttachment : MonoBehaviour {
    public string attachmentTarget = string.Empty;

    private void Start() {
        BaseCharacter character = GetComponentInParent<BaseCharacter>();
        if (character != null) {
            bool found_node = false;
            Transform position = null;
            if (!string.IsNullOrEmpty(attachmentTarget)) {
                position = Util.FindChildByName(attachmentTarget, character.characterModel.transform);
                if (position != null) {
                    found_node = true;
                }
            }
            if (position == null) {
                position = character.characterModel.gameObject.transform;
            }
            // The world position is saved before reparenting. When no named node was found, the
            // object stays where it was placed instead of wherever InitializeTransform leaves it.
            Vector3 pos = transform.position;
            transform.parent = position;
            Util.InitializeTransform(gameObject);
            if (!found_node) {
                transform.position = pos;
            }
        }
    }
}
