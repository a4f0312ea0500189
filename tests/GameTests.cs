/*
 * Tests the 2D climbing game through Host, driving it with timed input scripts and checking
 * physics, grabbing, camera, lighting and save data. Each test instance points
 * PERSISTENT_DATA_PATH at a fresh temporary folder and builds the scene. Its steps pass Host.Play
 * a duration with any held input names, or a command such as NewGame or Quit. Save data persists
 * in that folder until Dispose deletes it, so calling Host.Build again inside a test reloads what
 * the earlier steps saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each test plays the example's scene with its own save folder; the stand-in's scene, input and
/// time are global, so the tests of this one class run one at a time.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own empty save folder.
    /// </summary>
    readonly string saveFolder = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// These properties read Host on every access, so they follow the new player after a test calls
    /// Host.Build again.
    /// </summary>
    static Rigidbody2D Body => Host.player.GetComponent<Rigidbody2D>();
    static Grabber LeftHand => Host.leftHand.GetComponent<Grabber>();
    static Grabber RightHand => Host.rightHand.GetComponent<Grabber>();
    static Vector3 Position => Host.player.transform.position;

    public GameTests()
    {
        // This is set before Host.Build, so the folder is already in the environment when the
        // build runs.
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", saveFolder);
        Host.Build();
    }

    /// <summary>
    /// The recursive delete also removes any save files the test wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(saveFolder, true);

    static void PlaceAt(float x) => Host.player.transform.position = new Vector3(x, 0, 0);

    /// <summary>
    /// This jumps right, flies for 1.4 seconds, then grabs and waits; GrabAWallAndLatch checks that
    /// it ends with both hands latched on the Wall.
    /// </summary>
    static void LatchOnWall()
    {
        Host.Play("0.2 Jump RightArrow");
        Host.Play("1.4");
        Host.Play("0.1 Grab");
        Host.Play("1");
    }

    [Fact]
    public void ChargeAimAndLaunch()
    {
        PlaceAt(2.9f);
        Host.Play("0.1 Grab");
        Host.Play("0.5");
        Assert.True(RightHand.grabbing);
        Host.Play("0.3 Jump");
        // While Jump is held, the Head's world y is below zero.
        Assert.True(GameObject.FindObjectsOfType<Transform>().Single(t => t.name == "Head").position.y < 0);
        Host.Play("0.2");
        Assert.False(RightHand.grabbing);
        // Just after the grab is released, the body has not moved yet; the launch velocity appears
        // one 0.2-second step later.
        Assert.Equal(Vector2.zero, Body.velocity);
        Host.Play("0.2");
        Assert.Equal(0, Body.velocity.x, 0.001);
        Assert.Equal(3.2, Body.velocity.y, 0.05);
        Assert.Equal(1, Host.gameStatus.playerData.jumps);
        // The saved position is where the launch started, 2.9, not where the flight has reached.
        Assert.Equal(new float[] { 2.9f, 0, 0 }, Host.gameStatus.playerData.position);
    }

    [Fact]
    public void SpinInTheAir()
    {
        Host.Play("0.1 Jump");
        Host.Play("0.4");
        Host.Play("0.2 RightArrow");
        Assert.True(Body.angularVelocity < 0);
        // Euler z wraps into 0 to 360, so a small clockwise turn reads above 270 rather than below
        // 0.
        Assert.True(Host.player.transform.eulerAngles.z > 270);
    }

    [Fact]
    public void FoldTheArmsInTheAir()
    {
        HingeJoint2D leftArm = GameObject.FindObjectsOfType<HingeJoint2D>()[0];
        Host.Play("0.1 Jump");
        Host.Play("0.4");
        Host.Play("0.6 Fold");
        Assert.True(Host.launcher.folding);
        // After 0.6 seconds of Fold, the arm hinge sits at 150 degrees; once folding ends, the
        // motor is off and the angle relaxes to between -20 and 0.
        Assert.Equal(150, leftArm.jointAngle);
        Assert.False(LeftHand.collider.enabled || RightHand.collider.enabled);
        Host.Play("0.3");
        Assert.False(Host.launcher.folding);
        Assert.True(LeftHand.collider.enabled && RightHand.collider.enabled);
        Assert.False(leftArm.useMotor);
        Assert.InRange(leftArm.jointAngle, -20, 0);
    }

    [Fact]
    public void GrabAWallAndLatch()
    {
        LatchOnWall();
        Rigidbody2D wall = GameObject.FindObjectsOfType<Rigidbody2D>().Single(b => b.name == "Wall");
        Assert.True(Host.launcher.latching && LeftHand.grabbing && RightHand.grabbing);
        Assert.True(RightHand.grabFixedJoint.enabled);
        Assert.Same(wall, RightHand.grabFixedJoint.connectedBody);
        Assert.Equal(RigidbodyConstraints2D.FreezeAll, Body.constraints);
        Assert.Equal(Vector2.zero, Body.velocity);
    }

    [Fact]
    public void LetGo()
    {
        LatchOnWall();
        Host.Play("0.1 Ungrab");
        Assert.False(Host.launcher.grabbing || Host.launcher.latching || LeftHand.grabbing || RightHand.grabbing);
        Assert.False(RightHand.grabFixedJoint.enabled);
        Assert.Null(RightHand.grabFixedJoint.connectedBody);
        // Releasing resets the hand's grab radius to 0.5.
        Assert.Equal(0.5f, RightHand.grabRadius);
        Assert.Equal(RigidbodyConstraints2D.None, Body.constraints);
    }

    [Fact]
    public void WalkOnABlock()
    {
        Host.Play("0.1 Ungrab");
        Host.Play("1 RightArrow");
        Assert.Equal(1, Position.x, 0.001);
        // After walking, the player is parented under the Ground object.
        Assert.Equal("Ground", Host.player.transform.parent.name);
        Host.Play("0.1 Jump");
        // Turning the body upside down mid-charge checks that launching resets the rotation to 0.
        Host.player.transform.eulerAngles = new Vector3(0, 0, 180);
        Host.Play("0.4");
        Assert.True(Host.launcher.launching);
        Assert.Equal(0, Host.player.transform.eulerAngles.z);
    }

    [Fact]
    public void CameraFollowsAPlayerWhoLeavesTheView()
    {
        Host.Play("1 Jump RightArrow");
        Host.Play("1.5");
        Vector3 camera = Host.camera.transform.position;
        Assert.True(Position.x > 9);
        // Once the player passes x = 9, the camera sits on the player's x and y at z = -10.
        Assert.Equal((Position.x, Position.y, -10f), (camera.x, camera.y, camera.z));
    }

    [Fact]
    public void ResumeWhereTheLastLaunchBegan()
    {
        Host.Play("0.1 Ungrab");
        Host.Play("1 RightArrow");
        Host.Play("0.1 Jump");
        Host.Play("1");
        // Rebuilding reads the same save folder, so the player returns to x = 1, where this launch
        // began.
        Host.Build();
        Assert.Equal(1, Position.x, 0.001);
        Assert.Equal(0, Position.y, 0.001);
        Assert.Equal(1, Host.gameStatus.playerData.jumps);
    }

    [Fact]
    public void NewGame()
    {
        Host.Play("0.1 Jump");
        Host.Play("1");
        // NewGame clears the progress, so the rebuild after it starts with 0 jumps.
        Host.Play("NewGame");
        Host.Build();
        Assert.Equal(0, Host.gameStatus.playerData.jumps);
        Assert.Equal(0, Position.y);
    }

    [Fact]
    public void QuitToTheSelectScene()
    {
        Host.Play("Quit");
        Assert.Equal("Select", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void Popper()
    {
        Assert.False(Host.popperAnimator.GetBool("playerNear"));
        Host.Play("0.1 Ungrab");
        Host.Play("1 RightArrow");
        Assert.True(Host.popperAnimator.GetBool("playerNear"));
        Host.Play("0.5 LeftArrow");
        Assert.False(Host.popperAnimator.GetBool("playerNear"));
    }

    [Fact]
    public void ProximityFade()
    {
        // At the start the sign's alpha is 1 - 2.5/4 = 0.375; at x = -2.5 it reaches full opacity
        // after one frame.
        Assert.Equal(1 - 2.5 / 4, Host.sign.color.a, 0.001);
        PlaceAt(-2.5f);
        Host.Play("0.02");
        Assert.Equal(1, Host.sign.color.a, 0.001);
    }

    [Fact]
    public void LightPulse()
    {
        List<float> intensities = new List<float>();
        // 600 frames of 0.02 seconds cover 12 seconds of the pulse.
        for (int frame = 0; frame < 600; frame++)
        {
            Host.Play("0.02");
            intensities.Add(Host.lamp.GetComponent<Light>().intensity);
        }
        int top = intensities.FindIndex(i => i >= 3);
        // The search starts at the peak, so bottom is the first dim frame after it.
        int bottom = intensities.FindIndex(top, i => i <= 1);
        // Index 45 is read after the 46th step, 0.92 seconds in.
        Assert.Equal(1, intensities[45]);
        Assert.True(top > 0 && bottom > top);
        // Rising above 1.1 after the dip shows the pulse repeats.
        Assert.True(intensities.Skip(bottom).Max() > 1.1);
    }

    [Fact]
    public void LaunchAimAndPowerRules()
    {
        // The horizontal share of the launch velocity: -1 left, 1 right; and the speed.
        (double across, double speed) Launch(string held, int inverse = 0)
        {
            // Each call rebuilds, so every launch starts from the same state.
            Host.Build();
            PlayerPrefs.SetInt("Inverse", inverse);
            Host.Play(held);
            Host.Play("0.4");
            // x over the magnitude is the cosine of the launch angle; rounding to three places
            // lets a purely horizontal launch compare equal to exactly -1 or 1.
            return (Math.Round(Body.velocity.x / Body.velocity.magnitude, 3), Body.velocity.magnitude);
        }

        Assert.Equal(-1, Launch("0.2 Jump LeftArrow").across);
        Assert.Equal(1, Launch("0.2 Jump RightArrow").across);
        // With Inverse set to 1, holding LeftArrow launches to the right.
        Assert.Equal(1, Launch("0.2 Jump LeftArrow", 1).across);
        // A 2-second charge gives a speed between 10 and 10.3.
        Assert.InRange(Launch("2 Jump").speed, 10, 10.3);
    }

    [Fact]
    public void FallCountedOnlyMoreThanHalfAUnitBelowTheLastStart()
    {
        // The first start is at 0; -0.4 is only 0.4 below it, so it is no fall; -1 is 0.6 below
        // -0.4, so it counts as one fall.
        foreach (float y in new[] { 0, -0.4f, -1f })
        {
            Host.player.transform.position = new Vector3(0, y, 0);
            // Calling Jump directly skips input, and each call counts a jump, giving 3.
            Host.launcher.Jump(0, 0);
        }
        Assert.Equal(3, Host.gameStatus.playerData.jumps);
        Assert.Equal(1, Host.gameStatus.playerData.falls);
    }

    [Fact]
    public void SpinIsCappedAt360DegreesASecond()
    {
        Host.Play("0.1 Jump");
        Host.Play("0.4");
        Host.Play("1 RightArrow");
        // The range allows up to 20 degrees a second above the cap; negative is clockwise.
        Assert.InRange(Body.angularVelocity, -380, -360);
        Host.Play("2 LeftArrow");
        Assert.InRange(Body.angularVelocity, 360, 380);
    }

    [Fact]
    public void GrabRefusedWhileTheHandIsInsideTheWall()
    {
        // At x = 3.4 only the left hand is able to take hold.
        PlaceAt(3.4f);
        Host.Play("0.1 Grab");
        Assert.False(RightHand.grabbing);
        Assert.True(LeftHand.grabbing);
    }

    [Fact]
    public void GrabTimerLetsGoWhenNoLatchCame()
    {
        Host.Play("0.1 Ungrab");
        PlaceAt(2.9f);
        Host.Play("0.1 Grab");
        Assert.True(RightHand.grabbing && !LeftHand.grabbing);
        Host.Play("1");
        // Holding on without latching tints the player gray; 3.5 seconds later the grab ends and
        // the tint returns to white.
        Assert.Equal(Color.gray, Host.player.GetComponent<SpriteRenderer>().color);
        Host.Play("3.5");
        Assert.False(RightHand.grabbing || Host.launcher.grabbing);
        Assert.Equal(Color.white, Host.player.GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void FirstHandTooFarFromTheBodyLetsGo()
    {
        PlaceAt(5.1f);
        Host.Play("0.1 Grab");
        Assert.True(LeftHand.grabbing);
        // Moving the hand to x = 10 takes it far from the body, and it lets go within one frame.
        Host.leftHand.transform.position = new Vector3(10, 0, 0);
        Host.Play("0.02");
        Assert.False(LeftHand.grabbing);
    }

    [Fact]
    public void WalkingBlockedWhileLatchingOrLaunching()
    {
        Host.Play("0.5 RightArrow");
        // At the start, RightArrow does not move the player until Ungrab is played.
        Assert.Equal(0, Position.x);
        Host.Play("0.1 Ungrab");
        Host.Play("0.1 Jump");
        Host.Play("0.4");
        Host.Play("0.5 RightArrow");
        Assert.Equal(0, Position.x, 0.001);
        Assert.False(Host.launcher.walking);
    }

    [Fact]
    public void StartWithNoSaveBeginsFresh()
    {
        // Building alone writes no save file.
        Assert.Empty(Directory.GetFiles(saveFolder));
        Assert.Equal(Vector3.zero, Position);
        Assert.Equal(0, Host.gameStatus.playerData.jumps);
    }
}
