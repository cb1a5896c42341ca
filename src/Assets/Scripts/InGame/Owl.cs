/*
 * Serializable data holders: OwlInfo groups a display object, icon and count label; OwlMission
 * holds an event mission's types, moves, parameters, code and count.
 */
using DG.Tweening;
using System;
using UnityEngine;

[System.Serializable]
public class OwlInfo
{
    public GameObject main;
    public UISprite icon;
    public UILabel count;
}

[System.Serializable]
public class OwlMission
{
    public EventMissionType type;
    public EventEffectType eventType;
    public int move;
    public int maxmove;
    public string param1;
    public string param2;
    public string code;
    public int count;
    public EventSubType subType = EventSubType.COMBO;
}
