/*
 * Drives the player through the harness with held axes and checks the expected speeds, camera
 * heights, field of view, jumps, wall hangs, box and ladder climbs. Each test starts a fresh city
 * whose ships are moved out of reach.
 */
using UnityEngine;
using Xunit;
using static Harness;

public class MovementTests
{
	[Fact]
	public void WalkSprintAndCrouchSetSpeedHeightAndFieldOfView()
	{
		StartWithoutShips();
		Run(20);
		Run(25, "MoveX", -1f);
		Assert.Equal(8f, Levels.Player.rigidbody.velocity.z, 2);
		Assert.Equal(0f, Levels.Player.rigidbody.velocity.x, 2);
		float z = Player.position.z;
		Run(50, "MoveX", -1f);
		// Fifty frames of 0.02 s make one second, so at 8 units a second the player should cover 8
		// units.
		Assert.Equal(8f, Player.position.z - z, 1);

		// Speed is held for a single frame, yet the next 50 frames still expect 16, so sprint is
		// expected to stay on once started.
		Run(1, "MoveX", -1f, "Speed", 1f);
		Run(50, "MoveX", -1f);
		Assert.Equal(16f, Levels.Player.rigidbody.velocity.z, 2);
		Assert.Equal(90f, Player.Find("Camera").camera.fieldOfView, 0);

		Run(30, "MoveX", -1f, "Vertical", -1f);
		Assert.Equal(4f, Levels.Player.rigidbody.velocity.z, 2);
		Run(30, "Vertical", -1f);
		// Crouched, the camera is expected 2 above the player's position, and after 30 idle frames
		// back at 4.4.
		Assert.Equal(2f, Player.Find("Camera").position.y - Player.position.y, 1);
		Run(30);
		Assert.Equal(4.4f, Player.Find("Camera").position.y - Player.position.y, 1);
	}
}

public class ClimbTests
{
	[Fact]
	public void JumpRisesFallsAndLandsThenWalksAgain()
	{
		StartWithoutShips();
		Run(10);
		Run(1, "Vertical", 1f);
		float top = 0f;
		// 150 frames are 3 seconds, enough for the jump to rise, fall and end back at height 0.
		for (int i = 0; i < 150; i++)
		{
			Run(1);
			top = Mathf.Max(top, Player.position.y);
		}
		Assert.InRange(top, 4f, 6f);
		Assert.Equal(0f, Player.position.y, 3);
		Run(25, "MoveX", -1f);
		Assert.Equal(8f, Levels.Player.rigidbody.velocity.z, 2);
	}

	[Fact]
	public void JumpAtAWallHangsWithTheHeadAtItsTopAndJumpingAgainClimbsOnto()
	{
		StartWithoutShips();
		PlacePlayer(new Vector3(14f, 0f, 6.5f));
		Run(10, "Vertical", 1f);
		Assert.True(Levels.Player.rigidbody.isKinematic);
		// The standing camera sits 4.4 above the player's position, so this puts it at height 5,
		// the level the climb later ends on.
		Assert.Equal(5f, Player.position.y + 4.4f, 2);
		Assert.Equal(8f - 1.2f, Player.position.z, 2);
		Assert.False(Movement.GetBeingNormal());

		Run(10);
		Run(60, "Vertical", 1f);
		Run(20);
		Assert.False(Levels.Player.rigidbody.isKinematic);
		Assert.Equal(5f, Player.position.y, 2);
		Assert.InRange(Player.position.z, 8f, 20f);
	}

	[Fact]
	public void ARoofAboveTheLedgeLeavesItHangingButNotClimbable()
	{
		StartWithoutShips();
		Levels.Tower.transform.position = new Vector3(14f, 16.5f, 12.5f);
		PlacePlayer(new Vector3(14f, 0f, 6.5f));
		Run(10, "Vertical", 1f);
		Run(10);
		Run(30, "Vertical", 1f);
		Assert.True(Levels.Player.rigidbody.isKinematic);
		Assert.Equal(5f, Player.position.y + 4.4f, 2);
	}

	[Fact]
	public void JumpAtAWaistHighBoxClimbsStraightOntoIt()
	{
		StartWithoutShips();
		PlacePlayer(new Vector3(-10f, 0f, 10.5f));
		Run(60, "Vertical", 1f);
		Assert.Equal(2f, Player.position.y, 2);
		Assert.InRange(Player.position.z, 12f, 16f);
	}

	[Fact]
	public void WalkingIntoTheLadderClimbsItAndEndsOnTheRoof()
	{
		StartWithoutShips();
		PlacePlayer(new Vector3(3f, 0f, 14f));
		// TurnRight(90) holds TurnX for 18 frames at 5 degrees each, then runs 2 idle frames.
		TurnRight(90);
		Run(60, "MoveX", -1f);
		Assert.True(Levels.Player.rigidbody.isKinematic);
		Assert.Equal(6.8f, Player.position.x, 2);
		Run(1, "Vertical", 1f);
		Run(60, "MoveX", -1f);
		Assert.False(Levels.Player.rigidbody.isKinematic);
		Assert.Equal(5f, Player.position.y, 2);
		Assert.InRange(Player.position.x, 8f, 20f);
	}
}
