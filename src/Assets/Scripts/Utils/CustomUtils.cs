using System;
using System.Collections.Generic;

using UnityEngine;

// Utils
public static class CustomUtils
{
    public static UnityEngine.Vector3 GetOriginPosition()
    {
        return new Vector3(-(Constants.MAP_ROW * Constants.ROW / 2) * Constants.BLOCK_WIDTH + Constants.BLOCK_WIDTH / 2.0f,
                        +(Constants.MAP_COL * Constants.COL / 2) * Constants.BLOCK_HEIGHT - Constants.BLOCK_HEIGHT / 2.0f, 0);
    }

    public static UnityEngine.Vector3 GetCameraPositionByMapIndex(int MapIndex)
    {
        int YIndex = MapIndex / Constants.MAP_ROW;
        int XIndex = MapIndex % Constants.MAP_ROW;

        Vector3 OriginPosition = GetOriginPosition();

        float PositionX = OriginPosition.x + Constants.BLOCK_WIDTH * 4 +
                        +Constants.BLOCK_WIDTH * Constants.ROW * XIndex;

        float PositionY = OriginPosition.y - Constants.BLOCK_HEIGHT * 4 -
                        +Constants.BLOCK_HEIGHT * Constants.COL * YIndex + Constants.MARGIN_BOTTOM;


        return new UnityEngine.Vector3(PositionX, PositionY, -30);
    }

    // 리스트 오브젝트를 받아 함께 Active 해줌
    public static void ListObjectActive(List<GameObject> objList, bool isActive)
    {
        foreach (GameObject ObjectData in objList)
        {
            ObjectData.SetActive(isActive);
        }
    }

    public static int GetLastLevel()
    {
        for(int i = 1; i <= 9999; ++i)
        {
            TextAsset LoadData = Resources.Load("Data/Level/" + i.ToString("D4")) as TextAsset;

            if (LoadData == null)
            {
                return i - 1;
            }
        }

        return 0;
    }

    public static void Log(object str, bool isError = false)
    {
#if UNITY_EDITOR
        if (isError)
        {
            Debug.LogError(str);
        }
        else
        {
            Debug.Log(str);
        }
#endif
    }

    public static string ReadJsonPath(string path)
    {
        TextAsset textAsset = Resources.Load(path) as TextAsset;

        return textAsset.text;
    }

    public static int Rand(int min, int max)
    {
        return UnityEngine.Random.Range(min, max + 1);
    }

    public static float Rand(float min, float max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    public static int RandomArray(int[] index)
    {
        int sum = 0;
        int randomValue = 0;
        for (int i = 0; i < index.Length; ++i)
        {
            sum += index[i];
        }
        randomValue = Rand(0, sum - 1);

        sum = 0;
        for (int i = 0; i < index.Length; ++i)
        {
            if (sum <= randomValue && randomValue < sum + index[i])
            {
                return i;
            }
            sum += index[i];
        }

        return 0;
    }

    public static int RandomArray(List<int> index)
    {
        int sum = 0;
        int randomValue = 0;
        for (int i = 0; i < index.Count; ++i)
        {
            sum += index[i];
        }
        randomValue = Rand(0, sum - 1);

        sum = 0;
        for (int i = 0; i < index.Count; ++i)
        {
            if (sum <= randomValue && randomValue < sum + index[i])
            {
                return i;
            }
            sum += index[i];
        }

        return 0;
    }

    public static T ParseEnum<T>(T type, String name)
    {
        return (T)Enum.Parse(type.GetType(), name);
    }

    public static float GetAngle(Vector3 vStart, Vector3 vEnd)
    {
        Vector3 v = vEnd - vStart;
        return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
    }

    // 레이캐스트 사용
    public static bool RayCastEnableButton(UnityEngine.Vector2 origin)
    {
        RaycastHit2D cast = Physics2D.Raycast(origin, Vector2.zero);

        if (cast.collider == null)
        {
            return false;
        }

        // 스와이프와 클릭에 영향을 받는 Component
        if (!cast.collider.GetComponent<UIEventTrigger>())
        {
            return false;
        }

        return true;
    }
}
