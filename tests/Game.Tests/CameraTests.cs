using UnityEngine;
using Xunit;

public class CameraTests : GameTest
{
	readonly IgCamera camera;
	readonly IgCameraBounds bounds;

	// The level's camera as its scene holds it: the input, the camera rig and the level's camera bounds (a square
	// of 40 by 40 on the ground and a flat height map of 20 by 20 cells), handed to the camera by their prefab reference
	public CameraTests()
	{
		IgApp.SkipDefaultStart();
		IgTutorialHacks.ResetAll();
		new GameObject("Input").AddComponent<IgInput>();
		camera = new GameObject("Camera").AddComponent<IgCamera>();
		GameObject obj = new GameObject("CameraBounds");
		// The object stays inactive until its bounds and prefab reference are filled. Unity calls
		// Awake and OnEnable of components on an inactive object only when it is activated, so
		// they see the data already set.
		obj.SetActive(false);
		bounds = obj.AddComponent<IgCameraBounds>();
		bounds.convex.Add(new[] { new Vector2(0, 0), new Vector2(40, 0), new Vector2(40, 40), new Vector2(0, 40) });
		// 20 by 20 cells of size 2 cover the same 40 by 40 square as the convex bounds.
		bounds.heightMap.Init(new IgCoord(0, 0), new IgCoord(19, 19), 2);
		obj.GetComponent<IgSingletonPrefabRef>().singleton = "IgCamera";
		obj.SetActive(true);
	}

	// the point of the ground the camera looks at through the middle of the screen
	Vector3 LookedAt()
	{
		return IgCameraUtils.ProjectScreenPointOnPlane(camera.camera, IgUtils.GetScreenCenter());
	}

	static void Near(Vector3 expected, Vector3 actual, float precision = 0.01f)
	{
		Assert.True((expected - actual).magnitude < precision, "expected " + expected + ", actual " + actual);
	}

	// A mission script's camera move: look at a point while zooming out, both in one second of game time
	[Fact]
	public void ScriptedMoveReachesItsTargetOverGameTime()
	{
		EngineHost.RunFrames(1);
		// Before any move the camera looks at the origin.
		Near(Vector3.zero, LookedAt());
		float height = camera.transform.position.y;

		IgCameraThread thread = IgCamera.Script(new IgCameraLookAt(new Vector3(10, 0, 20), 1f) & new IgCameraZoom(0f, 1f));
		EngineHost.RunFrames(15);
		Assert.False(camera.IsIdle());
		// Partway through the move: the target's z lies between 5 and 15 on its way from 0 to 20.
		Assert.InRange(camera.state.target.z, 5f, 15f);
		Assert.InRange(camera.state.zoom, 0.1f, 0.5f);

		EngineHost.RunFrames(16);
		Assert.True(thread.finished);
		Assert.True(camera.IsIdle());
		Near(new Vector3(10, 0, 20), camera.state.target);
		Assert.Equal(0f, camera.state.zoom);
		Near(new Vector3(10, 0, 20), LookedAt());
		// Zoom 0 is the farthest out, so the camera stands more than 10 higher than at the start.
		Assert.True(camera.transform.position.y > height + 10f);
	}

