/*
 * Runs a chain shock that jumps from one ElectricalTarget to the next. CreateShock fills a
 * ShockData from its arguments and attaches it to a new instance of the Electrical Shock resource.
 * Update then makes one hop every shockFrequency seconds. Each hop picks the nearest unvisited
 * target within the radius that has a clear line, moves onto it and calls its Shock method. The
 * object is destroyed when no target is found or when Shock returns false. UpdateLine draws a
 * jagged line from the previous hop to the current position.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShockData : IKillSource
{
	/// <summary>
	/// Targets already hit by this chain are skipped when the next hop is chosen, so one chain
	/// never strikes the same target twice.
	/// </summary>
	public List<ElectricalTarget> shockedTargets;
	public BaseCharacter sourceCharacter;
	public float radius;
	public float healthModification;
	public WeaponClass weaponClass;
	public string killName = "shock";
	
	public ShockData()
	{
		shockedTargets = new List<ElectricalTarget>();
	}
	
	public string GetKillName(IKillSource victim, bool possessive, bool victim_first)
	{
		return killName;
	}
}

public class ElectricalShock : MonoBehaviour
{	
	protected float _nextShock = 0.0f;
	
	public ShockData shockData;
	public float shockFrequency = 0.25f;
	
	protected LineRenderer _lineRenderer;
	
	public GameObject shockPrefab;

	public Vector3 shockStartPosition;

	public void Start()
	{
		_lineRenderer = GetComponent<LineRenderer>();

		shockStartPosition = transform.position;
	}
	
	public static ElectricalShock CreateShock(Vector3 origin, float radius, float damage, WeaponClass weapon_class, BaseCharacter source_character, string kill_name)
	{
		ShockData data = new ShockData();
		
		data.sourceCharacter = source_character;
		data.radius = radius;
		// Damage is stored negated, so a damage of 10 becomes a healthModification of -10.
		data.healthModification = -damage;
		data.weaponClass = weapon_class;
		if (kill_name != string.Empty)
		{
			data.killName = kill_name;
		}
		
		GameObject shock_obj = (GameObject)Instantiate(Resources.Load<GameObject>("Electrical Shock"));
		shock_obj.transform.position = origin;
		ElectricalShock shock = shock_obj.GetComponent<ElectricalShock>();
		shock.shockData = data;
		
		return shock;
	}
	
	public void Update()
	{
		if (shockData == null)
		{
			return;
		}
		
		if (Globals.GetInstance().GetLogicPaused(false, false))
		{
			return;
		}
		
		if (Time.timeScale > 0.001f)
		{
			UpdateLine();
		}
		
		// _nextShock starts at zero, so the first hop happens on the first unpaused frame. Adding
		// shockFrequency keeps any overshoot: at -0.02 with a frequency of 0.25, the next wait is
		// 0.23.
		if (_nextShock > 0.0f)
		{
			_nextShock -= Time.deltaTime;
		}
		else
		{
			GameObject.Instantiate(shockPrefab, transform.position, Quaternion.identity);

			shockStartPosition = transform.position;

			_nextShock += shockFrequency;
			
			bool destroy = true;
			
			// Because closest_dist starts at the radius, a target wins only if it is strictly
			// nearer than the radius and than every earlier candidate.
			float closest_dist = shockData.radius;
			ElectricalTarget closest_target = null;
			
			foreach (Collider c in Physics.OverlapSphere(transform.position, shockData.radius, Globals.GetInstance().entitiesLayerMask))
			{
				ElectricalTarget target = c.GetComponentInParent<ElectricalTarget>();
				if (target != null)
				{
					if (shockData.shockedTargets.Contains(target))
					{
						continue;
					}

					float target_dist = Vector3.Distance(target.transform.position, transform.position);
					if (target_dist < closest_dist && !Physics.Linecast(transform.position, target.transform.position, Globals.GetInstance().orbitLayerMask))
					{
						closest_target = target;
						closest_dist = target_dist;
					}
				}
			}
			
			if (closest_target != null)
			{
				shockData.shockedTargets.Add(closest_target);
				transform.position = closest_target.transform.position;
				
				if (closest_target.Shock(shockData))
				{
					destroy = false;
				}
			}
			
			if (destroy)
			{
				GameObject.Destroy(gameObject);
			}
			else
			{
				UpdateLine();
			}
		}
	}

	public void UpdateLine()
	{
		_lineRenderer.SetVertexCount (3);
		_lineRenderer.SetPosition(0, shockStartPosition);
		_lineRenderer.SetPosition(1, 0.5f * (transform.position + shockStartPosition) + Random.insideUnitSphere);
		_lineRenderer.SetPosition(2, transform.position);
	}
}
