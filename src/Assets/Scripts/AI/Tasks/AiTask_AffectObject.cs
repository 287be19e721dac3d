/*
 * Processes a batch of drop objects one at a time in random order, with a random 0.01 to 0.1
 * second delay between them, and finishes when none are left.
 */
using UnityEngine;

public class IgAiTaskAffectObject : IgTask
{
	IgCombat.DropObject[] objs;
	public int wave;

	static readonly float minDelay = 0.01f;
	static readonly float maxDelay = 0.1f;
	static readonly float firesPerSecond = 5;

	int count;
	float delay, time;
	int fires;

	public IgAiTaskAffectObject(IgCombat.DropObject[] objs, int wave)
	{
		this.objs = objs;
		this.wave = wave;
		count = objs.Length;
	}

    public void AddObjects(IgCombat.DropObject[] _objs)
    {
        IgUtils.ArrayGrow(ref objs, count + _objs.Length);
        for (int i = 0; i < _objs.Length; i++)
            objs[count++] = _objs[i];
    }

	public override void OnStart()
	{
		count = objs.Length;
		delay = RandomDelay();
	}

	void Fire(IgCombat.DropObject obj)
	{
		if (!IgCombat.i.ProcessDropObjectOnCells(obj, obj.coords, wave))
		    IgCombat.i.RemoveDropObject(obj, false);
		else fires++;
	}

	public override void OnExecute(float dt)
	{
		base.OnExecute(dt);

		if (count > 0)
		{
			time += dt;
			delay -= dt;

			// fires counts only objects the combat accepted, and the rate test keeps them at five
			// or fewer per second on average.
			if (delay <= 0 && fires / time <= firesPerSecond)
			{
				int i = Random.Range(0, count);
				Fire(objs[i]);
				// Swapping the processed object past count removes it from the pending range
				// without shifting the array.
				IgUtils.Swap(ref objs[i], ref objs[--count]);
				delay = RandomDelay();
			}
		}

		if (count == 0)
		{
			ChangeState(State.Finished);
		}
	}

	float RandomDelay()
	{
		if (count > 0) return Random.Range(minDelay, maxDelay);
		else return 0;
	}
}
