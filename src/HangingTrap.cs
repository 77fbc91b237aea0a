/*
 * Draws a rope through the ropeNodes joints every frame, setting one line-renderer vertex per node
 * at its world position in list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HangingTrap : MonoBehaviour {
    public List<Joint> ropeNodes;

    public LineRenderer _lineRenderer;

    public void Awake() {
        this._lineRenderer = base.gameObject.GetComponent<LineRenderer>();
    }

    private void LateUpdate() {
        // The vertex count is reset each frame, so nodes added to or removed from the list show up
        // on the next frame.
        this._lineRenderer.SetVertexCount(this.ropeNodes.Count);
        for (int i = 0; i < this.ropeNodes.Count; i++) {
            this._lineRenderer.SetPosition(i, this.ropeNodes[i].transform.position);
        }
    }
}
