/*
 * Declares per-team initialization from the locator, the team and an after-deserialize flag.
 */
using LORROTEC.FendeTia.AI;

namespace LORROTEC.FendeTia.Ai.Services
{
    [DisabledVanilla]
    public interface ITeamService
    {
        void Init(IServiceLocator _locator, IgTeam _team, bool _afterDeserialize);
    }
}
