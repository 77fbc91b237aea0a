/*
 * Tests that build characters, attacks, conditions and state-machine templates in code, start the
 * level with StartLevel, advance the engine frame by frame through EngineHost, and then check what
 * the game did. Many tests use an inactive marker object that only an attack's last step switches
 * on, so the marker being active shows the whole attack ran. MakeAttack builds a two-step attack,
 * MakeEnemy gives it to an enemy in combat whose template waits in "Attacking", and StateOf reads
 * the running state name. Frame counts are sized against durations at sixty frames a second: sixty
 * frames are treated as one second.
 */
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

/// <summary>
/// Combat between characters built in code: special attacks, state machines, conditions and hits.
/// The level starts with the player and the camera at the origin, looking along +z; characters
/// that must think every frame are put in front of the camera.
/// </summary>
public class CharacterCombatTests : GameTest
{
	[Fact]
	public void EnemyRunsItsChosenAttackStepByStepAndTellsItsStateMachine()
	{
		StartLevel();
		// The marker starts inactive so that only the attack's Show step can switch it on.
		GameObject marker = new GameObject("Marker");
		marker.SetActive(false);
		Enemy enemy = MakeEnemy(marker);
		// Two frames let the new enemy run its first updates before its start position is taken.
		EngineHost.RunFrames(2);
		Vector3 start = enemy.transform.position;

		// The enemy's state machine picks the attack, then starts it.
		Assert.True(enemy.UseBestSpecialAttack());
		enemy.ExecuteSpecialAttack();
		// Ten frames are about a sixth of a second, well inside the half-second move, so the
		// attack must still be running and the marker still off.
		EngineHost.RunFrames(10);
		Assert.NotNull(enemy.GetSpecialAttack());
		Assert.False(marker.activeSelf);
		Assert.Equal("Attacking", StateOf(enemy));

		// Fifty frames in all are about 0.83 seconds, past the half-second move, so both steps
		// have run.
		EngineHost.RunFrames(40);
		Assert.Null(enemy.GetSpecialAttack());
		Assert.True(marker.activeSelf);
		Vector3 moved = enemy.transform.position - start;
		// Only ground-plane travel counts, so the enemy settling onto the floor can't pass the
		// distance check.
		moved.y = 0f;
		Assert.True(moved.magnitude > 1f, "moved " + moved);
		Assert.Equal("Recovering", StateOf(enemy));
	}

	[Fact]
	public void AChargeThatStopsOnTheWorldEndsAtTheWallItRunsInto()
	{
		StartLevel();
		GameObject marker = new GameObject("Marker");
		marker.SetActive(false);
		Enemy enemy = MakeEnemy(marker);
		// With a World stop and a three-second duration, only hitting the wall can end the move
		// inside the ninety frames run below.
		SA_Move charge = enemy.specialAttacks[0].GetComponentInChildren<SA_Move>();
		charge.stopCondition = SA_Move.StopCondition.World;
		charge.duration = 3f;
		// The enemy turns at 180 degrees a second, so a second lets it finish any turn before the charge.
		EngineHost.RunFrames(60);
		Vector3 start = enemy.transform.position;
		Vector3 ahead = enemy.GetLookDirection() * Vector3.forward;
		ahead.y = 0f;
		// Flattened and normalised, so a dot product with it gives metres travelled forward.
		ahead.Normalize();
		// The wall's centre is 3 ahead and it is 0.5 thick once rotated, so its near face is 2.75
		// from the start. The enemy's centre can get no closer than its controller radius, which
		// gives the upper bound below; the small extra is tolerance.
		BoxCollider wall = Wall("Wall", start + ahead * 3f);
		wall.size = new Vector3(6f, 4f, 0.5f);
		// LookRotation turns the box's thin z side to face along the charge.
		wall.transform.rotation = Quaternion.LookRotation(ahead);

		Assert.True(enemy.UseBestSpecialAttack());
		enemy.ExecuteSpecialAttack();
		// Ninety frames are 1.5 seconds, half the charge's duration, so an ended attack means the
		// wall stopped it.
		EngineHost.RunFrames(90);
		Assert.Null(enemy.GetSpecialAttack());
		Assert.True(marker.activeSelf);
		float travelled = Vector3.Dot(enemy.transform.position - start, ahead);
		Assert.InRange(travelled, 2f, 2.75f - enemy.GetComponent<CharacterController>().radius + 0.01f);
	}

