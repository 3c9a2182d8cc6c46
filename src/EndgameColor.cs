/*
 * Sets the colour of the material on this object's Renderer.
 */
using UnityEngine;

public class EndgameColor : MonoBehaviour
{
    public void SetColor(Color c)
    {
        GetComponent<Renderer>().material.color = c;
    }
}
