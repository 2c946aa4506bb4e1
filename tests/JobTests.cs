/*
 * Exercises the enemy AI and its weapons through ExampleScene, one scenario per test, by advancing
 * the engine loop frame by frame. Play rebuilds the whole scene, so a test can replay from scratch
 * partway through. RunUntil turns timing rules into bounds: a condition must hold within a number
 * of simulated seconds. Non-public fields such as the current weapon, crouch flag, health and
 * bullet pool are read by name through Inspector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Belderix.AI;
using Belderix.FPS;
using UnityEngine;
using Xunit;
using State = Belderix.AI.AI.State;

/// <summary>
/// One test a job of shared/JOBS.md, each on the example's scene played by the engine stand-in.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Replaced on every Play; Enemy, Current and Crouching read whatever scene was built last.
    /// </summary>
    private ExampleScene scene;
    private Enemy Enemy => scene.enemy;
    private Weapon Current => Inspector.Get<Weapon>(Enemy, "currentWeapon");
    private bool Crouching => Inspector.Get<bool>(Enemy, "isCrouch");

    /// <summary>
    /// The player stands at height 1 on the z axis, playerDistance along it.
    /// </summary>
    private void Play(AI.Behaviour behaviour, float playerDistance, WeaponType startWeapon = WeaponType.MP5) =>
        scene = new ExampleScene(behaviour, new Vector3(0, 1, playerDistance), startWeapon);

    /// <summary>
    /// Steps frames until done holds or the seconds run out, counting simulated time by
    /// Time.deltaTime. The final done() is checked again, so a condition met on the last frame
    /// still passes. If it already holds, no frame runs.
    /// </summary>
    private static bool RunUntil(Func<bool> done, float seconds)
    {
        for (var time = 0f; time < seconds && !done(); time += Time.deltaTime)
            EngineLoop.Frame();
        return done();
    }

    private bool RunUntil(State state, float seconds) => RunUntil(() => Enemy.currentState == state, seconds);

    /// <summary>
    /// The first pooled bullet of the weapon; indexing throws if the pool is empty.
    /// </summary>
    private static GameObject Bullet(Weapon weapon) => Inspector.Get<List<BulletHandler>>(weapon, "bullets")[0].gameObject;

    [Fact]
    public void StartArmsTheChosenWeaponOrFallsBackToTheKnife()
    {
        Play(AI.Behaviour.StationaryAttack, 40, WeaponType.Shotgun);
        // After one frame the shotgun is chosen but its object is not yet active; it only shows
        // after a further second.
        EngineLoop.Frame();
        Assert.Same(scene.shotgun, Current);
        Assert.False(scene.shotgun.gameObject.activeSelf);
        EngineLoop.Run(1);
        Assert.True(scene.shotgun.gameObject.activeSelf);
        Assert.False(scene.pistol.gameObject.activeSelf || scene.mp5.gameObject.activeSelf);
        Assert.Equal(scene.shotgun.range, Enemy.alertDistance);
        Assert.Equal(3, scene.animator.GetInteger("WeaponType"));
        Assert.True(scene.animator.GetBool("ShotgunAnim"));
        Assert.Equal(1, scene.animator.GetLayerWeight(1));

        // With M4 requested, the enemy ends up holding the knife instead.
        Play(AI.Behaviour.StationaryAttack, 40, WeaponType.M4);
        EngineLoop.Run(1.1f);
        Assert.Same(scene.knife, Current);
        Assert.Equal(0, scene.animator.GetInteger("ArmsState"));
        Assert.True(Inspector.Get<bool>(Enemy, "hasknife"));
    }

    [Fact]
    public void PatrolWalksToARandomPointInRangeAndOnToANewOne()
    {
        Play(AI.Behaviour.StationaryAttack, 40);
        Vector3? Destination() => Inspector.Get<Vector3?>(scene.agent, "destination");
        EngineLoop.Frame();
        var first = Destination().Value;
        Assert.Equal(State.PETROL, Enemy.currentState);
        Assert.Equal(1.5f, scene.agent.speed);
        // The first patrol point lies between 0.5 and 10 from the origin.
        Assert.InRange(Vector3.Distance(first, Vector3.zero), 0.5f, 10);
        // A new point is taken only once the enemy stands within 0.5 of the first one, ignoring
        // height.
        Assert.True(RunUntil(() => !first.Equals(Destination()), 15));
        var position = Enemy.transform.position;
        Assert.InRange(Vector3.Distance(new Vector3(position.x, 0, position.z), first), 0, 0.5f);
    }

    [Fact]
    public void AlertWithinAlertDistanceOrOnceDamaged()
    {
        Play(AI.Behaviour.StationaryAttack, 40);
        EngineLoop.Run(1.1f);
        Assert.Equal(State.PETROL, Enemy.currentState);
        // Moving the player to 15 ends patrol, moving back to 40 restores it the next frame, and
        // any damage alerts the enemy even at 40, straight into AIM.
        scene.player.transform.position = new Vector3(0, 1, 15);
        EngineLoop.Frame();
        Assert.NotEqual(State.PETROL, Enemy.currentState);
        scene.player.transform.position = new Vector3(0, 1, 40);
        EngineLoop.Frame();
        Assert.Equal(State.PETROL, Enemy.currentState);
        scene.head.ApplyDamage(1, null, false);
        EngineLoop.Frame();
        Assert.Equal(State.AIM, Enemy.currentState);
    }

    [Fact]
    public void StationaryAttackFiresInPlaceUntilAWallHidesThePlayer()
    {
        Play(AI.Behaviour.StationaryAttack, 8);
        EngineLoop.Frame();
        var position = Enemy.transform.position;
        EngineLoop.Run(1);
        Assert.Equal(State.FIRE, Enemy.currentState);
        // Rounds are spent while the enemy's position stays fixed.
        Assert.InRange(scene.mp5.bulletLeft, 10, 17);
        Assert.Equal(position, Enemy.transform.position);

        // A default capsule here spans y 0.5 to 1.5 on its axis with radius 0.5, so a ray at
        // height 1 from the enemy toward the player at z 8 hits its surface near z 3.5.
        // Physics.Raycast then reports the wall, the player counts as hidden, the state falls back
        // to AIM and no round is fired.
        var wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0, 1, 4);
        wall.AddComponent<CapsuleCollider>();
        // One frame lets the enemy register the wall before the rounds are counted.
        EngineLoop.Frame();
        var rounds = scene.mp5.bulletLeft;
        EngineLoop.Run(1);
        Assert.Equal(State.AIM, Enemy.currentState);
        Assert.Equal(rounds, scene.mp5.bulletLeft);
    }

    [Fact]
    public void AggressiveAttackChasesUntilItSeesThePlayerInRangeThenFires()
    {
        Play(AI.Behaviour.AggressiveAttack, 40);
        EngineLoop.Frame();
        // Damage alerts the enemy, which the player at 40 keeps out of sight or range, so it
        // chases.
        scene.head.ApplyDamage(1, null, false);
        EngineLoop.Run(0.5f);
        Assert.Equal(State.CHASE, Enemy.currentState);
        Assert.True(RunUntil(State.FIRE, 8));
        var position = Enemy.transform.position;
        EngineLoop.Run(0.5f);
        Assert.Equal(position, Enemy.transform.position);
        Assert.True(scene.mp5.bulletLeft < 20);

        // Moving the player away again returns the enemy to CHASE, not PETROL.
        scene.player.transform.position = new Vector3(0, 1, 80);
        EngineLoop.Frame();
        Assert.Equal(State.CHASE, Enemy.currentState);
    }

    [Fact]
    public void CoverAttackTakesTheFreeCoverInReachThenCrouchesAndThrowsOrFiresInTurn()
    {
        Play(AI.Behaviour.CoverAttack, 8);
        Enemy.useGrenadeInCover = true;
        EngineLoop.Frame();
        // The first point is taken and the second lies beyond the MP5's range minus 5.
        Assert.True(scene.covers[2].inCover);
        Assert.False(scene.covers[1].inCover);
        Assert.Equal(State.COVER, Enemy.currentState);
        Assert.True(RunUntil(() => Crouching, 6));
        var offset = Enemy.transform.position - scene.covers[2].transform.position;
        Assert.InRange(new Vector3(offset.x, 0, offset.z).magnitude, 0, 0.5f);
        EngineLoop.Run(0.5f);
        // Crouching in cover lowers the agent's base offset to about 0.5 within half a second.
        Assert.InRange(scene.agent.baseOffset, 0.5f, 0.55f);
        Assert.True(RunUntil(State.GRENADE, Enemy.coverTime));
        Assert.Same(scene.grenade, Current);
        // One throw uses the grenade's only round; the thrown grenade's object is active and the
        // weapon goes back to the MP5.
        Assert.True(RunUntil(() => scene.grenade.bulletLeft == 0, 1.1f));
        Assert.True(Bullet(scene.grenade).activeSelf);
        Assert.True(scene.animator.GetBool("Pull") && scene.animator.GetBool("Throw"));
        Assert.Same(scene.mp5, Current);

        // The next time no grenade is left: it switches to the first heavy weapon with ammo and fires.
        Assert.True(RunUntil(State.FIRE, 6));
        Assert.False(Enemy.useGrenadeInCover || Crouching);
        Assert.Same(scene.pistol, Current);
        EngineLoop.Run(0.5f);
        Assert.True(scene.pistol.bulletLeft < 12);

        // With the near cover already taken and the other beyond reach, the enemy skips cover and
        // fires at once.
        Play(AI.Behaviour.CoverAttack, 8);
        scene.covers[2].inCover = true;
        EngineLoop.Run(0.5f);
        Assert.Equal(State.FIRE, Enemy.currentState);
    }

    [Fact]
    public void ADryWeaponSwitchesToTheNextWithAmmoAndSwitchAndReloadHold()
    {
        Play(AI.Behaviour.StationaryAttack, 8);
        // One round left makes the MP5 run dry almost at once.
        scene.mp5.bulletLeft = 1;
        Assert.True(RunUntil(State.SWITCH_WEAPON, 2));
        Assert.Same(scene.pistol, Current);
        // The pistol holds fire for at least 0.9 seconds while the switch plays, then fires within
        // 0.3 more.
        EngineLoop.Run(0.9f);
        Assert.Equal(12, scene.pistol.bulletLeft);
        Assert.True(RunUntil(() => scene.pistol.bulletLeft < 12, 0.3f));

        // Reloading likewise holds fire for 1.9 seconds.
        Enemy.ReloadWeapon();
        var rounds = scene.pistol.bulletLeft;
        EngineLoop.Run(1.9f);
        Assert.Equal(rounds, scene.pistol.bulletLeft);
        Assert.True(RunUntil(() => scene.pistol.bulletLeft < rounds, 0.3f));

        Play(AI.Behaviour.StationaryAttack, 8);
        // With all three guns empty nothing is switched to; the enemy logs an error, keeps the MP5
        // and fires no bullet.
        scene.pistol.bulletLeft = scene.shotgun.bulletLeft = scene.mp5.bulletLeft = 0;
        var errors = new StringWriter();
        var console = Console.Error;
        // Console.Error is captured for the run and put back before the assertions.
        Console.SetError(errors);
        EngineLoop.Run(0.5f);
        Console.SetError(console);
        Assert.Contains("Hands UP Animation", errors.ToString());
        Assert.Same(scene.mp5, Current);
        Assert.False(Bullet(scene.mp5).activeSelf);
    }

    [Fact]
    public void CrouchLowersTheAgentOffsetOrWithTheAgentOffTheCapsule()
    {
        Play(AI.Behaviour.StationaryAttack, 40);
        EngineLoop.Frame();
        Enemy.Crouch(true);
        EngineLoop.Run(0.4f);
        // Crouching drops the enemy to about 0.5 high; standing raises the base offset back toward
        // 1.
        Assert.InRange(Enemy.transform.position.y, 0.5f, 0.55f);
        Enemy.Crouch(false);
        EngineLoop.Run(0.4f);
        Assert.InRange(scene.agent.baseOffset, 0.95f, 1);

        // With the enemy and agent disabled, crouching shrinks the capsule height to about 1
        // instead.
        Enemy.enabled = scene.agent.enabled = false;
        Enemy.Crouch(true);
        EngineLoop.Run(0.4f);
        Assert.InRange(Enemy.GetComponent<CapsuleCollider>().height, 1, 1.1f);
    }

    [Fact]
    public void WeaponFireLaunchesAPooledBulletThatSpeedsUpAndTurnsOffOnAHitOrAfterItsLife()
    {
        // Clears every object so only this weapon, its bullet and the wall take part.
        EngineLoop.Clear();
        var weapon = ExampleScene.AddWeapon(null, WeaponType.MP5, 20, 3, 4, 1);
        var bullet = Inspector.Get<List<BulletHandler>>(weapon, "bullets")[0];
        var wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0.2f, 0.4f, 15);
        wall.AddComponent<SphereCollider>().radius = 1;
        // Two shots reuse the same pooled bullet, which restarts at the weapon's position.
        weapon.Fire();
        weapon.Fire();
        Assert.Equal(2, weapon.bulletLeft);
        Assert.Equal(weapon.transform.position, bullet.transform.position);
        EngineLoop.Run(0.1f);
        Assert.True(bullet.speed > 20 && bullet.transform.position.z > 2);
        // The physics step's crossing check finds the wall, so the bullet stops near the sphere's
        // near surface around z 14 rather than passing through.
        Assert.True(RunUntil(() => !bullet.gameObject.activeSelf, 1));
        Assert.InRange(bullet.transform.position.z, 14, 15.2f);

        // With no wall the bullet outlives 1.9 seconds and turns off by 2.1.
        wall.SetActive(false);
        weapon.Fire();
        EngineLoop.Run(1.9f);
        Assert.True(bullet.gameObject.activeSelf);
        EngineLoop.Run(0.2f);
        Assert.False(bullet.gameObject.activeSelf);
        // Firing with no rounds launches nothing.
        weapon.bulletLeft = 0;
        weapon.Fire();
        Assert.False(bullet.gameObject.activeSelf);
    }

    [Fact]
    public void DamageScalesByBodyPartAndKillsTheEnemy()
    {
        Play(AI.Behaviour.CoverAttack, 8);
        Assert.True(RunUntil(() => Crouching, 6));
        // A 10-point head hit leaves health at 80 and sets OnHit; a further 40-point head hit
        // kills the enemy and frees its cover.
        scene.head.ApplyDamage(10, null, false);
        Assert.Equal(80, Inspector.Get<float>(Enemy, "health"));
        Assert.True(scene.animator.GetBool("OnHit"));
        scene.head.ApplyDamage(40, null, false);
        Assert.Equal(State.Death, Enemy.currentState);
        Assert.False(scene.covers[2].inCover);

        // The agent takes up the crouch's last base offset in the next frame.
        EngineLoop.Frame();
        var position = Enemy.transform.position;
        var rounds = scene.mp5.bulletLeft;
        // Once dead, the enemy neither moves nor fires for five seconds.
        EngineLoop.Run(5);
        Assert.Equal(position, Enemy.transform.position);
        Assert.Equal(rounds, scene.mp5.bulletLeft);
    }

    [Fact]
    public void AnimatorCallsSetTheirParametersAndTurnTheBones()
    {
        Play(AI.Behaviour.StationaryAttack, 40);
        EngineLoop.Frame();
        Enemy.Move(0.3f, 0.7f);
        Enemy.RpgAnimation(true);
        Enemy.SetUpperBodyLayer(0.75f);
        Enemy.StrafeAmmount(1);
        Assert.Equal(0.7f, scene.animator.GetFloat("MoveY"));
        Assert.True(scene.animator.GetBool("RPG"));
        Assert.Equal(0.75f, scene.animator.GetLayerWeight(2));
        // StrafeAmt moves toward 1 over time rather than being set outright, so right after the
        // call it lies between its ends.
        Assert.InRange(scene.animator.GetFloat("StrafeAmt"), 0.01f, 0.99f);
        Enemy.LerpArmsLayer();
        EngineLoop.Run(0.5f);
        // After half a second of LerpArmsLayer the arms layer weight lies between 0.02 and 0.03.
        Assert.InRange(scene.animator.GetLayerWeight(1), 0.02f, 0.03f);

        // A 90-degree yaw turns the head's forward to +x, a -90-degree pitch points the spine's
        // forward up, and a -90-degree yaw turns the chest to -x, each checked to 3 decimals.
        Enemy.SetHeadEulerAngle(new Vector3(0, 90, 0));
        Enemy.SetSpineEulerAngle(new Vector3(-90, 0, 0));
        Enemy.SetChestRotation(Quaternion.Euler(new Vector3(0, -90, 0)));
        Assert.Equal(1, scene.head.transform.forward.x, 3);
        Assert.Equal(1, scene.spine.forward.y, 3);
        Assert.Equal(-1, scene.chest.forward.x, 3);
    }
}
