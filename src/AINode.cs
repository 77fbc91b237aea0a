/*
 * Marks a scene point carrying a free-form tag string, and draws editor gizmos only while the game
 * is not playing.
 */
using UnityEngine;

public class AINode : MonoBehaviour
{
    public string nodeTag;

    public void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            Gizmos.color = Color.grey;
            Gizmos.DrawSphere(transform.position, 0.5f);

            // The yellow line runs one unit along the node's local forward axis, so it shows which
            // way the node faces.
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(transform.position, transform.position + transform.rotation * Vector3.forward);
        }
    }
}
