/*
 * Places a box with an AnimationInteractor in front of the player, lets one frame pass so the
 * player can target it, and presses E. The tests check that interacting plays the box's clip and
 * that a TutorialOnInteract on the box or a parent sets its key and takes the first press unless
 * passThrough is set. They also check that a TutorialOnSight sets its key as soon as the box is
 * targeted, without interacting.
 */
using UnityEngine;
using Xunit;

public class InteractionTests : GameTest
{
	[Fact]
	public void InteractOpensTheObjectInFrontOfThePlayer()
	{
		Player player = StartLevel();
		// The box goes two units along +z at a height of 1.7, and the following frame gives the
		// player's targeting the chance to find it before the check.
		AnimationInteractor box = AddInteractor("Box", new Vector3(0, 1.7f, 2));
		EngineHost.RunFrame();

		Assert.Same(box, player.GetInteractable());

		Press(KeyCode.E);

		Assert.True(box.animationTarget.IsPlaying("Open"));
		// The interactor is non-repeatable, so after one use it refuses further interaction.
		Assert.False(box.IsInteractable(player));
	}

	[Fact]
	public void TutorialOnInteractTakesTheFirstUseUnlessPassThrough()
	{
		StartLevel();
		AnimationInteractor box = AddInteractor("Box", new Vector3(0, 1.7f, 2));
		// The tutorial sits on a parent of the interactable.
		GameObject holder = new GameObject("Holder");
		box.transform.SetParent(holder.transform, true);
		TutorialOnInteract tutorial = holder.AddComponent<TutorialOnInteract>();
		tutorial.tutorialKey = "tutorial_boxes";
		EngineHost.RunFrame();

		Press(KeyCode.E);
		Assert.True(Globals.GetInstance().HasKey("tutorial_boxes"));
		// The first press only shows the tutorial, so the box's animation has not started.
		Assert.False(box.animationTarget.isPlaying);

		Press(KeyCode.E);
		Assert.True(box.animationTarget.IsPlaying("Open"));

		// With passThrough the first use shows the tutorial and still interacts.
		AnimationInteractor other = AddInteractor("Crate", new Vector3(0, 1.7f, -2));
		TutorialOnInteract through = other.gameObject.AddComponent<TutorialOnInteract>();
		through.tutorialKey = "tutorial_crates";
		through.passThrough = true;
		// The first box is hidden and the player turns to face -z, so the crate at (0, 1.7, -2)
		// becomes the target.
		box.gameObject.SetActive(false);
		Globals.GetInstance().GetPlayer().SetLookDirection(Quaternion.Euler(0, 180, 0));
		EngineHost.RunFrame();

		Press(KeyCode.E);
		Assert.True(Globals.GetInstance().HasKey("tutorial_crates"));
		Assert.True(other.animationTarget.IsPlaying("Open"));
	}

	[Fact]
	public void TutorialOnSightShowsWhenTheObjectIsTargeted()
	{
		StartLevel();
		AnimationInteractor box = AddInteractor("Box", new Vector3(0, 1.7f, 2));
		box.gameObject.AddComponent<TutorialOnSight>().tutorialKey = "tutorial_looking";
		Assert.False(Globals.GetInstance().HasKey("tutorial_looking"));

		// One frame of targeting sets the key, but looking alone never interacts.
		EngineHost.RunFrame();

		Assert.True(Globals.GetInstance().HasKey("tutorial_looking"));
		Assert.False(box.animationTarget.isPlaying);
	}

	/// <summary>
	/// A box on the Default layer with a non-repeatable AnimationInteractor and its 2 s clip "Open".
	/// </summary>
	private AnimationInteractor AddInteractor(string name, Vector3 position)
	{
		GameObject box = new GameObject(name);
		box.transform.position = position;
		box.AddComponent<BoxCollider>();
		AnimationClip clip = MakeAnimationClip("Open", 2f);
		Animation animation = box.AddComponent<Animation>();
		animation.animations = new AnimationClip[] { clip };
		AnimationInteractor interactor = box.AddComponent<AnimationInteractor>();
		interactor.animationTarget = animation;
		interactor.clip = clip;
		interactor.objectName = name;
		return interactor;
	}
}
