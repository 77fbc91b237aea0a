using UnityEngine;

public class ProjectileFaceVelocity : MonoBehaviour
{
    protected Rigidbody _body;

	// Use this for initialization
	public void Start()
    {
        this._body = GetComponent<Rigidbody>();
	}
	
	// Called every fixed framerate frame
	public void FixedUpdate()
    {
        // LookRotation needs a nonzero direction, so a body at rest keeps its last facing.
        if (this._body != null && this._body.velocity != Vector3.zero)
            this._body.transform.rotation = Quaternion.LookRotation(this._body.velocity, Vector3.up);
	}
}
