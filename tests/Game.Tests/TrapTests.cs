using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Traps and hazards in a started level: tripwire guns, triggered traps, damage volumes, chained
/// shocks and explosives. The player stands at the origin.
/// </summary>
public class TrapTests : GameTest
{
	[Fact]
	public void TinkeringWithATripwireGunDependsOnTheSkillAndADisarmedOneIsUnloaded()
	{
		Player player = StartLevel();
		CharacterAttribute tinker = player.GetAttribute(CharacterAttributeManager.GetInstance().GetAttributeIndex("TINKER"));
		BaseItem bullet = MakeItem("Bullet");
		bullet.stackCapacity = 3;
		// Both face away from the player, with nothing in their beams.
		WeaponTrap single = MakeTrap(new Vector3(4f, 1f, 4f), Quaternion.Euler(0f, 90f, 0f), MakeGun(false, 1, bullet));
		WeaponTrap gatling = MakeTrap(new Vector3(-4f, 1f, 4f), Quaternion.Euler(0f, -90f, 0f), MakeGun(true, 8, bullet));
		EngineHost.RunFrames(3);
		Weapon single_gun = single.GetComponentInChildren<Weapon>();
		Weapon gatling_gun = gatling.GetComponentInChildren<Weapon>();
		Assert.Equal(1, single_gun.currentAmmo);

		Assert.Equal("Tinker\nGun Trap", single.GetInteractText(player));
		single.OnInteract(player);
		Assert.Equal("Your Tinkerin' score is not high enough!", LastCombatMessage());
		EngineHost.RunFrames(2);
		Assert.Equal(1, single_gun.currentAmmo);

		// Enough to set it off: it fires its one shot and is spent.
		tinker.currentValue = 3f;
		Assert.Equal("Trigger\nGun Trap", single.GetInteractText(player));
		single.OnInteract(player);
		EngineHost.RunFrames(2);
		Assert.Equal(0, single_gun.currentAmmo);
		Assert.Equal("Unload\nGun Trap", single.GetInteractText(player));
		single.OnInteract(player);
		Assert.Equal("Gun Trap is empty!", LastCombatMessage());

		// Enough to disarm: it keeps its rounds, which are unloaded as far as the stack has room.
		tinker.currentValue = 6f;
		Assert.Equal("Disarm\nGun Trap", gatling.GetInteractText(player));
		gatling.OnInteract(player);
		EngineHost.RunFrames(2);
		Assert.Equal(8, gatling_gun.currentAmmo);
		gatling.OnInteract(player);
		Assert.Equal("Picked up 3 Bullet!", LastCombatMessage());
		Assert.Equal(3, player.GetInventory().GetItemCount(bullet));
		Assert.Equal(5, gatling_gun.currentAmmo);
	}

	[Fact]
	public void WalkingIntoATripwireFiresTheGunOnceAtTheOneWhoBrokeTheBeam()
	{
		Player player = StartLevel();
		int hp = player.currentHP;
		// At the height of the player's head, the one part of the placeholder model that can be hit.
		WeaponTrap trap = MakeTrap(new Vector3(0f, 1.6f, 6f), Quaternion.Euler(0f, 180f, 0f), MakeGun(false, 1, null));
		EngineHost.RunFrames(10);

		Assert.Equal(hp - 7, player.currentHP);
		Assert.Equal("Unload\nGun Trap", trap.GetInteractText(player));
		EngineHost.RunFrames(30);
		Assert.Equal(hp - 7, player.currentHP);
	}

	[Fact]
	public void ATrapSpringsOnceOnWhatEntersOnItsLayersAndGivesItsCondition()
	{
		Player player = StartLevel();
		GameObject prefab = new GameObject("Snared");
		prefab.SetActive(false);
		Condition snared = prefab.AddComponent<Condition>();
		snared.stackType = Condition.StackType.None;

		// A trap set for other layers doesn't spring.
		BaseTrap other = TrapVolume<BaseTrap>(player.transform.position, 1 << LayerMask.NameToLayer("Projectile"));
		other.condition = snared;
		BaseTrap bear_trap = TrapVolume<BaseTrap>(player.transform.position + new Vector3(0f, 0f, 4f), 1 << player.gameObject.layer);
		bear_trap.condition = snared;
		EngineHost.RunFrames(3);
		Assert.Null(player.GetCondition(snared));

		player.transform.position += new Vector3(0f, 0f, 4f);
		EngineHost.RunFrames(3);
		Condition caught = player.GetCondition(snared);
		Assert.NotNull(caught);

		// Sprung once: stepping out and back in gives nothing more.
		caught.Expire();
		player.ReapConditions();
		player.transform.position -= new Vector3(0f, 0f, 4f);
		EngineHost.RunFrames(3);
		player.transform.position += new Vector3(0f, 0f, 4f);
		EngineHost.RunFrames(3);
		Assert.Null(player.GetCondition(snared));
	}

