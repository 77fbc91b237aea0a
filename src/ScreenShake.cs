/*
 * Both Unity callbacks have empty bodies, so the component does nothing.
 */
using UnityEngine;

public class ScreenShake : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}