	[Fact]
	public void AnEnemyInCombatSwitchesGraphsAndCarriesItsVariablesOver()
	{
		StartLevel();
		// Leaving combat below is expected to put the calm graph in Search rather than Wander, so
		// its second and third arguments are the event and the state it leads to.
		FsmTemplate calm = MakeTemplate("Wander", "On Lose Target", "Search");
		FsmFloat alertness = new FsmFloat();
		alertness.Name = "Alertness";
		calm.fsm.Variables.FloatVariables.Add(alertness);
		FsmString mood = new FsmString();
		mood.Name = "Mood";
		mood.Value = "calm";
		calm.fsm.Variables.StringVariables.Add(mood);
		FsmTemplate fight = MakeTemplate("Fight", "On Target Killed", "Gloat");
		FsmFloat fight_alertness = new FsmFloat();
		fight_alertness.Name = "Alertness";
		fight.fsm.Variables.FloatVariables.Add(fight_alertness);
		// Mood is an int here but a string in the calm graph, so the two share a name but not a
		// type.
		FsmInt fight_mood = new FsmInt();
		fight_mood.Name = "Mood";
		fight.fsm.Variables.IntVariables.Add(fight_mood);
		Enemy enemy = MakeCharacter<Enemy>("Guard", new Vector3(0f, 1f, 0f), character =>
		{
			character.defaultFSM = calm;
			character.combatFSM = fight;
		});
		EngineHost.RunFrames(2);
		// The value is set on the running graph, not on the template, so the checks at the end can
		// tell whether the templates were written to.
		Fsm fsm = enemy.GetComponentInChildren<PlayMakerFSM>().Fsm;
		((FsmFloat)fsm.Variables.GetVariable("Alertness")).Value = 0.7f;

		enemy.SetInCombat(true);
		// The graph is read again after each switch so the assertions see the one now running.
		fsm = enemy.GetComponentInChildren<PlayMakerFSM>().Fsm;
		Assert.Equal("Fight", fsm.ActiveStateName);
		Assert.Equal(0.7f, ((FsmFloat)fsm.Variables.GetVariable("Alertness")).Value);
		// A variable of another type in the new graph is left alone.
		Assert.Equal(0, ((FsmInt)fsm.Variables.GetVariable("Mood")).Value);

		enemy.SetInCombat(false);
		fsm = enemy.GetComponentInChildren<PlayMakerFSM>().Fsm;
		Assert.Equal("Search", fsm.ActiveStateName);
		Assert.Equal(0.7f, ((FsmFloat)fsm.Variables.GetVariable("Alertness")).Value);
		// The templates keep their own values.
		Assert.Equal(0f, alertness.Value);
		Assert.Equal(0f, fight_alertness.Value);
	}

	[Fact]
	public void AnUnarmedPlayerAttacksWithHisFirstAndSecondSpecialAttacks()
	{
		Player player = StartLevel();
		GameObject punched = new GameObject("Punched");
		GameObject kicked = new GameObject("Kicked");
		punched.SetActive(false);
		kicked.SetActive(false);
		// Registration order decides the button: the first attack goes to Mouse0 and the second to
		// Mouse1.
		player.RegisterSpecialAttack(MakeAttack("Punch", punched));
		player.RegisterSpecialAttack(MakeAttack("Kick", kicked));

		Press(KeyCode.Mouse0, 2);
		Assert.Same(player.specialAttacks[0], player.GetSpecialAttack());
		// A second press while it runs doesn't start it over.
		EngineHost.RunFrames(20);
		Press(KeyCode.Mouse0, 2);
		// Had the second press restarted the attack, its half-second move would still be running
		// ten frames later and GetSpecialAttack would not be null.
		EngineHost.RunFrames(10);
		Assert.True(punched.activeSelf);
		Assert.Null(player.GetSpecialAttack());

		Press(KeyCode.Mouse1, 2);
		Assert.Same(player.specialAttacks[1], player.GetSpecialAttack());
		EngineHost.RunFrames(40);
		Assert.True(kicked.activeSelf);
		Assert.Null(player.GetSpecialAttack());

		// Used again, the attack runs all its steps again.
		punched.SetActive(false);
		Press(KeyCode.Mouse0, 2);
		Assert.Same(player.specialAttacks[0], player.GetSpecialAttack());
		Assert.False(punched.activeSelf);
		EngineHost.RunFrames(40);
		Assert.True(punched.activeSelf);
	}