	[Fact]
	public void ADamageVolumeHitsOncePerActivationOrOncePerEntry()
	{
		Player player = StartLevel();
		int hp = player.currentHP;
		DamageTrigger blades = TrapVolume<DamageTrigger>(player.transform.position, 0);
		blades.damageExpression = "5";
		blades.forceExpression = "0";
		EngineHost.RunFrames(10);
		Assert.Equal(hp - 5, player.currentHP);

		// Switched off and on, it starts a new activation.
		blades.gameObject.SetActive(false);
		blades.gameObject.SetActive(true);
		EngineHost.RunFrames(3);
		Assert.Equal(hp - 10, player.currentHP);

		// In one-hit mode, stepping out and in again deals nothing; otherwise each entry hits.
		player.transform.position += new Vector3(0f, 0f, 5f);
		EngineHost.RunFrames(2);
		player.transform.position -= new Vector3(0f, 0f, 5f);
		EngineHost.RunFrames(2);
		Assert.Equal(hp - 10, player.currentHP);
		blades.onlyOneHitPerActivation = false;
		player.transform.position += new Vector3(0f, 0f, 5f);
		EngineHost.RunFrames(2);
		player.transform.position -= new Vector3(0f, 0f, 5f);
		EngineHost.RunFrames(2);
		Assert.Equal(hp - 15, player.currentHP);

		// Characters without the required tags are spared.
		blades.gameObject.SetActive(false);
		DamageTrigger picky = TrapVolume<DamageTrigger>(player.transform.position, 0);
		picky.damageExpression = "5";
		picky.forceExpression = "0";
		picky.requiredTags = "is_enemy";
		EngineHost.RunFrames(3);
		Assert.Equal(hp - 15, player.currentHP);
	}

	[Fact]
	public void AShockJumpsToTheNearestTargetInSightUntilNoneIsLeft()
	{
		Player player = StartLevel();
		int hp = player.currentHP;
		Vector3 origin = player.transform.position;
		List<string> shocked = new List<string>();
		ElectricalTarget fuse_box = Target("Fuse Box", origin + new Vector3(2f, 0f, 3f), shocked);
		// Behind a wall from the player and everyone else.
		ElectricalTarget hidden = Target("Hidden", origin + new Vector3(-3f, 0f, 0f), shocked);
		BoxCollider wall = new GameObject("Wall").AddComponent<BoxCollider>();
		wall.transform.position = origin + new Vector3(-1.5f, 0f, 0f);
		wall.size = new Vector3(0.2f, 4f, 20f);
		EngineHost.RunFrame();

		ElectricalShock shock = ElectricalShock.CreateShock(origin + new Vector3(0f, 0f, 3f), 4f, 10f, null, null, string.Empty);
		EngineHost.RunFrames(60);

		// The fuse box is nearest the start; from there the player is within reach.
		Assert.Equal(new List<string> { "Fuse Box" }, shocked);
		Assert.Equal(hp - 10, player.currentHP);
		Assert.True(shock == null);
	}

	[Fact]
	public void AShotArmsAnExplosiveThatBlowsUpWhenItsFuseRunsOutAndHurtsThoseNearby()
	{
		Player player = StartLevel();
		int hp = player.currentHP;
		ExplosionClass blast = new GameObject("Blast").AddComponent<ExplosionClass>();
		Explosive barrel = MakeBarrel(player.transform.position + new Vector3(0f, 0f, 3f), blast, true);
		Explosive crate = MakeBarrel(player.transform.position + new Vector3(3f, 0f, 0f), blast, false);
		EngineHost.RunFrames(2);

		// A crate that isn't armed by shots stays.
		crate.OnShot(new WeaponHit());
		EngineHost.RunFrames(60);
		Assert.True(crate != null);
		Assert.Equal(hp, player.currentHP);

		barrel.OnShot(new WeaponHit());
		Assert.True(barrel.armEffect.activeSelf);
		EngineHost.RunFrames(20);
		Assert.True(barrel != null);
		EngineHost.RunFrames(30);
		Assert.True(barrel == null);
		Assert.Equal(hp - 12, player.currentHP);
	}

