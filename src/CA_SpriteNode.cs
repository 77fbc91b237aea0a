/*
 * Assigns a sprite to the renderer and completes at once.
 */
using UnityEngine;

public class CA_SpriteNode : CutsceneAction
{
	public Sprite sprite;
	public SpriteRenderer spriteRenderer;

	public override void Activate()
	{
		spriteRenderer.sprite = sprite;
		Complete();
	}
}
