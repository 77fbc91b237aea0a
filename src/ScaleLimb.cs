/*
 * Overrides the scale of one named limb on a character every frame after animation. The limb is
 * looked up first through the character, then by child name under its model.
 */
using UnityEngine;

/**
 * Attach to any Character to scale a limb.
 */ 
public class ScaleLimb : MonoBehaviour 
{
	public string limbName = string.Empty;
    public float scale = 1.0f;
    protected GameObject _limbGameObject;
    protected BaseCharacter _character;
	
	private void Start () 
    {
        this._character = this.GetComponent<BaseCharacter>();
        if (this._character == null)
        {
            // Without a BaseCharacter there is nothing to scale, so the component turns itself
            // off.
            this.enabled = false;
            return;
        }

        this._limbGameObject = this._character.GetCharacterLimb(this.limbName);
        if(this._limbGameObject == null)
        {
            Transform limbs = Util.FindChildByName(this.limbName, this._character.GetModel().transform);
            if(limbs != null)
            {
                this._limbGameObject = limbs.gameObject;
            }
        }
	}

    /// <summary>
    /// LateUpdate runs after animation, so this scale wins over animated values; culled or dead
    /// characters are left alone.
    /// </summary>
    public void LateUpdate()
    {
        if (this._character.IsCulled() == true)
        {
            return;
        }

        if (this._character.IsAlive() == false)
        {
            return;
        }

        this._limbGameObject.transform.localScale = Vector3.one * this.scale;
    }
}
