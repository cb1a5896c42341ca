using System.Collections.Generic;
using UnityEngine;

public class PatternMatched
{
    public MatchType Type;
    public Block Center;
    /// <summary>
    /// Starts empty, so Blocks is never null on a new instance.
    /// </summary>
    public List<Block> Blocks = new List<Block>();
} // 이동한 블럭에 의해 매칭된 패턴