	// A thread runs its tasks one after another; a script stops the threads but the all-time one; an exclusive
	// thread holds the others until it ends
	[Fact]
	public void ThreadsRunTheirTasksInTurnAndGiveWayToScriptsAndExclusiveThreads()
	{
		EngineHost.RunFrames(1);
		IgCameraThread thread = camera.AddThread(new IgCameraLookAt(new Vector3(10, 0, 0), 0.5f), new IgCameraWait(0.5f), new IgCameraLookAt(new Vector3(10, 0, 10), 0.5f));
		EngineHost.RunFrames(20);
		Near(new Vector3(10, 0, 0), camera.state.target);
		EngineHost.RunFrames(10);
		// The target holds at (10, 0, 0) through the wait, before the second look starts.
		Near(new Vector3(10, 0, 0), camera.state.target);
		EngineHost.RunFrames(20);
		Near(new Vector3(10, 0, 10), camera.state.target);
		Assert.True(thread.finished);

		IgCameraThread background = camera.AddAllTimeThread(new IgCameraWait(100f));
		IgCameraThread old = camera.AddThread(new IgCameraLookAt(new Vector3(30, 0, 30), 1f), new IgCameraZoom(1f, 1f));
		EngineHost.RunFrames(5);
		IgCamera.Script(new IgCameraLookAt(new Vector3(20, 0, 10), 0.5f));
		EngineHost.RunFrames(40);
		// The script ends the old thread before it reaches (30, 0, 30). The zoom goes back to the
		// player's zoom.
		Assert.True(old.finished);
		Assert.False(background.finished);
		Near(new Vector3(20, 0, 10), camera.state.target);
		Assert.Equal(camera.common.userZoom, camera.state.zoom);
		Assert.True(camera.IsIdle());

		IgCameraThread held = camera.AddThread(new IgCameraLookAt(new Vector3(0, 0, 0), 0.5f));
		IgCameraThread exclusive = camera.AddExclusiveThread(new IgCameraZoom(0f, 0.5f));
		EngineHost.RunFrames(10);
		Assert.False(exclusive.finished);
		// The held thread has not moved the target at all while the exclusive thread runs.
		Assert.Equal(new Vector3(20, 0, 10), camera.state.target);
		EngineHost.RunFrames(10);
		Assert.True(exclusive.finished);
		Assert.Equal(0f, camera.state.zoom);
		EngineHost.RunFrames(20);
		Assert.True(held.finished);
		Near(Vector3.zero, camera.state.target);
	}

	// The camera keeps its target within the level's bounds: out of them it springs back, a look at a point
	// outside stops at the edge; the height map keeps it from zooming in under its height over the ground
	[Fact]
	public void BoundsAndHeightMapHoldTheCamera()
	{
		EngineHost.RunFrames(1);
		camera.state.target = new Vector3(50, 0, 20);
		EngineHost.RunFrames(1);
		Assert.True(camera.outsideBounds);
		// On its first frame out of bounds, the target is held at overBounds past the edge at x =
		// 40. It then springs back to the edge.
		Assert.Equal(40f + camera.common.overBounds, camera.state.target.x, 3);
		EngineHost.RunFrames(30);
		Assert.False(camera.outsideBounds);
		Near(new Vector3(40, 0, 20), camera.state.target);

		camera.AddThread(new IgCameraLookAt(new Vector3(20, 0, -30), 0.5f));
		EngineHost.RunFrames(20);
		Near(new Vector3(20, 0, 0), camera.state.target);
		// A point outside is clamped to the nearest edge: z = -30 becomes 0.
		Near(new Vector3(20, 0, 0), camera.ClampInBounds(new Vector3(20, 0, -30)));

		// zoomed in to the full on a flat ground; then a tall block stands under the camera
		camera.AddThread(new IgCameraZoom(1f, 0.1f));
		EngineHost.RunFrames(5);
		Assert.Equal(1f, camera.state.zoomLimit);
		for(int row = 0; row < 20; ++row)
		{
			for(int col = 0; col < 20; ++col)
				bounds.heightMap.SetHeight(new IgCoord(row, col), 4f);
		}
		EngineHost.RunFrames(2);
		// With the ground raised to 4, the zoom limit falls gradually, not in one frame.
		Assert.InRange(camera.state.zoomLimit, 0.9f, 0.99f);
		EngineHost.RunFrames(60);
		float limit = camera.state.zoomLimit;
		Assert.InRange(limit, 0.1f, 0.9f);
		// The limit holds the camera's height, while the zoom value itself stays at 1.
		Assert.Equal(1f, camera.state.zoom);
		float low = camera.transform.position.y;
		// The camera never comes below the ground height of 4 plus minHeight, with 0.1 of
		// tolerance.
		Assert.True(low >= 4f + camera.common.minHeight - 0.1f, "camera at " + low);
	}

