/*
 * Exposes a patrol route's editor-set data as read-only properties: its points, whether it is
 * closed, its squad name and its speed cap.
 */
using UnityEngine;

[SaveGameSerialize]
public class IgPatrolRoute : MonoBehaviour
{
    [DoNotSerialize]
    [SerializeField]
    private string _squadName;

    [DoNotSerialize]
    [SerializeField]
    private bool _unlimitedSpeed;

    [DoNotSerialize]
    [SerializeField]
    private Vector3[] _points = new Vector3[0];

    [DoNotSerialize]
    [SerializeField]
    private int _maxSpeed = 3;

    [DoNotSerialize]
    [SerializeField]
    private bool _closed;

    private void Awake()
    {
    }

    public Vector3[] Points
    {
        get
        {
            return _points;
        }
    }

    public bool Closed
    {
        get
        {
            return _closed;
        }
    }

    public string SquadName
    {
        get
        {
            return _squadName;
        }
    }

    public int MaxMovementSpeed
    {
        get
        {
            return _maxSpeed;
        }
    }

    public int RealMaxMovementSpeed
    {
        get
        {
            // With unlimited speed the cap reported is 10000 instead of _maxSpeed.
            // MaxMovementSpeed still returns the stored value.
            return (!_unlimitedSpeed) ? _maxSpeed : 10000;
        }
    }

    public bool UnlimitedSpeed
    {
        get
        {
            return _unlimitedSpeed;
        }
    }
}
