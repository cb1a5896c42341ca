/*
 * Shakes the object's position around a stored rest point for a time, then puts it back. Start
 * captures the rest point through SetPosition. TriggerShake sets the remaining time and restarts a
 * single coroutine, which jitters the position each frame and then restores the rest point.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class CameraShaker : MonoBehaviour
{
    #region INSPECTOR

    [SerializeField] private bool isLocalPosition = true;
    [SerializeField] private float shakeMagnitude = 0.1f;

    #endregion

    #region PRIVATE MEMBERS

    private float shakeDurantion = 0f;
    /// <summary>
    /// Time drains at this many units per second, so TriggerShake(1) shakes for about a third of a
    /// second.
    /// </summary>
    private float dampingSpeed = 3;

    private Vector3 initialPosition;
    private Coroutine coroutine;

    #endregion

    #region PRIVATE METHODS

    #region UNITY EVENT METHODS


    void Start()
    {
        SetPosition();
    }
    #endregion
    #endregion

    #region PUBLIC METHODS


    /// <summary>
    /// Call this again after moving the object; otherwise the shake snaps it back to the old point.
    /// </summary>
    public void SetPosition()
    {
        if (isLocalPosition)
            initialPosition = this.transform.localPosition;
        else
            initialPosition = this.transform.position;
    }

    public void TriggerShake(float durantion)
    {
        this.shakeDurantion = durantion;
        
        if (coroutine == null)
            coroutine = StartCoroutine(CoShake());

        else
        {
            // Stopping the running shake first keeps a single coroutine writing the position.
            StopCoroutine(coroutine);

            coroutine = StartCoroutine(CoShake());
        }
    }

    private IEnumerator CoShake()
    {
        while (shakeDurantion > 0f)
        {
            if (isLocalPosition)
                this.transform.localPosition = initialPosition + UnityEngine.Random.insideUnitSphere * shakeMagnitude;

            else
                this.transform.position = initialPosition + UnityEngine.Random.insideUnitSphere * shakeMagnitude; // Generate a random point inside a sphere and adjust the object's position

            shakeDurantion -= Time.deltaTime * dampingSpeed;

            yield return Time.deltaTime;
        }

        shakeDurantion = 0f;

        if (isLocalPosition)
            this.transform.localPosition = initialPosition;

        else
            this.transform.position = initialPosition;
    }

    #endregion
}