	// A camera animation of the level (as the sea's sway plays for the player's units): its animator starts with the
	// level and holds the camera while the clip plays; when the clip of a second has run out, its sway fades out
	// within a second and the camera is idle again
	[Fact]
	public void CameraAnimationEndsAfterItsClipAndLeavesTheCameraIdle()
	{
		EngineHost.RunFrames(1);
		GameObject sway = new GameObject("CameraAnimation");
		sway.AddComponent<Animation>().clip = new AnimationClip { name = "sway" };
		sway.AddComponent<IgCameraAnimator>().autoActivate = true;
		EngineHost.RunFrames(15);
		Assert.True(sway.animation.isPlaying);
		Assert.False(camera.IsIdle());

		EngineHost.RunFrames(20);
		Assert.False(sway.animation.isPlaying);
		EngineHost.RunFrames(40);
		Assert.True(camera.IsIdle());
	}

	// An explosion's FX object shakes the camera on its start for the length of its curve; a recoil pushes it along
	// the shot; then the camera stands where it stood
	[Fact]
	public void ExplosionShakesAndRecoilPushesTheCameraForAWhile()
	{
		EngineHost.RunFrames(1);
		Vector3 rest = camera.transform.position;

		GameObject fx = new GameObject("FX_Explosion");
		fx.AddComponent<IgCameraFxExplosion>().parameters = new IgCameraExplosion.Desc();
		float moved = 0;
		for(int frame = 0; frame < 25; ++frame)
		{
			EngineHost.RunFrame();
			moved = Mathf.Max(moved, (camera.transform.position - rest).magnitude);
		}
		Assert.True(moved > 0.05f, "shaken by " + moved);
		Assert.False(camera.IsIdle());
		EngineHost.RunFrames(10);
		Assert.True(camera.IsIdle());
		// The shake leaves the camera at exactly its resting position.
		Assert.Equal(rest, camera.transform.position);

		IgCameraFxRecoil recoil = new GameObject("Weapon").AddComponent<IgCameraFxRecoil>();
		recoil.parameters = new IgCameraRecoil.Desc();
		recoil.Fire(Vector3.forward);
		EngineHost.RunFrames(16);
		// Fired along +z, the recoil pushes along the shot only: x stays where it was.
		Assert.True((camera.transform.position - rest).z > 0.05f);
		Assert.Equal(0f, (camera.transform.position - rest).x, 3);
		EngineHost.RunFrames(20);
		Assert.Equal(rest, camera.transform.position);
	}

