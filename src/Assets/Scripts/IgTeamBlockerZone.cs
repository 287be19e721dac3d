using UnityEngine;

/// <summary>
/// Скрипт контролирует дверь, которая закроет или откроет проход на путь к цели
/// ориетируясь на команду, которая заходит в зону двери
/// </summary>
public class IgTeamBlockerZone : MonoBehaviour
{
    /// <summary>
    /// Сторона которая не может пройти сквозь дверь если она закрыта
    /// </summary>
    public enum Side
    {
        Player, //!<сторона командира
        AI, //!<сторона повстанцев
    }

    /// <summary>
    /// Ссылка на дверь, которая должна закрыватся
    /// </summary>
    [SerializeField]
    private IgDoor blockerDoors;
    /// <summary>
    /// Сторона которая не может пройти сквозь дверь если она закрыта
    /// </summary>
    [SerializeField]
    private Side side = Side.AI;
    /// <summary>
    /// Разлочить коробку когда отряд смог пройти сквозь дверь?
    /// </summary>
    [SerializeField]
    private bool unlock = true;

    /// <summary>
    /// Переменная для тестирования работы системы пока миссия находится в процессе выполнения
    /// </summary>
    [SerializeField]
    private bool Enabled = true;

    /// <summary>
    /// Обработчик игрового события
    /// </summary>
    private void OnGameEvent(IgGameEventDispatcher.GameEvent evt)
    {
        if (!Enabled)
            return;
        
        // Only PreStartTurn events act; all other events are ignored.
        var startTurn = evt as IgGameEvent.PreStartTurn;
        if (startTurn == null)
            return;

        if (blockerDoors == null || blockerDoors.zone == null)
            return;

        // A turn start by the configured side opens the door, and any other team's turn closes it,
        // so the door state changes with each turn.
        if ((startTurn.team.isPlayerTeam && side == Side.Player) || (startTurn.team.isAITeam && side == Side.AI))
        {
            // Unlock comes before Open and Close before Lock, with UpdateNow last in both
            // branches.
            if (unlock) 
                blockerDoors.Unlock();
            blockerDoors.Open();
            blockerDoors.UpdateNow();
        }
        else
        {
            blockerDoors.Close();
            if (unlock)
                blockerDoors.Lock();
            blockerDoors.UpdateNow();
        }
    }

    void Start()
    {
        // The handler is added in Start and removed in OnDestroy; keep these two paired.
        IgGameEventDispatcher.AddHandler(OnGameEvent);
    }

    void OnDestroy()
    {
        IgGameEventDispatcher.RmHandler(OnGameEvent);
    }
}
