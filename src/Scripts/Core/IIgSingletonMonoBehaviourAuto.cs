// Признак автоматически создаваемого одиночки-компонента (IgSingletonMonoBehaviourAuto<T>)
public interface IIgSingletonMonoBehaviourAuto
{
}
