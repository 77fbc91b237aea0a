/*
 * Pooled hit effect. It plays its child particle systems and one random sound at a random pitch at
 * its position. Once no particles remain and no bursts can still fire, it hands itself to the pool
 * manager. Start runs Initialize on first creation; on reuse, OnPooledInstantiate clears and
 * rewinds the particles and runs it again. Precache loads the audio data of the sound list and of
 * child AudioSource clips ahead of use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HitImpact : MonoBehaviour, IPoolable {
    private ParticleSystem[] _particleSystems;
    public float maxPitch = 1f;
    public float minPitch = 1f;
    public List<AudioClip> sounds;

    public virtual void Precache() {
        foreach (AudioClip clip in this.sounds) {
            clip.LoadAudioData();
        }
        foreach (AudioSource source in base.GetComponentsInChildren<AudioSource>()) {
            if (source.clip != null) {
                source.clip.LoadAudioData();
            }
        }
    }

    public void OnPooledInstantiate(PooledObject poolable_object) {
        foreach (ParticleSystem system in this._particleSystems) {
            system.Clear();
            // Clearing and rewinding removes particles left over from the previous use.
            system.time = 0f;
        }
        this.Initialize();
    }

    public void RegisterPoolable(PooledObject poolable_object) {
    }

    public void Initialize() {
        this._particleSystems = base.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem system in this._particleSystems) {
            system.Play();
            ParticleSystem.EmissionModule emission = system.emission;
            // Continuous emission is set to zero, so the systems only emit their bursts.
            emission.rate = new ParticleSystem.MinMaxCurve(0f);
        }
        if ((this.sounds != null) && (this.sounds.Count > 0)) {
            // The int overload of Random.Range excludes the upper bound, so every index is valid.
            // Pitch is picked between minPitch and maxPitch, and with both at their default of 1
            // it stays 1.
            AudioClip clip = this.sounds[UnityEngine.Random.Range(0, this.sounds.Count)];
            GameSound sound = GameSound.PlaySound(clip);
            if (sound != null) {
                sound.GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(this.minPitch, this.maxPitch);
                sound.transform.position = base.transform.position;
            }
        }
    }

    public void Start() {
        this.Initialize();
    }

    public void Update() {
        // Returns early while any system still has particles or can still fire bursts. Null
        // systems are skipped, and only when every system passes is the object handed to the pool
        // manager.
        foreach (ParticleSystem system in this._particleSystems) {
            if (system == null) {
                continue;
            }
            if (system.particleCount > 0) {
                return;
            }
            ParticleSystem.EmissionModule emission = system.emission;
            if (emission.enabled && system.IsAlive() && (emission.burstCount > 0)) {
                return;
            }
        }
        PoolManager.GetInstance().DestroyOrPool(base.gameObject);
    }
}
