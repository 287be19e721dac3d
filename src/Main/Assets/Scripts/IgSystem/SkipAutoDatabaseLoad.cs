using System;

// AutoDatabaseLoad skips load for field marked with this attribute
[AttributeUsage(AttributeTargets.Field)]
public class SkipAutoDatabaseLoad : Attribute
{
}
