/*
 * Makes a radio's model pulse with its audio: each frame the loudness of the AudioSource output is
 * measured and the model is scaled by it. It also subscribes UpdateMusic to the scene Dungeon's
 * onLevelStart event, binds again after a level load and unbinds on destroy.
 */
using UnityEngine;

public class InworldRadio : RadioSource
{
    protected Dungeon _dungeon;
    public GameObject model;
    protected float _frameVolume = 0f;
    protected float[] _samples;

    public void Start()
    {
        SetDungeon(GameObject.FindObjectOfType<Dungeon>());
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        SetDungeon(null);
    }

    /// <summary>
    /// Unsubscribes from the previous dungeon before subscribing to the new one, so no handler is
    /// left on an old dungeon; passing null only unbinds.
    /// </summary>
    public void SetDungeon(Dungeon dungeon)
    {
        if (_dungeon != null)
            _dungeon.onLevelStart -= UpdateMusic;

        _dungeon = dungeon;

        if (_dungeon != null)
            _dungeon.onLevelStart += UpdateMusic;
    }

    public override void OnLevelWasLoaded(int i)
    {
        base.OnLevelWasLoaded(i);
        SetDungeon(GameObject.FindObjectOfType<Dungeon>());
    }

    public void Update()
    {
        // Vector3.Lerp clamps volume to 0..1, so the scale stays between 1 and 1.25 even when the
        // two channel levels add up to more than 1.
        if (!Globals.GetInstance().GetWorldPaused())
            if (model != null)
                model.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 1.25f, volume);
    }

    protected float GetRMS(int channel)
    {
        GetComponent<AudioSource>().GetOutputData(_samples, channel);
        float sum = 0f;
        for (int i=0; i<_samples.Length; i++)
            sum += _samples[i] * _samples[i];

        // Root mean square of the 4096 output samples of one channel, e.g. samples all at 0.5 give
        // 0.5.
        return Mathf.Sqrt(sum / _samples.Length);
    }

    protected int _volumeFrame = -1;

    public float volume
    {
        get
        {
            // Cached per frame, so repeated reads in one frame share a single pair of
            // GetOutputData calls.
            if (_volumeFrame != Time.frameCount)
            {
                _volumeFrame = Time.frameCount;
                _frameVolume = GetRMS(0) + GetRMS(1);
            }
            return _frameVolume;
        }
    }


    public void Awake()
    {
        _samples = new float[4096];
    }
}
