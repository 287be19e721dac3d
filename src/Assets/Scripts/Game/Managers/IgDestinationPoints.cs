/*
 * Trigger that marks destination cells from its zone and carries a mode and a movement-speed cap
 * for units heading there.
 */
using UnityEngine;

/// <summary>
/// Точки назначения
/// </summary>
[SaveGameSerialize]
public class IgDestinationPoints : IgCellTrigger {

    public enum Mode
    {
        Points,
        SamBoss
    }

    [DoNotSerialize]
    public int[] Cells
    {
        get
        {
			// Without a zone an empty array is returned, never null.
			if (zone == null)
				return new int[0];
            return zone.CellIds;
        }
    }

    [DoNotSerialize]
    [SerializeField]
    bool _unlimitedSpeed;

    [DoNotSerialize]
    public Mode mode = Mode.Points;

    [DoNotSerialize]
    [SerializeField]
    int _maxSpeed = 3;

    public int MaxMovementSpeed { get { return _maxSpeed; } }
    /// <summary>
    /// Unlimited speed reports 10000, while MaxMovementSpeed still returns the stored cap.
    /// </summary>
    public int RealMaxMovementSpeed { get { return _unlimitedSpeed ? 10000 : _maxSpeed; } }
    public bool UnlimitedSpeed { get { return _unlimitedSpeed; } }

    public bool UnitAtPoint(IgUnit unit)
    {
        return CheckUnit(unit);
    }
}
