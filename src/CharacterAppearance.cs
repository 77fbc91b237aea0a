/*
 * Data-only component holding a character's voice, voice pitch, female flag, skin, eye, hair and
 * decal colors, and list of customizations.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterAppearance : MonoBehaviour {
    public VoiceSet voice;
    public float voicePitch = 1.0f;
    public bool female;
    public Color skinColor = Color.white;
    public Color eyeColor = Color.white;
    public Color hairColor = Color.white;
    public Color faceDecalColor = Color.white;
    public Color bodyDecalColor = Color.white;
    public List<CharacterCustomization> customizations;
}
