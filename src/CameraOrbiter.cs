/*
 * Circles the target at 30 degrees per second, staying 5 units behind it along this object's
 * facing. The distance shortens to the first obstruction on orbitLayerMask.
 */
using UnityEngine;

public class CameraOrbiter : MonoBehaviour {
    public GameObject target;
    protected LayerMask _layerMask;

    public void Start() {
        _layerMask = Globals.GetInstance().orbitLayerMask;
    }

    public void Update() {
        Vector3 vector3 = target.transform.position;
        // The position uses the rotation from before this frame's turn.
        Vector3 end = vector3 + transform.rotation * (-Vector3.forward * 5.0f);
        RaycastHit hinfo;
        if (Physics.Linecast(vector3, end, out hinfo, _layerMask)) {
            end = hinfo.point;
        }
        transform.position = end;
        transform.Rotate(new Vector3(0, 30, 0) * Time.deltaTime);
    }
}
