/*
 * Shows a tracer line for life seconds and then hands the object back to the pool. Initialize
 * resets the countdown, so a pooled tracer starts fresh each time.
 */
using UnityEngine;

public class LineTracer : Tracer
{
	[SerializeField] public float life = 0.05f;
	protected float _life;

	public override void Initialize(Vector3 start, Vector3 end)
	{
		base.Initialize(start, end);
		_life = life;
		UpdateLine();
	}

	public override void Update()
	{
		_life -= Time.deltaTime;
		if (_life <= 0)
		{
			PoolManager.GetInstance().DestroyOrPool(gameObject);
			return;
		}
	}

	public void UpdateLine()
	{
		_lineRenderer.SetPosition(0, _start);
		_lineRenderer.SetPosition(1, _end);
	}
}
