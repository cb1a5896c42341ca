/*
 * Serializable pair binding a name to a Sprite asset.
 */
using UnityEngine;

[System.Serializable]
public class OwlSprite
{
    public string Name;
    public Sprite Sprite;
}