	[Fact]
	public void KnockbackCancelsACancelableAttackButStillAppliesItsSteps()
	{
		StartLevel();
		GameObject marker = new GameObject("Marker");
		marker.SetActive(false);
		Enemy enemy = MakeEnemy(marker);
		EngineHost.RunFrames(2);
		Assert.True(enemy.UseBestSpecialAttack());
		enemy.ExecuteSpecialAttack();
		// Five frames in, the attack is still in its move step.
		EngineHost.RunFrames(5);

		// The knockback ends the attack early, yet the marker is expected on: the remaining steps
		// are still applied when it is cancelled.
		enemy.ApplyForce(Vector3.back * 10f, null, null);
		Assert.Null(enemy.GetSpecialAttack());
		Assert.True(marker.activeSelf);
		Assert.Equal("Recovering", StateOf(enemy));
		// The attack can be chosen again.
		Assert.True(enemy.specialAttacks[0].CanUse(enemy));
	}

	[Fact]
	public void ConditionStepsStopAtTheFirstThatFails()
	{
		StartLevel();
		// The Brute is an Enemy and the bystander a plain BaseCharacter; only the Brute is
		// expected to pass the is_enemy tag check.
		Enemy enemy = MakeCharacter<Enemy>("Brute", new Vector3(0f, 1f, 4f));
		BaseCharacter bystander = MakeCharacter<BaseCharacter>("Bystander", new Vector3(3f, 1f, 4f));
		EngineHost.RunFrames(2);

		// Every second: only enemies burn, 5 damage.
		GameObject prefab = new GameObject("Burning");
		// The prefab is built inactive and switched on only once its timer and steps are attached.
		prefab.SetActive(false);
		Condition burning = prefab.AddComponent<Condition>();
		TimerConditionEvent timer = prefab.AddComponent<TimerConditionEvent>();
		timer.interval = 1f;
		timer.repeat = true;
		burning.primaryTimerCondition = timer;
		// The tag check is parented before the damage step, so on a character without the tag it
		// fails first and the burn never runs.
		RequireTagAction only_enemies = new GameObject("Only Enemies").AddComponent<RequireTagAction>();
		only_enemies.transform.parent = prefab.transform;
		only_enemies.requiredTags = "is_enemy";
		ModifyHealthAction burn = new GameObject("Burn").AddComponent<ModifyHealthAction>();
		burn.transform.parent = prefab.transform;
		burn.expression = "-5";
		burn.targetSelf = true;
		prefab.SetActive(true);

		int enemy_hp = enemy.currentHP;
		int bystander_hp = bystander.currentHP;
		Assert.NotNull(enemy.AddCondition(burning));
		Assert.NotNull(bystander.AddCondition(burning));
		// 150 frames are 2.5 seconds, so the one-second repeating timer fires at 1 and 2 seconds:
		// two burns of 5 make the 10 lost.
		EngineHost.RunFrames(150);
		Assert.Equal(enemy_hp - 10, enemy.currentHP);
		Assert.Equal(bystander_hp, bystander.currentHP);
	}

	[Fact]
	public void AConditionsFormulaReadsItsCharacterAndTakesDiceBoundsByMode()
	{
		StartLevel();
		Enemy enemy = MakeCharacter<Enemy>("Brute", new Vector3(0f, 1f, 0f));
		EngineHost.RunFrames(2);
		GameObject prefab = new GameObject("Cursed");
		prefab.SetActive(false);
		// The formula is evaluated against the condition AddCondition returns, which is how
		// [MAX_HP] reaches the Brute's own value.
		Condition cursed = enemy.AddCondition(prefab.AddComponent<Condition>());
		int max_hp = enemy.GetMaxHP();

		// [6] is taken at its lowest in Min mode and its highest in Max mode: 1 * 2 = 2 or 6 * 2 =
		// 12 on top of the maximum HP, and a Normal roll falls between the two.
		Assert.Equal(max_hp + 2f, BaseEntity.EvaluateParam("[6] * 2 + [MAX_HP]", cursed, null, ParamEvalMode.Min));
		Assert.Equal(max_hp + 12f, BaseEntity.EvaluateParam("[6] * 2 + [MAX_HP]", cursed, null, ParamEvalMode.Max));
		float rolled = BaseEntity.EvaluateParam("[6] * 2 + [MAX_HP]", cursed, null, ParamEvalMode.Normal);
		Assert.InRange(rolled, max_hp + 2f, max_hp + 12f);
	}

