/*
 * Checks game rules through a scripted harness. Each scenario reloads the level with Play.Level,
 * places named characters at x/z positions with Play.Put, and advances time or sends input with
 * Play.Do. It then asserts on sounds heard, animation states, positions and whether objects can be
 * found. Tests that run two scenarios call Play.Level again so the second one starts clean.
 */
using System;
using UnityEngine;
using Xunit;

public class RuleTests
{
	/// <summary>
	/// Reloads the level, lets setup place characters, waits 0.4 seconds and reports whether a fire
	/// sound was heard; a shot in that window counts as the guard having seen someone.
	/// </summary>
	static bool SentrySees(Action setup)
	{
		Play.Level();
		setup();
		Play.Do("wait 0.4");
		return Play.Heard("sound fire");
	}

	[Fact]
	public void GuardSeesOnlyAnOpenPlayerInItsConeAndRange()
	{
		Assert.True(SentrySees(() => Play.Put("Shooter", 9, 16)));
		// These two positions are expected to fall outside the guard's cone or range.
		Assert.False(SentrySees(() => Play.Put("Shooter", 7.5f, 9)));
		Assert.False(SentrySees(() => Play.Put("Shooter", 6, 21)));
		Assert.False(SentrySees(() =>
		{
			Play.Put("Shooter", 6, 17);
			Play.Put("Wall", 6, 14);
		}));
		// Deactivating the H_Male child of Male01 is expected to keep the guard from reacting.
		Assert.False(SentrySees(() => Play.Put("Hider", 6, 17).transform.Find("Male01/H_Male").gameObject.SetActive(false)));
		// A head material named male02a is likewise expected to go unseen.
		Assert.False(SentrySees(() => Play.Put("Mimic", 6, 17).transform.Find("Male01/H_Male").GetComponent<Renderer>().material = new Material { name = "male02a" }));
	}

	[Fact]
	public void GuardShootsTheNearestPlayer()
	{
		Play.Level();
		Play.Put("Shooter", 6, 18);
		// Mimic is placed so that it, not Shooter, is the one shot; Shooter must stay Idle.
		Play.Put("Mimic", 5, 16);
		Play.Do("wait 2.5");
		Assert.Equal("Death", GameObject.Find("Mimic/Male01").GetComponent<Animation>().current);
		Assert.Equal("Idle", GameObject.Find("Shooter/Male01").GetComponent<Animation>().current);
	}

	[Fact]
	public void ChasingGuardGivesUpWaitsAndWalksBack()
	{
		Play.Level();
		Transform patrol = GameObject.Find("Patrol").transform;
		Vector3 post = new Vector3(-6, 0, 18);
		// A point 7.5 units ahead of the patrol along its facing, so the patrol notices and
		// chases.
		Vector3 ahead = patrol.position + patrol.forward * 7.5f;
		Play.Put("Shooter", ahead.x, ahead.z);
		Play.Do("wait 0.8");
		Assert.True(Vector3.Distance(patrol.position, ahead) < 6.5f);
		// Moving Shooter away is what makes the guard lose its target.
		Play.Put("Shooter", 2, 0);
		Play.Do("wait 0.5");
		Vector3 lost = patrol.position;
		// An unchanged position after 3 seconds shows the guard waits before returning.
		Play.Do("wait 3");
		Assert.Equal(lost, patrol.position);
		float nearest = float.MaxValue;
		// 200 steps of 0.02 seconds cover 4 seconds. The test keeps the closest approach to the
		// post, so it passes whether the guard stops at the post or only passes it.
		for (int i = 0; i < 200; i++)
		{
			Play.Do("wait 0.02");
			nearest = Math.Min(nearest, Vector3.Distance(patrol.position, post));
		}
		Assert.InRange(nearest, 0, 0.1f);
		Assert.False(Play.Heard("sound shot"));
	}

	[Fact]
	public void ActionsNeedRangeAndLineOfSight()
	{
		Play.Level();
		// From this spot the click gets neither fire nor cancel, so nothing happens.
		Play.Put("Shooter", 6, 7.5f);
		Play.Do("press select Shooter", "point Sentry", "click");
		Assert.False(Play.Heard("sound fire") || Play.Heard("sound cancel"));
		Play.Put("Shooter", 6, 9);
		// With Hider at (6, 10.5) the click is refused with a cancel sound.
		Play.Put("Hider", 6, 10.5f);
		Play.Do("click");
		Assert.True(Play.Heard("sound cancel"));
		Assert.False(Play.Heard("sound fire"));

		Play.Level();
		Play.Put("Hider", -4, -1);
		Play.Put("Mimic", -4, 0.5f);
		Play.Do("press select Hider", "point Crate", "click");
		Assert.True(Play.Heard("sound cancel"));
		Assert.False(Play.Heard("sound shapeshift"));
	}

