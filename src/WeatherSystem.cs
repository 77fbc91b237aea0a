/*
 * Fades one weather type in and out. Awake records each child particle system's original emission
 * rate, and Update derives strength from the global weather timers. When strength changes,
 * emission and sound volume are scaled, or switched off at zero. LateUpdate lerps sky lights,
 * ambient colour, fog and sky tint toward weatherColor by strength times its alpha, and scales
 * ambient intensity.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeatherSystem : MonoBehaviour {
	public Globals.WeatherType weatherType = Globals.WeatherType.WEATHER_CLEAR;

	/// <summary>
	/// Maps each particle system to its emission rate at Awake, so scaling starts from that rate.
	/// </summary>
	protected Dictionary<ParticleSystem, float> _particleSystems;

	protected AudioSource _sound;

	protected SkyLight _skyLight;

	protected float _baseAmbientIntensity;
	/// <summary>
	/// Starts at -1 so the first frame takes the current intensity as the base.
	/// </summary>
	protected float _appliedAmbientIntensity = -1.0f;


	protected float _strength;
	public float strength = 1.0f;

	public Color weatherColor;

	public void Awake() {
		_particleSystems = new Dictionary<ParticleSystem, float>();

		foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
			_particleSystems[ps] = ps.emissionRate;
		}

		_sound = GetComponentInChildren<AudioSource>();

		_skyLight = GameObject.FindObjectOfType<SkyLight>();

		UpdateStrength();
	}

	public void Update() {
		if (Globals.GetInstance().GetCurrentWeatherType() == this.weatherType) {
			if (Globals.GetInstance().GetWeatherTime() < 1800.0f) {
				// Fades over 1800 seconds: 900 seconds in gives strength 0.5, and 450 seconds
				// remaining gives 0.25.
				strength = (Globals.GetInstance().GetWeatherTime()/1800.0f);
			} else if (Globals.GetInstance().GetRemainingWeatherTime() < 1800.0f) {
				strength = (Globals.GetInstance().GetRemainingWeatherTime()/1800.0f);
			} else {
				strength = 1.0f;
			}
		} else {
			strength = 0.0f;
		}

		// Reapplies only on change, so emission and volume are not reset every frame.
		if (strength != _strength) {
			UpdateStrength();
		}
	}

	public void LateUpdate() {
		if (_skyLight != null) {
			if (_skyLight.dayLight != null) {
				// Starts from the light's current colour, so the blend acts on whatever colour it
				// has this frame.
				_skyLight.dayLight.color = Color.Lerp(_skyLight.dayLight.color, weatherColor, strength*weatherColor.a);
			}
			if (_skyLight.nightLight != null) {
				_skyLight.nightLight.color = Color.Lerp(_skyLight.nightLight.color, weatherColor, strength*weatherColor.a);
			}
			if (_skyLight.affectAmbientLight) {
				RenderSettings.ambientSkyColor = Color.Lerp(RenderSettings.ambientSkyColor, weatherColor, strength*weatherColor.a);
				// Scaled from the unweathered intensity each frame while ambient is affected.
				if (RenderSettings.ambientIntensity != _appliedAmbientIntensity) {
					// An intensity changed elsewhere becomes the new base. Example: base 1, alpha
					// 0.5, strength 1 applies 0.5.
					_baseAmbientIntensity = RenderSettings.ambientIntensity;
				}
				_appliedAmbientIntensity = _baseAmbientIntensity*Mathf.Lerp(1.0f, weatherColor.a, strength);
				RenderSettings.ambientIntensity = _appliedAmbientIntensity;
			}
			if (_skyLight.affectFog) {
				RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, weatherColor, strength*weatherColor.a);
			}
			if (_skyLight.skyMaterial != null) {
				_skyLight.skyMaterial.SetColor("_SkyTint", Color.Lerp(_skyLight.skyMaterial.GetColor("_SkyTint"), weatherColor, strength*weatherColor.a));
			}
		}
	}

	public void UpdateStrength() {
		_strength = strength;

		// Zero strength deactivates the particles and sound instead of scaling them.
		if (_strength == 0.0f) {
			foreach (ParticleSystem ps in _particleSystems.Keys) {
				ps.gameObject.SetActive(false);
			}

			if (_sound != null) {
				_sound.gameObject.SetActive(false);
			}
		} else {
			foreach (ParticleSystem ps in _particleSystems.Keys) {
				// Example: a recorded rate of 100 at strength 0.25 emits 25.
				ps.emissionRate = _particleSystems[ps]*_strength;
				ps.gameObject.SetActive(true);
			}

			if (_sound != null) {
				_sound.gameObject.SetActive(true);
				_sound.volume = _strength;
			}
		}
	}
}
