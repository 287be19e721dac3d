// Признак одиночки-компонента (IgSingletonMonoBehaviour<T>)
public interface IIgSingletonMonoBehaviour
{
}