	[Fact]
	public void APlayersDeathIsToldByWhatKilledHim()
	{
		Player player = StartLevel();
		player.characterName = "Dale";
		Enemy ogre = MakeCharacter<Enemy>("Ogre", new Vector3(3f, 1f, 0f), character =>
		{
			character.characterName = "ogre";
			// Per the assertion below, the killer is named in the kill text as "an ogre", from
			// this lower-case name.
			character.randomlyGenerated = false;
		});
		EngineHost.RunFrames(2);
		WeaponClass club = new GameObject("Club").AddComponent<WeaponClass>();
		club.killStrings.Add("[KILLER] clubbed [VICTIM].");
		club.damageExpressionPrefab = club.gameObject.AddComponent<ExpressionPrefab>();
		club.damageExpressionPrefab.expressionString = "[VALUE]";

		// A damage of 1000 is taken to be well above the player's health, so the hit kills, and
		// the club's kill string fills [KILLER] from the ogre and [VICTIM] from the player.
		Weapon.ProcessHit(null, club, "1000", "0", Vector3.back, null, ogre, "", null, ogre, null, false, null, player);
		Assert.False(player.IsAlive());
		Assert.Equal("an ogre clubbed Dale.", player.killText);
	}

	[Fact]
	public void HitsLeaveAMannequinUnharmed()
	{
		StartLevel();
		Mannequin dummy = MakeCharacter<Mannequin>("Dummy", new Vector3(0f, 1f, 0f));
		Enemy enemy = MakeCharacter<Enemy>("Brute", new Vector3(5f, 1f, 0f));
		EngineHost.RunFrames(2);
		int dummy_hp = dummy.currentHP;
		int enemy_hp = enemy.currentHP;

		// A mannequin as target gives null back; the enemy, hit the same way, is returned and
		// loses exactly the 10 given.
		Assert.Null(Weapon.ProcessHit(null, null, "10", "5", Vector3.forward, null, enemy, "", null, null, null, false, null, dummy));
		Assert.Same(enemy, Weapon.ProcessHit(null, null, "10", "5", Vector3.forward, null, dummy, "", null, null, null, false, null, enemy));
		Assert.Equal(dummy_hp, dummy.currentHP);
		Assert.Equal(enemy_hp - 10, enemy.currentHP);
	}

	[Fact]
	public void HazardousFloorGivesItsConditionToWhoeverStandsOnIt()
	{
		StartLevel();
		GameObject prefab = new GameObject("Irradiated");
		prefab.SetActive(false);
		Condition irradiated = prefab.AddComponent<Condition>();
		irradiated.stackType = Condition.StackType.None;
		GameObject floor = new GameObject("Rad Floor");
		// The trigger box spans y 0 to 0.5 and x from -2 to 2, so the character at x 0 stands in
		// it and the one at x 10 is 8 beyond its edge.
		floor.transform.position = new Vector3(0f, 0.25f, 4f);
		BoxCollider box = floor.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(4f, 0.5f, 4f);
		floor.AddComponent<FloorTrigger>().condition = irradiated;

		Enemy inside = MakeCharacter<Enemy>("Inside", new Vector3(0f, 1f, 4f));
		Enemy outside = MakeCharacter<Enemy>("Outside", new Vector3(10f, 1f, 4f));
		EngineHost.RunFrames(5);
		Assert.True(inside.IsGrounded());
		Assert.NotNull(inside.GetCondition(irradiated));
		Assert.Null(outside.GetCondition(irradiated));

		// A disabled trigger gives nothing.
		floor.GetComponent<FloorTrigger>().enabled = false;
		// The condition is expired and reaped so it is gone; with the trigger disabled, nothing
		// may add it back in the next three frames.
		inside.GetCondition(irradiated).Expire();
		inside.ReapConditions();
		EngineHost.RunFrames(3);
		Assert.Null(inside.GetCondition(irradiated));
	}

	[Fact]
	public void EnemyWalksItsPathAndTellsItsStateMachineOnArrival()
	{
		StartLevel();
		Enemy enemy = MakeCharacter<Enemy>("Walker", new Vector3(0f, 1f, 4f), character =>
		{
			character.defaultFSM = MakeTemplate("Walking", "On Path Complete", "Arrived");
		});
		EngineHost.RunFrames(2);
		// The destination lies on the floor, so only ground-plane distance is compared at the end.
		Vector3 destination = new Vector3(6f, 0f, 7f);
		enemy.PathTo(destination);
		EngineHost.RunFrames(10);
		Assert.Equal("Walking", StateOf(enemy));

		// 250 frames in all, a little over four seconds, are given for the walk.
		EngineHost.RunFrames(240);
		Assert.Equal("Arrived", StateOf(enemy));
		Vector3 off = enemy.transform.position - destination;
		off.y = 0f;
		Assert.True(off.magnitude < 1f, "stopped at " + enemy.transform.position);
	}

