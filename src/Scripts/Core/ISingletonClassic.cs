// Признак классического одиночки (IgSingletonClassic<T>)
public interface ISingletonClassic
{
}
