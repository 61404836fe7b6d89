/// <summary>
/// Chooses block or action counts in CharacterSpawner.GetPlayerCountByTeams.
/// </summary>
public enum PlayerType
{
    block,
    action
}
