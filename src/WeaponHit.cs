/// <summary>
/// Carries one hit's collider, contact point, surface normal and source entity.
/// </summary>
public class WeaponHit 
{
    public ArmedEntity source;
    public UnityEngine.Collider collider;
    public UnityEngine.Vector3 point;
    public UnityEngine.Vector3 normal;
}