	// The player's control (the task the combat HUD runs): the ground under the finger follows the finger, the
	// camera glides on after a quick drag and stops; the scroll zooms; tutorials can block both
	[Fact]
	public void PlayerDragsAndZoomsTheCamera()
	{
		camera.state.target = new Vector3(20, 0, 20);
		camera.AddThread(new IgCameraUserControl());
		EngineHost.RunFrames(1);
		Vector2 center = IgUtils.GetScreenCenter();
		Vector3 grabbed = LookedAt();

		camera.OnPanStart(center);
		camera.OnPanMove(center + new Vector2(200, 100));
		EngineHost.RunFrames(30);
		Vector3 screen = camera.camera.WorldToScreenPoint(grabbed);
		// One pixel of tolerance: the grabbed ground point follows the finger's 200 by 100 pixel
		// move.
		Near(new Vector3(center.x + 200, center.y + 100, 0), new Vector3(screen.x, screen.y, 0), 1f);
		camera.OnPanEnd(center + new Vector2(200, 100));
		Vector3 left = camera.state.target;
		EngineHost.RunFrames(10);
		// After a slow drag the camera does not glide on.
		Near(left, camera.state.target);
		Assert.True(camera.IsIdle());

		// a quick drag let go while the camera still moves
		camera.OnPanStart(center);
		camera.OnPanMove(center - new Vector2(300, 0));
		// Only two frames for 300 pixels make the drag quick enough to glide.
		EngineHost.RunFrames(2);
		camera.OnPanEnd(center - new Vector2(300, 0));
		Vector3 released = camera.state.target;
		EngineHost.RunFrames(2);
		Vector3 gliding = camera.state.target - released;
		Assert.True(gliding.magnitude > 0.5f);
		EngineHost.RunFrames(60);
		Vector3 stopped = camera.state.target;
		// The travel along the glide's direction exceeds the first two frames of it, so the camera
		// went on gliding before it stopped.
		Assert.True(Vector3.Dot(stopped - released, gliding) > gliding.sqrMagnitude);
		EngineHost.RunFrames(10);
		Assert.Equal(stopped, camera.state.target);

		float zoom = camera.state.zoom;
		camera.OnScroll(0.25f);
		EngineHost.RunFrames(3);
		// The scroll is added straight to the zoom, and the player's zoom follows it.
		Assert.Equal(zoom + 0.25f, camera.state.zoom, 3);
		Assert.Equal(camera.state.zoom, camera.common.userZoom);

		IgTutorialHacks.blockCameraMove = true;
		IgTutorialHacks.blockCameraZoom = true;
		camera.OnPanStart(center);
		camera.OnPanMove(center + new Vector2(200, 0));
		camera.OnScroll(-0.5f);
		EngineHost.RunFrames(10);
		Assert.Equal(stopped, camera.state.target);
		Assert.Equal(zoom + 0.25f, camera.state.zoom, 3);
		// The tutorial flags are static and would carry into the other tests.
		IgTutorialHacks.ResetAll();
	}

	// the unit's bounds on the screen lie in the focus area (the focus brings them to its edge, to the pixel)
	internal static bool InFocus(IgUnit unit)
	{
		Rect area = IgCamera.i.focus.area;
		Rect rect = IgCameraUtils.UnitScreenBounds(IgCamera.i.camera, unit);
		// One pixel of slack on each side, since the focus brings the bounds to the edge of the
		// area.
		return rect.xMin > area.xMin - 1 && rect.xMax < area.xMax + 1 && rect.yMin > area.yMin - 1 && rect.yMax < area.yMax + 1;
	}

	// The combat HUD focuses the camera on a selected unit: it moves just so far that the unit stands in the focus
	// area of the screen; a following focus keeps a walking unit there
	[Fact]
	public void FocusBringsTheUnitIntoTheFocusAreaAndFollowsIt()
	{
		BattleScene level = new BattleScene(new[] { "....................", "....................", "...................." });
		IgUnit unit = level.Unit(1, 4);
		EngineHost.RunFrames(1);
		Assert.False(InFocus(unit));

		IgCameraThread thread = camera.AddThread(new IgCameraFocusOnUnit(unit, 0.5f));
		EngineHost.RunFrames(20);
		Assert.True(thread.finished);
		Assert.True(InFocus(unit));
		Vector3 focused = camera.state.target;
		// The camera moves only as far as the focus needs, staying within 5 of its start at the
		// origin.
		Assert.True(focused.magnitude < 5f);
		// not moved on when the unit already is in focus
		camera.AddThread(new IgCameraFocusOnUnit(unit, 0.5f));
		EngineHost.RunFrames(20);
		Near(focused, camera.state.target);

		// true makes the focus follow the unit while it walks.
		camera.AddThread(new IgCameraFocusOnUnit(unit, true, 0.5f));
		for(int col = 5; col < 16; ++col)
		{
			unit.SetupPositionCoord(new IgCoord(1, col));
			EngineHost.RunFrames(20);
			Assert.True(InFocus(unit), "lost at " + col);
		}
	}
}
