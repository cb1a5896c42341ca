using UnityEngine;
using System;

public static class AspectRatio
{
    public static Vector2 GetAspectRatio(int x, int y)
    {
        float TestAspectFloat = (float)x / (float)y;

        int TestnumberOfTile = 0;
        while (true)
        {
            TestnumberOfTile++;
            if (Math.Round(TestAspectFloat * TestnumberOfTile, 2) == Mathf.RoundToInt(TestAspectFloat * TestnumberOfTile))
                break;
        }

        return new Vector2((float)Math.Round(TestAspectFloat * TestnumberOfTile, 2), TestnumberOfTile);
    }

    public static Vector2 GetAspectRatio(Vector2 xy)
    {
        float TestAspectFloat = (float)xy.x / (float)xy.y;

        int TestnumberOfTile = 0;
        while (true)
        {
            TestnumberOfTile++;
            if (Math.Round(TestAspectFloat * TestnumberOfTile, 2) == Mathf.RoundToInt(TestAspectFloat * TestnumberOfTile))
                break;
        }

        return new Vector2((float)Math.Round(TestAspectFloat * TestnumberOfTile, 2), TestnumberOfTile);
    }

    public static Vector2 GetAspectRatio(int x, int y, bool debug)
    {
        float TestAspectFloat = (float)x / (float)y;

        int TestnumberOfTile = 0;
        while (true)
        {
            TestnumberOfTile++;
            if (Math.Round(TestAspectFloat * TestnumberOfTile, 2) == Mathf.RoundToInt(TestAspectFloat * TestnumberOfTile))
                break;
        }
        if (debug)
        {
            Debug.Log("Aspect ratio is " + TestAspectFloat * TestnumberOfTile + ":" + TestnumberOfTile + " (Resolution: " + x + "x" + y + ")");
        }
        return new Vector2((float)Math.Round(TestAspectFloat * TestnumberOfTile, 2), TestnumberOfTile);
    }

    public static Vector2 GetAspectRatio(Vector2 xy, bool debug)
    {
        float TestAspectFloat = (float)xy.x / (float)xy.y;

        int TestnumberOfTile = 0;
        while (true)
        {
            TestnumberOfTile++;
            if (Math.Round(TestAspectFloat * TestnumberOfTile, 2) == Mathf.RoundToInt(TestAspectFloat * TestnumberOfTile))
                break;
        }
        if (debug)
        {
            Debug.Log("Aspect ratio is " + TestAspectFloat * TestnumberOfTile + ":" + TestnumberOfTile + " (Resolution: " + xy.x + "x" + xy.y + ")");
        }
        return new Vector2((float)Math.Round(TestAspectFloat * TestnumberOfTile, 2), TestnumberOfTile);
    }
}
