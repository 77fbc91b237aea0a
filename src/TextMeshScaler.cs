using UnityEngine;

/// <summary>
/// Resizes text so that it is between zero and a certain size.
/// </summary>
[ExecuteInEditMode]
public class TextMeshScaler : MonoBehaviour
{
	
	public float width = 5f;
	
	protected Vector3 _defaultScale;
	protected TextMesh _textMesh;
	
	protected string _cachedText = string.Empty;	// Used to check dirty.
	
	
	public void OnDrawGizmosSelected()
	{
		Gizmos.DrawLine(transform.position + transform.right * width/2, transform.position - transform.right * width/2);
	}
	
	public void Awake ()
	{
		_defaultScale = transform.localScale;
		_textMesh = GetComponent<TextMesh>();
	}
	
	public void Update ()
	{
		if(_cachedText != _textMesh.text)
		{
			_cachedText = _textMesh.text;
			// Scale is reset first so the bounds are measured at the default size.
			transform.localScale = _defaultScale;
			if(GetComponent<MeshRenderer>().bounds.extents.x > width/2)
			{
				// Shrinks text that is too wide. For example, width 5 with extents.x 5 halves the
				// scale so the text spans 5 units.
				transform.localScale = _defaultScale * (width / 2) / GetComponent<MeshRenderer>().bounds.extents.x;
			}
		}
	}
}
