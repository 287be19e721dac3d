// Stand-in for CoroutineReturn (whydoidoit's Unity Serializer): a wait that a RadicalRoutine's coroutine yields; the routine goes on once it is finished, and ends if it is cancelled.
public class CoroutineReturn
{
	public virtual bool finished { get; set; }

	public virtual bool cancel { get; set; }
}
