/*
 * Declares lookup of services by type, either globally or per team, plus an obsolete
 * deserialization check.
 */
using LORROTEC.FendeTia.AI;
using System;

namespace LORROTEC.FendeTia.Ai.Services
{
    public interface IServiceLocator 
    {
        T FindService<T>();

        T FindTeamService<T>(IgTeam team);

        [Obsolete("Use SaveGameService.LoadStatus")]
        bool IsDeserialization();
    }
}
