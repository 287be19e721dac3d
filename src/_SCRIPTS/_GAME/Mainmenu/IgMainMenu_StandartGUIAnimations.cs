/*
 * Animates the object's local scale and local position with a quadratic ease-in, driven by Update.
 * A new scale animation replaces the current one. Move requests are queued and run one after
 * another, and each starts from wherever the object is when it is dequeued. The queue is created
 * lazily, so the public methods work even before Awake.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class IgMainMenu_StandartGUIAnimations : MonoBehaviour
{
	
	/// <summary>
	/// One queued move: the target local position and its duration in seconds.
	/// </summary>
	[Serializable]
	class moveQueueItem
	{
		public moveQueueItem()
		{}
		
		public moveQueueItem(Vector3 r, float t)
		{
			right = r;
			time = t;
		}
		
		public Vector3 right;
		public float time;
	}
	
	GameObject go;
	
	float scaletimeall = 1;
	float scaletime;
	bool scaleflag = false;
	
	float scaleright = 1;
	float scaleleft;
	float movetimeall = 1;
	float movetime;
	
	Vector3 moveleft = Vector3.zero;

	Vector3 moveright = Vector3.zero;

	bool moveflag = false;
	Queue<moveQueueItem> moveQueue;
	
	public bool isAnimated
	{
		get
		{
			// Also reports true while moves are still queued, even between two moves.
			return moveflag || scaleflag || moveQueue.Count > 0;
		}
	}
	
	public void StopAllAnimation()
	{
		moveQueue.Clear();
		scaleflag = false;
		go.transform.localScale = new Vector3(1,1,1);
		moveflag = false;
	}
	
	/// <summary>
	/// Eases in with the square of the elapsed fraction. For example, from 0 to 10 at half the
	/// time, 0 + 10 * 0.25 = 2.5. A duration of about zero jumps straight to the end value.
	/// </summary>
	float LeftToRight(float left, float right, float now, float max)
	{
		if (max > 0.00001f)
		{
			return left + (right - left)*(now/max)*(now/max);
		}
		else
		{
			return right;
		}
	}

	void Awake() 
	{
		go = gameObject;

		moveQueue = new Queue<moveQueueItem>();
	}
	
	void Update () 
	{
		if (moveQueue == null)
		{
			Awake();
		}
		
		if (scaleflag)
		{
			scaletime += Time.deltaTime;
			// During the animation the z scale stays 1, but the final step sets all three axes to
			// scaleright.
			go.transform.localScale = new Vector3(
				LeftToRight(scaleleft, scaleright, scaletime, scaletimeall),
			    LeftToRight(scaleleft, scaleright, scaletime, scaletimeall), 
			    1.0f);
			
			if (scaletime >= scaletimeall)
			{
				go.transform.localScale = new Vector3(scaleright, scaleright, scaleright);
				scaleflag = false;
			}
		}
		
		if (!moveflag)
		{
			if (moveQueue.Count > 0)
			{
				// The start point is the current position, not the previous target, so an
				// interrupted or moved object still eases smoothly into the next move.
				moveQueueItem q = moveQueue.Dequeue();
				movetime = 0;
				movetimeall = q.time;
				moveleft = go.transform.localPosition;
				moveright = q.right;
				moveflag = true;
			}
		}
		
		if (moveflag)
		{
			movetime += Time.deltaTime;
			
			go.transform.localPosition = new Vector3(
				LeftToRight(moveleft.x, moveright.x, movetime, movetimeall),
				LeftToRight(moveleft.y, moveright.y, movetime, movetimeall),
				LeftToRight(moveleft.z, moveright.z, movetime, movetimeall)
			);
			
			if (movetime >= movetimeall)
			{
				go.transform.localPosition = moveright;
				moveflag = false;
			}
		}
	}
	
	public void AnimationScale(float left, float right, float time)
	{
		if (moveQueue == null)
		{
			Awake();
		}
		// The object snaps to the start scale at once, and a running scale animation is replaced.
		go.transform.localScale = new Vector3(left, left, left);
		scaletime = 0;
		scaletimeall = time;
		scaleleft = left;
		scaleright = right;
		scaleflag = true;
	}
	
	public void AnimationMove(Vector3 right, float time)
	{
		if (moveQueue == null)
		{
			Awake();
		}
		moveQueue.Enqueue(new moveQueueItem(right, time));
	}
}
