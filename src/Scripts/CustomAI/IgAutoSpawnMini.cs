/// <summary>
/// Adds no members; behaves as IgAutoSpawn under its own type.
/// </summary>
public class IgAutoSpawnMini : IgAutoSpawn
{
}
