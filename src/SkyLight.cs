using UnityEngine;

/// <summary>
/// Drives a day and night cycle from the global time of day. It rotates the sun and moon lights and
/// switches them off below the horizon. Every frame it also sets light colors, ambient light, fog,
/// sky tint and sky sphere scrolling from gradients sampled at the fraction of the day that has
/// passed.
/// </summary>
public class SkyLight : MonoBehaviour
{
	public Light dayLight = null;
	public Light nightLight = null;
	public Gradient dayColor;
	public Gradient nightColor;
	public Gradient ambientColor;
	public Gradient fogColor;
	public Gradient skyColor;
	public Material skyMaterial;
	public Material skySphereMaterial;
	public AnimationCurve skySphereDayRatio;
	public bool affectAmbientLight = true;
	public bool affectFog = true;
	
	public void Update()
	{
		// Time of day in seconds is divided by 86400 and wrapped, giving a 0 to 1 day fraction.
		// For example, 64800 seconds becomes 0.75.
		float time = (float)(Globals.GetInstance().GetTimeOfDay()/86400.0)%1f;
		
		if (dayLight != null)
		{
			// The pitch runs from -90 at fraction 0 through 0 at 0.25 to 90 at 0.5, and the night
			// light points the opposite way.
			dayLight.transform.rotation = Quaternion.Euler(time*360-90, 0, 0);
			nightLight.transform.rotation = dayLight.transform.rotation*Quaternion.Euler(180, 0, 0);
			// Euler x reads above 180 when the light points upward, for example -90 reads as 270,
			// so a light below the horizon is switched off.
			if (dayLight.transform.localRotation.eulerAngles.x > 180)
				dayLight.enabled = false;
			else
				dayLight.enabled = true;
			if (nightLight.transform.localRotation.eulerAngles.x > 180)
				nightLight.enabled = false;
			else
				nightLight.enabled = true;
		}
		
		Color temp = nightColor.Evaluate(time);
		if (nightLight != null)
		{
			nightLight.color = temp;
			// Gradient alpha sets the strength: an alpha of 0.5 gives intensity 4.
			nightLight.intensity = temp.a*8;
		}
		
		temp = dayColor.Evaluate(time);
		if (dayLight != null)
		{
			dayLight.color = temp;
			dayLight.intensity = temp.a*8;
		}
			
		temp = ambientColor.Evaluate(time);
		if (affectAmbientLight)
			RenderSettings.ambientSkyColor = temp*(temp.a*8);
		temp = fogColor.Evaluate(time);
		if (affectFog)
			RenderSettings.fogColor = temp;
		temp = skyColor.Evaluate(time);
		if (skyMaterial != null)
		{
			skyMaterial.SetColor("_SkyTint", temp);
			// Alpha also controls atmosphere thickness, up to 5 at full alpha.
			skyMaterial.SetFloat("_AtmosphereThickness", temp.a*5);
		}
		if (skySphereMaterial != null)
		{
			// The vertical offset grows by 2 per day, so the sky sphere texture scrolls twice
			// across one full day.
			skySphereMaterial.mainTextureOffset = new Vector2(0, time*2);
			skySphereMaterial.SetFloat("_Ratio", skySphereDayRatio.Evaluate(time));
		}
	}
}
