namespace LORROTEC.FendeTia.Ai.Units.Roles
{
/// <summary>
/// Patrol member.
/// </summary>
[SaveGameSerialize]
public class PatrolMemberRole : IUnitRole
{
    /// <summary>
    /// Creates a new instance of PatrolMemberRole.
    /// </summary>
    public PatrolMemberRole() { }

    /// <summary>
    /// Creates a new instance of PatrolMemberRole.
    /// </summary>
    public PatrolMemberRole(AI.Units.IUnit leader)
    {
        Leader = leader;
    }

    /// <summary>
    /// Leader of the squad.
    /// </summary>
    [Serialize]
    public AI.Units.IUnit Leader { get; private set; }

    /// <inheritdoc />
    public override string ToString()
    {
        // Fixed text that never reads Leader, which stays null after the parameterless
        // constructor.
        return "Patrol member";
    }
}
}
