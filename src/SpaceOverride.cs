using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// A trigger volume that switches scene rendering into a named space while the player is inside. On
/// entry it hides tagged objects, overrides ambient light, tweens the camera's black color,
/// switches the camera to a skybox, and sets the dungeon's space. On exit it undoes each of these,
/// using the values captured in Awake.
/// </summary>
public class SpaceOverride : MonoBehaviour
{
	public string space = string.Empty;
	public GameObject[] hiddenObjects;
	public Color worldLightOverride;
	public Color blackColorOverride;
	public Material skyboxMaterial;
	
	protected Color _worldLight;
	protected Color _blackColor;
	protected Dungeon _dungeon;
	
	public void Awake()
	{
		// The ambient color and level black color captured here are the baselines that
		// OnTriggerExit restores.
		_dungeon = GameObject.FindObjectOfType<Dungeon>();
		_worldLight = RenderSettings.ambientSkyColor;
		_blackColor = _dungeon.GetLevelType().GetBlackColor();
		// The objects to hide come from the tag lookup, which replaces any list set on the
		// component.
		hiddenObjects = GameObject.FindGameObjectsWithTag("HideOnSpaceOverride");
	}
	
	public void OnTriggerEnter(Collider other)
	{
		// Only the player's own GameObject triggers the switch, and nothing happens while there is
		// no player.
		if (Globals.GetInstance().GetPlayer() != null && Globals.GetInstance().GetPlayer().gameObject == other.gameObject)
		{
			foreach (GameObject go in hiddenObjects)
			{
				go.SetActive(false);
			}
			RenderSettings.ambientSkyColor = worldLightOverride;
			_dungeon.SetSpace(this.space);
            Camera.main.clearFlags = CameraClearFlags.Skybox;
            RenderSettings.skybox = this.skyboxMaterial;
			
	        // An earlier tween on the camera is stopped so that entering and leaving quickly do
	        // not leave two fades running.
	        HOTween.Kill(Globals.GetInstance().GetMainCamera().camera.GetComponent<MainCamera>());
	        HOTween.To(Globals.GetInstance().GetMainCamera().camera.GetComponent<MainCamera>(), 1f, new TweenParms().Prop("blackColor", this.blackColorOverride));
		}
	}
	
	public void OnTriggerExit(Collider other)
	{
		if (Globals.GetInstance().GetPlayer() != null && Globals.GetInstance().GetPlayer().gameObject == other.gameObject)
		{
			foreach (GameObject go in hiddenObjects)
			{
				go.SetActive(true);
			}
			HOTween.Kill(Globals.GetInstance().GetMainCamera().camera.GetComponent<MainCamera>());
	        HOTween.To(Globals.GetInstance().GetMainCamera().camera.GetComponent<MainCamera>(), 1f, new TweenParms().Prop("blackColor", _blackColor));
			RenderSettings.ambientSkyColor = _worldLight;
			// Resetting the space to empty triggers the dungeon's space-changed handlers, such as
			// lights keyed to a space.
			_dungeon.SetSpace(string.Empty);
			
            // Clear flags and skybox go back to a solid color and no skybox, rather than to
            // whatever they were before entry.
            Camera.main.clearFlags = CameraClearFlags.SolidColor;
            RenderSettings.skybox = null;
		}
	}
}