	// A gun prefab (under an inactive holder: not in play, as an asset) that fires a 7-damage
	// hit-scan shot.
	private Weapon MakeGun(bool automatic, int ammo_count, BaseItem ammo)
	{
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		GameObject gun_object = new GameObject("Gun");
		gun_object.transform.parent = holder.transform;
		WeaponClass weapon_class = new GameObject("Gun Class").AddComponent<WeaponClass>();
		weapon_class.damageExpressionPrefab = weapon_class.gameObject.AddComponent<ExpressionPrefab>();
		weapon_class.damageExpressionPrefab.expressionString = "[VALUE]";
		FireHitScan fire = gun_object.AddComponent<FireHitScan>();
		fire.weaponClass = weapon_class;
		fire.bulletRange = 20f;
		fire.damageExpression = "7";
		Weapon gun = gun_object.AddComponent<Weapon>();
		gun.itemName = "Gun";
		gun.automatic = automatic;
		gun.currentAmmo = ammo_count;
		gun.magazineSize = ammo_count;
		gun.ammo = ammo;
		return gun;
	}

	// A tripwire gun whose beam starts at its own position and looks along its forward axis.
	private WeaponTrap MakeTrap(Vector3 position, Quaternion rotation, Weapon gun)
	{
		GameObject trap_object = new GameObject("Trap");
		trap_object.SetActive(false);
		trap_object.transform.position = position;
		trap_object.transform.rotation = rotation;
		GameObject beam = new GameObject("Beam");
		beam.transform.SetParent(trap_object.transform, false);
		beam.AddComponent<LineRenderer>();
		GameObject origin = new GameObject("Shoot Origin");
		origin.transform.SetParent(trap_object.transform, false);
		WeaponTrap trap = trap_object.AddComponent<WeaponTrap>();
		trap.weapons = new List<Weapon> { gun };
		trap.shootOrigin = origin;
		trap.gunContainer = trap_object;
		trap_object.SetActive(true);
		return trap;
	}

	// A trigger box of 2 units around a point.
	private T TrapVolume<T>(Vector3 position, int layers) where T : MonoBehaviour
	{
		GameObject volume = new GameObject(typeof(T).Name);
		volume.SetActive(false);
		volume.transform.position = position;
		volume.layer = LayerMask.NameToLayer("Trigger");
		BoxCollider box = volume.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(2f, 2f, 2f);
		T trap = volume.AddComponent<T>();
		if (trap is BaseTrap)
		{
			(trap as BaseTrap).triggeringLayers = layers;
		}
		volume.SetActive(true);
		return trap;
	}

	private ElectricalTarget Target(string name, Vector3 position, List<string> shocked)
	{
		GameObject target_object = new GameObject(name);
		target_object.transform.position = position;
		target_object.layer = LayerMask.NameToLayer("Entity");
		target_object.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
		ElectricalTarget target = target_object.AddComponent<ElectricalTarget>();
		target.onShock += delegate(ShockData data)
		{
			shocked.Add(name);
			return true;
		};
		return target;
	}

	// An explosive with a half-second fuse and a 12-damage blast of radius 5.
	private Explosive MakeBarrel(Vector3 position, ExplosionClass blast, bool arm_on_shot)
	{
		GameObject barrel_object = new GameObject("Barrel");
		barrel_object.SetActive(false);
		barrel_object.transform.position = position;
		barrel_object.layer = LayerMask.NameToLayer("Entity");
		barrel_object.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
		GameObject spark = new GameObject("Spark");
		spark.transform.SetParent(barrel_object.transform, false);
		Explosive explosive = barrel_object.AddComponent<Explosive>();
		explosive.armEffect = spark;
		explosive.explosionClass = blast;
		explosive.fuse = 0.5f;
		explosive.armOnShot = arm_on_shot;
		explosive.damageExpression = "12";
		explosive.radiusExpression = "5";
		barrel_object.SetActive(true);
		return explosive;
	}
}
