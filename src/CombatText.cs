/*
 * Floating combat text that flies off in a random direction biased upward, accelerates, and
 * returns itself to the pool after life seconds. Initialize runs on first creation and on each
 * pooled reuse, so recycled instances restart.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatText : MonoBehaviour, IPoolable {
	public Text label;
	protected float _age;
	public float life = 1f;
	public float speed = 1f;
	protected Vector3 _moveDirecton;
	protected Vector3 _velocity;
	public Vector3 acceleration;

	public void Awake () {
		Initialize();
	}
	public void OnPooledInstantiate(PooledObject pool_ableobject){
		Initialize();
	}
	public void RegisterPoolable(PooledObject poolable_object){
	}
	public void Initialize(){
		_age = 0f;
		_moveDirecton = Random.insideUnitSphere;
		// Making y positive keeps the text from heading downward at the start.
		_moveDirecton.y = Mathf.Abs( _moveDirecton.y );
		_velocity = _moveDirecton * speed;
	}
	public void SetText( string text ){
		label.text = text;
	}
	public void Update () {
		_age += Time.deltaTime;
		if( _age >= life ){
			PoolManager.GetInstance().DestroyOrPool( gameObject );
			return;
		}

		_velocity += acceleration * Time.deltaTime;
		transform.Translate( _velocity * Time.deltaTime );
	}
	public float GetAge() {
		return _age;
	}
}
