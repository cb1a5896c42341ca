/*
 * Serializable pair of UISprite references, a parent and an overide, set in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class StarInfomation
{
	public UISprite parent;
	public UISprite overide;
}
