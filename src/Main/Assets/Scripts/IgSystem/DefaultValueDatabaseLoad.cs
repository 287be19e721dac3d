using System;

// AutoDatabaseLoad sets field value to default for that type. Should not be used with flags
[AttributeUsage(AttributeTargets.Field)]
public class DefaultValueDatabaseLoad : Attribute
{
}
