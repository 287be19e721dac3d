namespace LORROTEC.FendeTia.Ai.Units.Roles
{
/// <summary>
/// Role that a squad gives to one of its units.
/// </summary>
[SaveGameSerializeInterface]
public interface IUnitRole
{
}
}
