using UnityEngine;
using Xunit;

public class HoldThrowTests : GameTest
{
	/// <summary>
	/// Interacting with a holdable box puts it in the player's hands, one unit before the eyes and
	/// without physics; Attack throws it from the eyes along the view at the [THROW] speed, and
	/// Interact puts it down.
	/// </summary>
	[Fact]
	public void AHeldBoxIsCarriedAndThrownAtTheThrowSpeed()
	{
		Player player = StartLevel();

		GameObject box = new GameObject("Box");
		box.transform.position = new Vector3(3, 0.5f, 3);
		box.AddComponent<BoxCollider>();
		Rigidbody body = box.AddComponent<Rigidbody>();
		box.AddComponent<GameRigidbody>().bodyName = "Box";
		HoldableRigidbody holdable = box.AddComponent<HoldableRigidbody>();
		EngineHost.RunFrame();
		Assert.Equal("Hold\nBox", holdable.GetInteractText(player));

		holdable.OnInteract(player);
		EngineHost.RunFrame();
		Assert.Same(holdable, player.GetHeldRigidbody());
		Assert.False(holdable.IsInteractable(player));
		Assert.True(body.isKinematic);
		Assert.False(body.useGravity);
		Assert.Same(player.transform, box.transform.parent);
		Assert.Equal(player.eyes.transform.position + player.eyes.transform.forward, box.transform.position);

		EngineHost.SetKey(KeyCode.Mouse0, true);
		EngineHost.RunFrame();
		EngineHost.SetKey(KeyCode.Mouse0, false);

		Assert.Null(player.GetHeldRigidbody());
		Assert.Null(box.transform.parent);
		Assert.False(body.isKinematic);
		Assert.True(body.useGravity);
		Assert.True(holdable.IsInteractable(player));
		Assert.Equal(10f, body.velocity.magnitude, 3);
		Assert.Equal(player.eyes.transform.forward, body.velocity.normalized);

		// Interact while holding puts it down where it is, still.
		holdable.OnInteract(player);
		EngineHost.RunFrame();
		EngineHost.SetKey(KeyCode.E, true);
		EngineHost.RunFrame();
		EngineHost.SetKey(KeyCode.E, false);
		Assert.Null(player.GetHeldRigidbody());
		Assert.Null(box.transform.parent);
		Assert.Equal(Vector3.zero, body.velocity);
	}
}