	[Fact]
	public void APlayerHitKicksTheViewAndBlursAndRumblesUntilItWearsOff()
	{
		Player player = StartLevel();
		Animation view = player.viewEffect.GetComponent<Animation>();
		RadialBlur blur = Globals.GetInstance().GetMainCamera().radialBlur;
		GameInput.GamepadVibration rumble = new GameInput.GamepadVibration();
		rumble.curve = new AnimationCurve();
		// A flat curve at 1 for half a second makes the rumble's multiplier exactly 1 while it
		// lasts.
		rumble.curve.keys = new Keyframe[] { new Keyframe(0f, 1f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f) };
		rumble.duration = 0.5f;
		player.hitVibration = new GameObject("Hit Rumble").AddComponent<VibrationTemplate>();
		player.hitVibration.vibrations = new List<GameInput.GamepadVibration> { rumble };
		List<GameInput.GamepadVibration> shaking = GameInput.GetInstance().vibrations;

		Assert.True(player.ModifyHealth(-10f) < 0);
		Assert.Equal(1f, Assert.Single(shaking).multiplier);
		Assert.True(view.IsPlaying("Hurt"));
		Assert.Equal(2f, blur.blurStrength);
		// A weaker kick doesn't cut off the hurt kick while it plays.
		player.Land();
		Assert.True(view.IsPlaying("Hurt"));
		Assert.False(view.IsPlaying("Land"));

		// Sixty frames are a second, twice the rumble's half second, so by then the blur and the
		// rumble have both worn off and Land can play.
		EngineHost.RunFrames(60);
		Assert.Equal(0f, blur.blurStrength);
		Assert.Empty(shaking);
		player.Land();
		Assert.True(view.IsPlaying("Land"));
	}

	[Fact]
	public void AHitScanShotDrawsItsTracerAndMarksWhatItHitsByMaterial()
	{
		StartLevel();
		Enemy shooter = MakeCharacter<Enemy>("Shooter", new Vector3(0f, 1f, 0f));
		EngineHost.RunFrames(2);

		// Prefabs under an inactive holder, as assets are: not in play, but active when copied.
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		GameObject trail = MakeChild(prefabs, "Tracer");
		trail.AddComponent<LineRenderer>();
		ShotTrail trail_prefab = trail.AddComponent<ShotTrail>();
		GameObject hole = MakeChild(prefabs, "Bullet Hole");
		// A tenth of a second is six frames, so the ten-frame wait below outlasts the hole.
		hole.AddComponent<BulletHole>().lifeTime = 0.1f;
		GameObject sparks = MakeChild(prefabs, "Glass Sparks");
		WeaponClass weapon_class = MakeChild(prefabs, "Rifle Class").AddComponent<WeaponClass>();
		weapon_class.tracer = trail_prefab;
		weapon_class.bulletHole = hole;
		FireHitScan fire = MakeChild(prefabs, "Rifle Fire").AddComponent<FireHitScan>();
		fire.weaponClass = weapon_class;
		fire.bulletRange = 50f;
		fire.damageExpression = "10";
		fire.hitSounds.Add(new AudioClip());

		// Glass takes no decals and throws sparks.
		PhysicMaterial glass = new PhysicMaterial();
		MaterialDefinition glass_definition = new MaterialDefinition();
		glass_definition.material = glass;
		glass_definition.noDecals = true;
		glass_definition.hitImpact = sparks;
		Globals.GetInstance().materialDefinitions.Add(glass_definition);
		// The 1-unit box centred at x 5 has its near face at 4.5, where the shot along +x is
		// expected to end.
		BoxCollider window = Wall("Window", new Vector3(5f, 2f, 0f));
		window.sharedMaterial = glass;
		BoxCollider brick = Wall("Brick", new Vector3(0f, 2f, 5f));

		fire.Fire(shooter, Vector3.right);
		ShotTrail shot = Object.FindObjectOfType<ShotTrail>();
		Assert.Equal(4.5f, shot.End.x, 3);
		// Glass is marked noDecals, so the window gets no hole as a child, only the sparks at the
		// hit point.
		Assert.Equal(0, window.transform.childCount);
		GameObject spark = GameObject.Find("Glass Sparks(Clone)");
		Assert.Equal(4.5f, spark.transform.position.x, 3);

		EngineHost.RunFrames(10);
		Assert.False(shot.gameObject.activeSelf);
		fire.Fire(shooter, Vector3.forward);
		// The pooled tracer is drawn again, along the new shot.
		Assert.True(shot.gameObject.activeSelf);
		// The brick centred at z 5 has its near face at 4.5 too; the decal sits 0.01 in front of
		// it, at 4.49.
		Assert.Equal(4.5f, shot.End.z, 3);
		Transform decal = Assert.Single(brick.GetComponentsInChildren<Transform>(), t => t != brick.transform);
		Assert.Equal(4.49f, decal.position.z, 3);

		// The faded decal goes back to the pool; reused, it starts its life over.
		EngineHost.RunFrames(10);
		Assert.False(decal.gameObject.activeSelf);
		fire.Fire(shooter, Vector3.forward);
		Assert.Same(brick.transform, decal.parent);
		// Three frames are 0.05 seconds, under the hole's 0.1-second life, so a reused decal that
		// started its life over is still active.
		EngineHost.RunFrames(3);
		Assert.True(decal.gameObject.activeSelf);
	}

