/*
 * Defines the base for achievements. Each subclass supplies Points(), and its id is "ACH_"
 * followed by its runtime class name. The Achievement attribute tags such classes with an integer
 * number.
 */
using UnityEngine;

public abstract class IgAchievement
{
    public   string icon = "Unsorted";

    public   int  score;
    public   bool commitOnPointsChange;

    public uint   mask;

    public abstract int Points();

    public string id
    {
        get
        {
            // The id comes from the concrete subclass name, so a class named Foo gives "ACH_Foo".
            // Renaming a class changes its id.
            return "ACH_" + GetType().Name;
        }
    }

    public int condition
    {
        get;
        protected set;
    }

    public virtual bool isAvailable()
    {
        return true;
    }

    public virtual string GetServerID()
    {
        return id;
    }
}

[System.AttributeUsage( System.AttributeTargets.Class )]
public class Achievement : System.Attribute
{
    int _num;
    public Achievement(int num)
    {
        _num = num;
    }

    public int num
    {
        get
        {
            return _num;
        }
    }
}
