/*
 * Builds every pooled prefab as a code-made placeholder and groups the prefabs by ObjectPoolType,
 * so GameScene.Build can assign each group to an ObjectPools. Build first creates the inactive
 * holder object and the shared blank sprite that the helpers below rely on, so the helpers only
 * work once Build has set them. A single list is reused throughout. Each section adds its Objects
 * entries, and Take copies them into that type's array and then empties the list, so each array
 * holds only its own section in insertion order. Mission is public because GameScene also calls it
 * to build the in-game mission slots under its own parents.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using static SceneTools;

/// <summary>
/// 오브젝트풀이 내주는 프리팹들 (그림은 빈 자리표시)
/// 프리팹은 씬 밖의 꺼진 오브젝트 아래에 있고, 자신은 켜져 있다.
/// </summary>
public static class Prefabs
{
    /// <summary>
    /// Six color indexes, each cast to GemColor; every per-color loop below makes one variant for
    /// each entry.
    /// </summary>
    public static readonly int[] Colors = { 0, 1, 2, 3, 4, 5 };

    /// <summary>
    /// Created by Build with no parent and switched off; every top-level prefab made here is placed
    /// under it.
    /// </summary>
    static GameObject holder;
    static Sprite blank;

    // 스파인 자리표시 데이터 (애니메이션 길이와 이벤트)
    static readonly SkeletonDataAsset brokData = new SkeletonDataAsset().Add("brok", 0.4f);
    /// <summary>
    /// Each data asset is made once, when the class is first used, and is shared by every effect
    /// built with it. For example, brokData serves all 30 break effects from the loop below.
    /// </summary>
    static readonly SkeletonDataAsset loopData = new SkeletonDataAsset().Add("idle", 1f);
    static readonly SkeletonDataAsset infectData = new SkeletonDataAsset().Add("infect", 0.5f);
    static readonly SkeletonDataAsset clearData = new SkeletonDataAsset().Add("clear", 1f);
    static readonly SkeletonDataAsset itemData = new SkeletonDataAsset().Add("item", 0.6f, ("effect", 0.3f));
    static readonly SkeletonDataAsset warningData = new SkeletonDataAsset().Add("warning", 1f);

    public static Dictionary<ObjectPoolType, Objects[]> Build()
    {
        holder = Obj("Prefabs", null, false);
        blank = new Sprite { name = "blank" };

        var pools = new Dictionary<ObjectPoolType, Objects[]>();
        var list = new List<Objects>();

        // 맵타일
        list.Add(Pool(MapTile("M10"), 100));
        // Each Pool call pairs a prefab with the number of copies its pool gets, for example 100
        // for M10 and 20 for M11.
        list.Add(Pool(MapTile("M11"), 20));
        list.Add(Pool(MapTile("M20"), 10));
        list.Add(Pool(MapTile("M30"), 10));
        pools[ObjectPoolType.MAPTILES] = Take(list);

        // 블럭
        foreach (int c in Colors)
        {
            // Gem codes are G, then the kind, then the color index. Color 2 gives G12 with 40
            // copies, then G22, G32 and G42 with 6 each, so the six colors make 24 gem prefabs.
            list.Add(Pool(Block("G1" + c, BlockType.GEM, (GemColor)c), 40));
            for (int kind = 2; kind <= 4; kind++)
            {
                list.Add(Pool(Block($"G{kind}{c}", BlockType.GEM, (GemColor)c), 6));
            }
        }
        list.Add(Pool(Block("G50", BlockType.GEM, GemColor.NONE), 6));
        list.Add(Pool(Block("O10", BlockType.OBSTACLE, GemColor.NONE), 6));
        list.Add(Pool(Block("O11", BlockType.OBSTACLE, GemColor.NONE), 6));
        list.Add(Pool(Block("O20", BlockType.GROWING, GemColor.NONE), 20));
        list.Add(Pool(Block("A10", BlockType.DELIVERY, GemColor.NONE), 4));
        list.Add(Pool(Block("A20", BlockType.ARTIFACT, GemColor.NONE), 4));
        pools[ObjectPoolType.BLOCKS] = Take(list);

        // 바닥타일
        list.Add(Pool(Tile("T10", TileType.MULTI), 20));
        list.Add(Pool(Tile("T20", TileType.GROWING), 40));
        list.Add(Pool(Tile("T30", TileType.GOLD), 40));
        pools[ObjectPoolType.TILES] = Take(list);

        // 락
        list.Add(Pool(Lock("L10", LockType.CHAIN), 10));
        list.Add(Pool(Lock("L21", LockType.BOX), 4));
        list.Add(Pool(Lock("L22", LockType.BOX), 4));
        pools[ObjectPoolType.LOCKS] = Take(list);

        // 스파인 이펙트
        foreach (int c in Colors)
        {
            // Each color gets five break effects and four looping hint effects, so this loop makes
            // 54 spine prefabs before the shared ones below.
            list.Add(Pool(SpineEffect($"G2{c}_brok", brokData, "brok"), 3));
            list.Add(Pool(SpineEffect($"G3{c}_brok", brokData, "brok"), 3));
            list.Add(Pool(SpineEffect($"G2{c}_brokx3", brokData, "brok"), 2));
            list.Add(Pool(SpineEffect($"G3{c}_brokx3", brokData, "brok"), 2));
            list.Add(Pool(SpineEffect($"G4{c}_brok", brokData, "brok"), 3));
            for (int kind = 1; kind <= 4; kind++)
            {
                list.Add(Pool(SpineEffect($"G{kind}{c}_hint", loopData, "idle"), 3));
            }
        }
        list.Add(Pool(SpineEffect("G50_hint", loopData, "idle"), 3));
        list.Add(Pool(SpineEffect("G50_rainbow_v2", loopData, "idle"), 3));
        list.Add(Pool(SpineEffect("O20_infect", infectData, "infect"), 3));
        pools[ObjectPoolType.SPINES] = Take(list);

        // 파티클 이펙트
        foreach (string name in new[] { "matchmaking", "G50_effect", "G50_effecx3", "G2x3x_effect", "G2x3x_effectX3", "G4X_effectX3", "leaf_out" })
        {
            // leaf_out and G50_effect get 30 copies each, and the other five names get 5.
            list.Add(Pool(ParticleEffect(name), name == "leaf_out" || name == "G50_effect" ? 30 : 5));
        }
        foreach (int c in Colors)
        {
            list.Add(Pool(ParticleEffect($"G4X_effect_G4{c}"), 3));
        }
        pools[ObjectPoolType.EFFECTS] = Take(list);

        // 중력 화살표
        for (int d = 1; d <= 4; d++)
        {
            // Codes D01 to D04, with 10 copies each.
            list.Add(Pool(SpriteObject($"D0{d}"), 10));
        }
        list.Add(Pool(SpriteObject("Cloud_Tornado_Uprising"), 3));
        pools[ObjectPoolType.GRAVITYS] = Take(list);

        // UI
        list.Add(Pool(NoticeMission(), 1));
        list.Add(Pool(Warning(), 1));
        list.Add(Pool(Obj("Suffle", holder), 1));
        list.Add(Pool(SpineEffect("StageClear", clearData, "clear"), 1));
        list.Add(Pool(SpineEffect("A20_fly", loopData, "idle"), 3));
        list.Add(Pool(ParticleEffect("leaf_outUI"), 3));
        list.Add(Pool(SpineEffect("M13_brok", itemData, "item"), 1));
        list.Add(Pool(SpineEffect("M14_brok", itemData, "item"), 1));
        list.Add(Pool(SpineEffect("M15_brok", itemData, "item"), 1));
        list.Add(Pool(ADBallon(), 1));
        list.Add(Pool(Label("ScoreText", holder), 20));
        pools[ObjectPoolType.UI] = Take(list);

        // 튜토리얼 마스크
        list.Add(Pool(Mask(), 5));
        pools[ObjectPoolType.MASK] = Take(list);

        return pools;
    }

    static Objects Pool(Component prefab, int amount)
    {
        return Pool(prefab.gameObject, amount);
    }

    static Objects Pool(GameObject prefab, int amount)
    {
        return new Objects { Prefab = prefab, Amount = amount };
    }

    static Objects[] Take(List<Objects> list)
    {
        // The array is copied before the list is cleared, so it keeps this section while the list
        // is refilled for the next one.
        Objects[] result = list.ToArray();
        list.Clear();
        return result;
    }

    // 빈 스프라이트를 그리는 오브젝트
    static GameObject SpriteObject(string code)
    {
        GameObject obj = Obj(code, holder);
        obj.AddComponent<SpriteRenderer>().sprite = blank;
        return obj;
    }

    static MapTile MapTile(string code)
    {
        // Map tiles get the blank SpriteRenderer from SpriteObject but no collider and no type
        // value.
        return SpriteObject(code).AddComponent<MapTile>();
    }

    // 블럭만 보드의 콜라이더를 가진다 (한 칸 크기)
    static Block Block(string code, BlockType type, GemColor color)
    {
        GameObject obj = SpriteObject(code);
        // The collider size uses the same BLOCK_WIDTH and BLOCK_HEIGHT step that
        // ConsolePlayer.CellScreen uses between cells.
        obj.AddComponent<BoxCollider2D>().size = new Vector2(Constants.BLOCK_WIDTH, Constants.BLOCK_HEIGHT);
        Block block = obj.AddComponent<Block>();
        block.BlockType = type;
        block.GemColor = color;
        return block;
    }

    static Tile Tile(string code, TileType type)
    {
        GameObject obj = SpriteObject(code);
        Tile tile = obj.AddComponent<Tile>();
        tile.TileType = type;
        return tile;
    }

    static Lock Lock(string code, LockType type)
    {
        GameObject obj = SpriteObject(code);
        Lock lockObj = obj.AddComponent<Lock>();
        lockObj.LockType = type;
        return lockObj;
    }

    static Effect SpineEffect(string name, SkeletonDataAsset data, string animation)
    {
        GameObject obj = Obj(name, holder);
        Effect effect = obj.AddComponent<Effect>();
        // Spine effects carry an empty particle list, with their skeleton set in spineAnimation.
        // Particle effects below carry exactly one ParticleSystem and no skeleton.
        effect.particleList = new List<ParticleSystem>();
        Set(effect, "spineAnimation", AddSpine(obj, animation, data));
        return effect;
    }

    static Effect ParticleEffect(string name)
    {
        GameObject obj = Obj(name, holder);
        Effect effect = obj.AddComponent<Effect>();
        ParticleSystem particle = Obj("Particle", obj).AddComponent<ParticleSystem>();
        // The placeholder particle runs for 0.3 seconds with a start lifetime multiplier of 0.2.
        particle.main = new ParticleSystem.MainModule { duration = 0.3f, startLifetimeMultiplier = 0.2f };
        effect.particleList = new List<ParticleSystem> { particle };
        return effect;
    }

    static NoticeMission NoticeMission()
    {
        GameObject obj = Obj("NoticeMission", holder);
        NoticeMission notice = obj.AddComponent<NoticeMission>();
        GameObject bg = Obj("BG", obj);
        UIGrid grid = Add<UIGrid>("Grid", bg);
        var missions = new List<Mission>();
        for (int i = 0; i < 3; i++)
        {
            // Three slots, Mission1 to Mission3, go under the grid, which itself sits under BG.
            missions.Add(Mission($"Mission{i + 1}", grid.gameObject));
        }
        Set(notice, "BG", bg);
        Set(notice, "lb_mission", Label("Text", bg));
        Set(notice, "m_grid", grid);
        Set(notice, "missions", missions);
        // The notice moves between 900 units above its origin and the origin.
        Set(notice, "startPos", new Vector3(0f, 900f, 0f));
        Set(notice, "endPos", Vector3.zero);
        return notice;
    }

    // 미션 슬롯 (인게임 화면도 같은 모양)
    public static Mission Mission(string name, GameObject parent)
    {
        GameObject obj = Obj(name, parent);
        Mission mission = obj.AddComponent<Mission>();
        Set(mission, "sr_Icon", Sprite("Icon", obj));
        // lb_Count is assigned directly, while sr_Icon is set by name through Set.
        mission.lb_Count = Label("Count", obj);
        return mission;
    }

    static Warning Warning()
    {
        GameObject obj = Obj("Warning", holder);
        Warning warning = obj.AddComponent<Warning>();
        GameObject parent = Obj("Parent", obj);
        Set(warning, "Parent", parent);
        Set(warning, "startPos", new Vector3(-800f, 0f, 0f));
        Set(warning, "endPos", Vector3.zero);
        Set(warning, "spine", SpineObject("Spine", parent, "warning", warningData));
        Set(warning, "m_label", Label("Text", parent));
        return warning;
    }

    static ADBallon ADBallon()
    {
        GameObject obj = Obj("ADBallon", holder);
        obj.AddComponent<UIEventTrigger>();
        // Apart from the blocks, only the balloon gets a collider here, 120 by 120. Its tween runs
        // from x -450 to 450 at height 300 and starts disabled.
        obj.AddComponent<BoxCollider2D>().size = new Vector2(120f, 120f);
        TweenPosition tween = obj.AddComponent<TweenPosition>();
        tween.from = new Vector3(-450f, 300f, 0f);
        tween.to = new Vector3(450f, 300f, 0f);
        tween.enabled = false;
        ADBallon balloon = obj.AddComponent<ADBallon>();
        Set(balloon, "tweenPos", tween);
        return balloon;
    }

    static TutorialUIMask Mask()
    {
        GameObject obj = Obj("Mask", holder);
        TutorialUIMask mask = obj.AddComponent<TutorialUIMask>();
        // The finger sprite is created switched off.
        Set(mask, "m_finger", Sprite("Finger", obj, "finger", false));
        mask.m_texture = Add<UITexture>("Texture", obj);
        return mask;
    }
}
