namespace LORROTEC.FendeTia.Ai.Units.Roles
{
/// <summary>
/// Attacks the specifed enemy.
/// </summary>
[SaveGameSerialize]
public class AttackRole : IUnitRole
{
    /// <summary>
    /// Creates a new instance of AttackRole.
    /// </summary>
    public AttackRole() { }

    /// <summary>
    /// Creates a new instance of AttackRole.
    /// </summary>
    public AttackRole(AI.Units.IUnit target, IgCoord firepoint)
    {
        Target = target;
        Firepoint = firepoint;
    }

    /// <summary>
    /// Attack target.
    /// </summary>
    [Serialize]
    public AI.Units.IUnit Target { get; private set; }

    /// <summary>
    /// Writable field, unlike Target, so callers can change it after construction.
    /// </summary>
    [Serialize]
    public IgCoord Firepoint;

    /// <inheritdoc />
    public override string ToString()
    {
        // Target stays null after the parameterless constructor, so return an empty description
        // instead of dereferencing it.
        if (Target != null)
        {
            return "Attack unit #" + Target.Id;
        }
        else
        {
            return string.Empty;
        }
    }
}
}
