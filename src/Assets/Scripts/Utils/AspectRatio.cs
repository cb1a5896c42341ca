/*
 * Reduces a resolution to a small width:height pair by searching for the smallest whole-number
 * height at which the scaled width is an integer to two decimals. All four overloads run the same
 * search. The Vector2 overloads take width and height from x and y, and the debug overloads also
 * log the result.
 */
using UnityEngine;
using System;

public static class AspectRatio
{
    /// <summary>
    /// Returns (width, height), where height is the multiplier found. For example, 1920x1080 gives
    /// 1.7777778; the multiples 1.78, 3.56 … 14.22 fail, and 9 gives 16.00, so the result is (16,
    /// 9).
    /// </summary>
    public static Vector2 GetAspectRatio(int x, int y)
    {
        float aspectFloat = (float)x / (float)y;

        int numberOfTiles = 0;
        while (true)
        {
            numberOfTiles++;
            // Compares the value rounded to two decimals with its nearest integer, so a
            // near-integer such as 15.999 counts as whole.
            if (Math.Round(aspectFloat * numberOfTiles, 2) == Mathf.RoundToInt(aspectFloat * numberOfTiles))
                break;
        }

        // The loop stopped only when this rounded value equalled an integer, so the returned width
        // is whole.
        return new Vector2((float)Math.Round(aspectFloat * numberOfTiles, 2), numberOfTiles);
    }

    public static Vector2 GetAspectRatio(Vector2 xy)
    {
        float aspectFloat = (float)xy.x / (float)xy.y;

        int numberOfTiles = 0;
        while (true)
        {
            numberOfTiles++;
            if (Math.Round(aspectFloat * numberOfTiles, 2) == Mathf.RoundToInt(aspectFloat * numberOfTiles))
                break;
        }

        return new Vector2((float)Math.Round(aspectFloat * numberOfTiles, 2), numberOfTiles);
    }

    public static Vector2 GetAspectRatio(int x, int y, bool debug)
    {
        float aspectFloat = (float)x / (float)y;

        int numberOfTiles = 0;
        while (true)
        {
            numberOfTiles++;
            if (Math.Round(aspectFloat * numberOfTiles, 2) == Mathf.RoundToInt(aspectFloat * numberOfTiles))
                break;
        }
        if (debug)
        {
            // Logs the unrounded product, so the printed width can differ slightly from the
            // returned one.
            Debug.Log("Aspect ratio is " + aspectFloat * numberOfTiles + ":" + numberOfTiles + " (Resolution: " + x + "x" + y + ")");
        }
        return new Vector2((float)Math.Round(aspectFloat * numberOfTiles, 2), numberOfTiles);
    }

    public static Vector2 GetAspectRatio(Vector2 xy, bool debug)
    {
        float aspectFloat = (float)xy.x / (float)xy.y;

        int numberOfTiles = 0;
        while (true)
        {
            numberOfTiles++;
            if (Math.Round(aspectFloat * numberOfTiles, 2) == Mathf.RoundToInt(aspectFloat * numberOfTiles))
                break;
        }
        if (debug)
        {
            Debug.Log("Aspect ratio is " + aspectFloat * numberOfTiles + ":" + numberOfTiles + " (Resolution: " + xy.x + "x" + xy.y + ")");
        }
        return new Vector2((float)Math.Round(aspectFloat * numberOfTiles, 2), numberOfTiles);
    }
}
