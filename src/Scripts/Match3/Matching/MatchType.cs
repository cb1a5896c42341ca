public enum MatchType
{
}
