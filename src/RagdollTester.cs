using UnityEngine;

public class RagdollTester : MonoBehaviour
{
	public GameObject modelPrefab;
	// Use this for initialization
	void Start()
	{
		CharacterModel model = GetComponentInChildren<CharacterModel>();
		if ( modelPrefab != null ) {
			model.AddModel( modelPrefab );
		}
	}

	// Update is called once per frame
	void Update()
	{
		if ( Input.GetKeyDown( KeyCode.Space ) ) {
			// Requires a CharacterModel among the children, or this throws.
			CharacterModel model = GetComponentInChildren<CharacterModel>();
			model.Ragdoll();
		}
	}
}
