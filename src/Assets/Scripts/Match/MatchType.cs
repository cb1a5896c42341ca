/// <summary>
/// Has no named members, so any value must be cast from an integer.
/// </summary>
public enum MatchType
{
}