	[Fact]
	public void StandingGuardInMale02bRefusesItsLookButNotOnceDown()
	{
		Play.Level();
		Play.Put("Mimic", 6, 9);
		Play.Do("press select Mimic", "point Sentry", "click");
		Assert.False(Play.Heard("sound shapeshift"));
		// Killing the guard directly lets the same click succeed and copy its male02b look.
		GameObject.Find("Sentry").GetComponent<Guard>().Death();
		Play.Do("click");
		Assert.True(Play.Heard("sound shapeshift"));
		Assert.StartsWith("male02b", Play.Skin("Mimic/Male01/H_Male").name);
	}

	[Fact]
	public void DoorCountsOnlyPlayersOfItsTypeAndMaterial()
	{
		Play.Level();
		Door door = GameObject.Find("Exit").GetComponent<Door>();
		// Only type "2" counts, so Hider leaves the exit dark and Mimic lights it until it walks
		// off.
		door.targetType = "2";
		Play.Put("Hider", 8, 28);
		Play.Do("wait 1.1");
		Assert.Null(GameObject.Find("ExitLight"));
		Play.Put("Mimic", 8, 28);
		Play.Do("wait 1.1");
		Assert.NotNull(GameObject.Find("ExitLight"));
		Play.Put("Mimic", 0, 0);
		Play.Do("wait 1.1");
		Assert.Null(GameObject.Find("ExitLight"));

		door.targetType = "";
		// With no type set, the door checks material instead: Shooter fails, while a Mimic whose
		// head material is male02a passes.
		door.targetMat = new Material { name = "male02" };
		Play.Put("Shooter", 8, 28);
		Play.Do("wait 1.1");
		Assert.Null(GameObject.Find("ExitLight"));
		Play.Put("Mimic", 0, 0).transform.Find("Male01/H_Male").GetComponent<Renderer>().material = new Material { name = "male02a" };
		Play.Put("Mimic", 8, 28);
		Play.Do("wait 1.1");
		Assert.NotNull(GameObject.Find("ExitLight"));
	}

	[Fact]
	public void TriggerTakesItsTypeAndWithTakeAllWaitsForEveryone()
	{
		Play.Level();
		SetEnabled cell = GameObject.Find("Cell").GetComponent<SetEnabled>();
		// Type "3" means Shooter triggers the cell and Hider does not.
		cell.targetType = "3";
		Play.Put("Hider", 8, 3);
		Play.Do("wait 1.1");
		Assert.Null(GameObject.Find("Prisoner"));
		Play.Put("Shooter", 8, 3);
		Play.Do("wait 1.1");
		Assert.NotNull(GameObject.Find("Prisoner"));

		Play.Level();
		// With takeAll, two players on the cell are not enough; the Prisoner appears only once
		// Shooter joins.
		GameObject.Find("Cell").GetComponent<SetEnabled>().takeAll = true;
		Play.Put("Hider", 8, 3);
		Play.Put("Mimic", 8, 3);
		Play.Do("wait 1.1");
		Assert.Null(GameObject.Find("Prisoner"));
		Play.Put("Shooter", 8, 3);
		Play.Do("wait 1.1");
		Assert.NotNull(GameObject.Find("Prisoner"));
	}

	[Fact]
	public void OnlyListedPlayersCanBeSelected()
	{
		Play.Level();
		// Prisoner starts inactive, so it is found through Engine.objects and switched on before
		// trying to select it.
		Engine.objects.Find(g => g.name == "Prisoner").SetActive(true);
		Play.Do("point Prisoner", "click");
		Assert.False(Play.Heard("sound select"));
	}

	[Fact]
	public void CameraFollowsXOnlyWithoutConstraintX()
	{
		Play.Level();
		GameObject.Find("Main Camera").GetComponent<ControlManager>().constraintX = false;
		// With constraintX off, the camera is expected to settle on an x near -2 after following
		// Hider for 4 seconds.
		Play.Do("press select Hider", "wait 4");
		Assert.InRange(GameObject.Find("Main Camera").transform.position.x, -2.1f, -1.9f);
	}
}
