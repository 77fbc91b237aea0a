/*
 * Shows a number by shifting the material's texture offset across a grid of cells, each 0.125 wide
 * and tall.
 */
using UnityEngine;

public class DigitalNumberDisplay : MonoBehaviour
{
    public float number = 0.0f;
    public Renderer _renderer;

    public void Start()
    {
        _renderer = gameObject.GetComponent<Renderer>();
    }

    public void Update()
    {
        // For number 10, the column is 10 % 8 = 2, giving x 0.25, and the row is 10 / 8 - 1 = 0,
        // giving y 0. Numbers 0 to 7 give y -0.125.
        _renderer.material.mainTextureOffset = new Vector2((int)(number) % 8 * 0.125f, (((int)(number) /8) - 1) * 0.125f);
    }
}
