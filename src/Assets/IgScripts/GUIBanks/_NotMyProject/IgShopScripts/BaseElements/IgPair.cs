// Пара значений
public class IgPair<A, B>
{
	public A first;
	public B second;

	public IgPair(A first, B second)
	{
		this.first = first;
		this.second = second;
	}
}
