namespace LORROTEC.FendeTia.Ai.Units.Roles
{
/// <summary>
/// Patrol leader.
/// </summary>
[SaveGameSerialize]
public class PatrolLeaderRole : IUnitRole
{
    /// <summary>
    /// Creates a new instance of PatrolLeaderRole.
    /// </summary>
    public PatrolLeaderRole() { }

    /// <summary>
    /// Creates a new instance of PatrolLeaderRole.
    /// </summary>
    public PatrolLeaderRole(Squad.SquadAi squad, IgPatrolRoute route)
    {
        Squad = squad;
        Route = route;
    }

    /// <summary>
    /// Related squad.
    /// </summary>
    [Serialize]
    public Squad.SquadAi Squad { get; private set; }

    /// <summary>
    /// Like Squad, stays null after the parameterless constructor; only the other constructor sets
    /// it.
    /// </summary>
    [Serialize]
    public IgPatrolRoute Route { get; private set; }

    /// <inheritdoc />
    public override string ToString()
    {
        // Fixed text that never reads Squad or Route, which may be null.
        return "Patrol leader";
    }
}
}
