using System;

// A field of the game options that is kept between runs (IgGameOptionsAbstract.Load/Save)
[AttributeUsage(AttributeTargets.Field)]
public class StoreInProfile : Attribute
{
}