	[Fact]
	public void AShotAtAHumansMiddleHitsHisBody()
	{
		StartLevel();
		Enemy shooter = MakeCharacter<Enemy>("Shooter", new Vector3(0f, 1f, 0f));
		Enemy target = MakeHuman<Enemy>("Target", new Vector3(0f, 1f, 5f));
		EngineHost.RunFrames(2);
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		FireHitScan fire = MakeChild(prefabs, "Rifle Fire").AddComponent<FireHitScan>();
		fire.weaponClass = MakeChild(prefabs, "Rifle Class").AddComponent<WeaponClass>();
		fire.weaponClass.damageExpressionPrefab = fire.weaponClass.gameObject.AddComponent<ExpressionPrefab>();
		fire.weaponClass.damageExpressionPrefab.expressionString = "[VALUE]";
		fire.bulletRange = 50f;
		fire.damageExpression = "10";
		fire.hitSounds.Add(new AudioClip());

		// Aimed as an enemy aims at its target: at the middle of the target's controller.
		Vector3 middle = target.transform.position + target.GetController().center;
		fire.Fire(shooter, (middle - shooter.GetShootOrigin()).normalized);
		// The class's damage expression passes [VALUE] through unchanged, so the body hit costs
		// exactly the 10 fired.
		Assert.Equal(target.GetMaxHP() - 10, target.currentHP);
	}

	// The game's line tracer, with its end points in view.
	class ShotTrail : LineTracer
	{
		public Vector3 End { get { return _end; } }
	}

	static BoxCollider Wall(string name, Vector3 position)
	{
		BoxCollider wall = new GameObject(name).AddComponent<BoxCollider>();
		wall.transform.position = position;
		// One unit wide and deep, so each face lies 0.5 from the given centre.
		wall.size = new Vector3(1f, 4f, 1f);
		return wall;
	}

	string StateOf(Enemy enemy)
	{
		// Reads the first state machine found among the enemy's children, which is where the tests
		// expect the template to run.
		return enemy.GetComponentInChildren<PlayMakerFSM>().Fsm.ActiveStateName;
	}

	// An enemy in combat (so it thinks every frame) with one attack, whose state machine waits in
	// "Attacking" for the attack's end.
	Enemy MakeEnemy(GameObject marker)
	{
		GameObject charge = MakeAttack("Charge", marker).gameObject;
		Enemy enemy = MakeCharacter<Enemy>("Brute", new Vector3(0f, 1f, 0f), character =>
		{
			character.defaultFSM = MakeTemplate("Attacking", "Special Attack Complete", "Recovering");
			character.specialAttackPrefabs = new List<GameObject> { charge };
		});
		enemy.SetInCombat(true);
		return enemy;
	}

	// An attack of two steps: move forward for half a second, then switch the marker on.
	static SpecialAttack MakeAttack(string name, GameObject marker)
	{
		SpecialAttack attack = new GameObject(name).AddComponent<SpecialAttack>();
		// Steps are children of the attack, and the tests expect them to run in the order they are
		// parented: Move first, then Show.
		SA_Move move = new GameObject("Move").AddComponent<SA_Move>();
		move.transform.parent = attack.transform;
		move.movement = new Vector3(0f, 0f, 5f);
		move.duration = 0.5f;
		SA_SetGameobjectActive show = new GameObject("Show").AddComponent<SA_SetGameobjectActive>();
		show.transform.parent = attack.transform;
		show.target = marker;
		return attack;
	}
}
