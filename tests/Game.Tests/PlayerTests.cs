/*
 * Drives the player's movement, crossbow, no-shooting zone, stealth and story lock with simulated
 * keyboard, mouse and gamepad input. Each test steps the engine and then checks transforms,
 * rigidbody velocity, animator parameters, HUD text and the arrows that exist. Every test builds
 * its own player, usually at the origin. The helpers create input taps, enemies and arrow lookups
 * that the tests share.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class PlayerTests : TestWorld
{
    /// Screen points for the test camera: (960, 800) lies straight ahead of a player at the origin,
    /// row 540 meets the ground at z = 0.4, so (1900, 540) lies straight right of a player there.
    private static readonly Vector2 AheadOnScreen = new Vector2(960f, 800f);
    private static readonly Vector2 RightOnScreen = new Vector2(1900f, 540f);

    /// <summary>
    /// The single Step lets the press be seen for one frame. The release is not stepped, so the
    /// next Step or Run already sees the button up.
    /// </summary>
    private static void Tap(ButtonControl button)
    {
        button.Press();
        Engine.Step();
        button.Release();
    }

    /// <summary>
    /// Vertical velocity is dropped, so gravity or bouncing never counts toward the 5 units per
    /// second move speed checked below.
    /// </summary>
    private static float HorizontalSpeed(Rigidbody body)
    {
        return new Vector3(body.linearVelocity.x, 0f, body.linearVelocity.z).magnitude;
    }

    private static ArrowProjectile[] Arrows()
    {
        return Object.FindObjectsByType<ArrowProjectile>(FindObjectsSortMode.None);
    }

    /// <summary>
    /// The collider sits on a child and the HealthComponent on the root. Arrows hitting the child
    /// must therefore reach health through the parent, and a stuck arrow ends up inside the root's
    /// hierarchy.
    /// </summary>
    private static HealthComponent Enemy(Vector3 position, string tag = "Untagged")
    {
        GameObject enemy = new GameObject("Enemy") { tag = tag };
        enemy.transform.position = position;
        GameObject body = new GameObject("Body");
        body.transform.SetParent(enemy.transform, false);
        body.AddComponent<SphereCollider>().radius = 0.5f;
        return enemy.AddComponent<HealthComponent>();
    }

    [Fact]
    public void KeysMoveAtMoveSpeedAndMouseOrRightStickAims()
    {
        MainCamera();
        GameObject player = Player(new Vector3(0f, 0f, 0.4f));
        PlayerMovement movement = player.GetComponent<PlayerMovement>();
        Rigidbody body = player.GetComponent<Rigidbody>();
        Animator animator = player.GetComponentInChildren<Animator>();
        Transform visual = player.transform.GetChild(0);

        // From a player at z = 0.4 this point lies straight right, so the aim becomes +x and the
        // visual child turns to yaw 90.
        Mouse.current.position.Set(RightOnScreen);
        Engine.Run(0.5f);
        Assert.Equal(1f, movement.LastAimDirection.x, 3);
        Assert.Equal(90f, visual.eulerAngles.y, 0);

        // With the aim at +x, W carries the player along x. That is why the position check below
        // is on x, not z.
        Keyboard.current.wKey.Press();
        float fastest = 0f;
        // fastest keeps the peak horizontal speed over every step. The later assert can then catch
        // any overshoot above 5, not just the final speed.
        for (int i = 0; i < 30; i++)
        {
            Engine.Step();
            fastest = Mathf.Max(fastest, HorizontalSpeed(body));
        }

        Assert.True(player.transform.position.x > 1.5f);
        Assert.Equal(5f, HorizontalSpeed(body), 3);
        Assert.True(movement.IsMoving && animator.GetBool("IsMoving"));
        Assert.Equal(5f, animator.GetFloat("Speed"), 3);
        // W plus D is diagonal input. fastest still being 5 shows the combined direction is held
        // to move speed rather than about 7.07.
        Keyboard.current.dKey.Press();
        for (int i = 0; i < 30; i++)
        {
            Engine.Step();
            fastest = Mathf.Max(fastest, HorizontalSpeed(body));
        }

        Assert.Equal(5f, fastest, 3);
        Keyboard.current.wKey.Release();
        Keyboard.current.dKey.Release();
        // Half a second after release, speed is back to 0 and IsMoving is cleared on both the
        // component and the animator.
        Engine.Run(0.5f);
        Assert.Equal(0f, HorizontalSpeed(body), 3);
        Assert.False(movement.IsMoving || animator.GetBool("IsMoving"));

        // Stick left turns the aim to -x. eulerAngles reports that yaw of -90 as 270.
        Gamepad.Add().rightStick.Set(new Vector2(-1f, 0f));
        Engine.Run(0.5f);
        Assert.Equal(-1f, movement.LastAimDirection.x, 3);
        Assert.Equal(270f, visual.eulerAngles.y, 0);
    }

    [Fact]
    public void ClickShootsAVolleyThatPiercesSticksAndVanishes()
    {
        MainCamera();
        GameObject player = Player();
        PlayerCrossbowShooter shooter = player.GetComponent<PlayerCrossbowShooter>();
        CrossbowStats stats = Engine.Get<CrossbowStats>(shooter, "stats");
        // 3 arrows over a 30 degree spread fan out at -15, 0 and +15 degrees. Pierce 1 lets the
        // middle arrow pass the first enemy and reach the second.
        Engine.Set(stats, "arrowsPerShot", 3);
        Engine.Set(stats, "spreadAngle", 30f);
        Engine.Set(stats, "pierceCount", 1);
        // The project's layer matrix keeps the arrows of one volley, which start at one point, apart.
        Engine.Get<GameObject[]>(shooter, "arrowPrefabs")[0].layer = 8;
        Physics.IgnoreLayerCollision(8, 8);
        GameObject back = new GameObject("Crossbow_Back");
        GameObject hand = new GameObject("Crossbow_Hand");
        hand.SetActive(false);
        Engine.Set(shooter, "crossbowBackObject", back);
        Engine.Set(shooter, "crossbowHandObject", hand);
        // Both enemies stand on the aim line at height 1.1, the height the arrows are spawned at,
        // 4 and 7 units ahead.
        HealthComponent first = Enemy(new Vector3(0f, 1.1f, 4f));
        HealthComponent second = Enemy(new Vector3(0f, 1.1f, 7f));
        Mouse.current.position.Set(AheadOnScreen);
        Engine.Step();

        // The click locks movement and swaps the crossbow to the hand at once, but the arrows only
        // appear after a delay of up to 0.14 s.
        Tap(Mouse.current.leftButton);
        Assert.True(player.GetComponent<PlayerMovement>().IsMovementLocked);
        Assert.True(hand.activeSelf && !back.activeSelf);
        Assert.Empty(Arrows());
        Engine.Run(0.14f);
        ArrowProjectile[] volley = Arrows();
        Assert.Equal(3, volley.Length);
        Assert.All(volley, arrow => Assert.Equal(0f, (arrow.transform.position - new Vector3(0f, 1.1f, 0.75f)).magnitude, 3));
        // DeltaAngle turns an eulerAngles yaw of 345 into -15, so sorting gives -15, 0, 15 in
        // order.
        float[] yaws = volley.Select(arrow => Mathf.DeltaAngle(0f, arrow.transform.eulerAngles.y)).OrderBy(yaw => yaw).ToArray();
        Assert.Equal(new[] { -15f, 0f, 15f }, yaws.Select(yaw => (float)System.Math.Round(yaw)));
        Assert.All(volley, arrow => Assert.Equal(24f, arrow.GetComponent<Rigidbody>().linearVelocity.magnitude, 3));

        // By this point the shot is over: the crossbow is back on the back and movement is
        // unlocked, so a second click fires another volley.
        Engine.Run(0.25f);
        Assert.True(back.activeSelf && !hand.activeSelf);
        Assert.False(player.GetComponent<PlayerMovement>().IsMovementLocked);
        Tap(Mouse.current.leftButton);
        Engine.Run(0.2f);
        Assert.Equal(3, Arrows().Length);

        // After 2 s every arrow that missed is gone. The only one left is stuck in the farther
        // enemy as a child of it, which shows the pierced arrow stopped there.
        Engine.Run(2f);
        Assert.Equal(25, first.CurrentHealth);
        Assert.Equal(25, second.CurrentHealth);
        ArrowProjectile stuck = Assert.Single(Arrows());
        Assert.True(stuck.transform.IsChildOf(second.transform));
    }

    [Fact]
    public void ArrowKnocksBackAnEnemyTaggedRigIsDestroyedAndOtherFactionsAreNotHurt()
    {
        MainCamera();
        GameObject player = Player();
        // knockbackForce 4 should appear as the rig's z velocity once the arrow, flying along +z,
        // hits it.
        Engine.Set(Engine.Get<CrossbowStats>(player.GetComponent<PlayerCrossbowShooter>(), "stats"), "knockbackForce", 4f);
        // The Player-faction body stands in the arrow's path at z = 3. It stays at full health and
        // does not stop the arrow reaching the rig at z = 6.
        HealthComponent ally = Enemy(new Vector3(0f, 1.1f, 3f));
        Engine.Set(ally, "faction", CombatFaction.Player);
        HealthComponent rig = Enemy(new Vector3(0f, 1.1f, 6f), "Enemy");
        Rigidbody rigBody = rig.gameObject.AddComponent<Rigidbody>();
        Mouse.current.position.Set(AheadOnScreen);
        Engine.Step();

        Tap(Mouse.current.leftButton);
        Engine.Run(1f);
        Assert.Equal(ally.MaxHealth, ally.CurrentHealth);
        Assert.Equal(rig.MaxHealth - 25, rig.CurrentHealth);
        Assert.Equal(4f, rigBody.linearVelocity.z, 2);
        // Unlike the untagged enemies above, where an arrow stays stuck, hitting this
        // "Enemy"-tagged body with its own Rigidbody leaves no arrow behind.
        Assert.Empty(Arrows());
    }

    [Fact]
    public void AnimationEventSpawnsTheArrowAndEmptyAmmoBlocksTheShot()
    {
        MainCamera();
        GameObject player = Player();
        PlayerCrossbowShooter shooter = player.GetComponent<PlayerCrossbowShooter>();
        // In this mode the click spawns nothing by itself. The arrow comes only from the relay's
        // SpawnArrow, and ammo starts at 1.
        Engine.Set(shooter, "spawnArrowByAnimationEvent", true);
        Engine.Set(shooter, "useAmmo", true);
        shooter.SetAmmo(1);
        // The relay goes on the visual child, the object that holds the Animator.
        CrossbowAnimationEventRelay relay = player.transform.GetChild(0).gameObject.AddComponent<CrossbowAnimationEventRelay>();

        Tap(Mouse.current.leftButton);
        Engine.Run(0.2f);
        Assert.Empty(Arrows());
        relay.SpawnArrow();
        // The second call within the same shot adds no arrow, and ammo stops at 0 rather than
        // going below it.
        relay.SpawnArrow();
        Assert.Single(Arrows());
        Assert.Equal(0, shooter.CurrentAmmo);

        Engine.Run(1f);
        // Once the shot has ended, a click with 0 ammo does not start shooting at all.
        Tap(Mouse.current.leftButton);
        Assert.False(shooter.IsShooting);
    }

    [Fact]
    public void NoShootingZoneBlocksClicksUntilThePlayerLeaves()
    {
        MainCamera();
        GameObject zoneObject = new GameObject("No Shooting Zone");
        zoneObject.SetActive(false);
        zoneObject.AddComponent<SphereCollider>().radius = 1f;
        // The zone's 1-unit sphere at the origin contains the player spawned at the origin. The
        // zone stays inactive until its inspector defaults are applied.
        NoShootingZone zone = zoneObject.AddComponent<NoShootingZone>();
        InspectorReset(zone);
        zoneObject.SetActive(true);
        GameObject player = Player();
        Engine.Set(zone, "playerShooter", player.GetComponent<PlayerCrossbowShooter>());
        Mouse.current.position.Set(AheadOnScreen);
        Engine.Step();

        // The player starts inside the zone, so the click fires nothing.
        Tap(Mouse.current.leftButton);
        Engine.Run(0.5f);
        Assert.Empty(Arrows());

        // Another body passing through, and a second collider of the player's leaving, keep the zone shut.
        GameObject passer = new GameObject("Passer");
        passer.transform.position = new Vector3(0.9f, 0f, 0f);
        passer.AddComponent<SphereCollider>().radius = 0.3f;
        GameObject hitbox = new GameObject("Hitbox");
        hitbox.transform.SetParent(player.transform, false);
        SphereCollider hitboxCollider = hitbox.AddComponent<SphereCollider>();
        hitboxCollider.isTrigger = true;
        // One step lets the zone register both colliders entering. The next step moves both out
        // while the player's own collider is still inside.
        Engine.Step();
        passer.transform.position = new Vector3(5f, 0f, 0f);
        hitbox.transform.localPosition = new Vector3(0f, 0f, 5f);
        Engine.Step();
        Tap(Mouse.current.leftButton);
        Engine.Run(0.5f);
        Assert.Empty(Arrows());

        // One second of walking forward carries the player out of the 1-unit sphere.
        Keyboard.current.wKey.Press();
        Engine.Run(1f);
        Keyboard.current.wKey.Release();
        // Once the player is out, another body coming in does not shut it.
        passer.transform.position = new Vector3(0.9f, 0f, 0f);
        Tap(Mouse.current.leftButton);
        Engine.Run(0.2f);
        Assert.Single(Arrows());
    }

    [Fact]
    public void ShiftTogglesStealthThatDrainsRecoversAndStopsWhenEmpty()
    {
        // Stealth starts at 4 energy, shown as "4/4" as soon as the HUD activates.
        GameObject player = Player();
        PlayerStealthAbility stealth = player.GetComponent<PlayerStealthAbility>();
        GameObject effect = new GameObject("Stealth Effect");
        effect.SetActive(false);
        Engine.Set(stealth, "stealthEffectObject", effect);
        GameObject hud = new GameObject("HUD");
        hud.SetActive(false);
        TextMeshProUGUI text = new GameObject("Ability Text").AddComponent<TextMeshProUGUI>();
        Engine.Set(hud.AddComponent<PlayerHUDUI>(), "abilityText", text);
        hud.SetActive(true);
        Assert.Equal("4/4", text.text);

        Tap(Keyboard.current.leftShiftKey);
        Assert.True(stealth.IsStealthActive && effect.activeSelf);
        // One second of stealth takes the display from 4/4 to 3/4.
        Engine.Run(1f);
        Assert.Equal("3/4", text.text);
        Tap(Keyboard.current.leftShiftKey);
        Assert.False(stealth.IsStealthActive || effect.activeSelf);
        float stoppedAt = stealth.CurrentStealthEnergy;
        // Energy stays put for 1.4 s after stealth is turned off, so recovery does not begin
        // within that time.
        Engine.Run(1.4f);
        Assert.Equal(stoppedAt, stealth.CurrentStealthEnergy);

        Tap(Keyboard.current.leftShiftKey);
        Assert.True(stealth.IsStealthActive);
        // Three more seconds use up the rest of the energy. Stealth then switches itself off,
        // hides the effect and shows "0/4".
        Engine.Run(3f);
        Assert.False(stealth.IsStealthActive || effect.activeSelf);
        Assert.Equal("0/4", text.text);
        // With no energy left, Shift does not switch stealth on.
        Tap(Keyboard.current.leftShiftKey);
        Assert.False(stealth.IsStealthActive);

        Engine.Run(1.4f);
        Assert.Equal(0f, stealth.CurrentStealthEnergy);
        Engine.Run(3.1f);
        // After staying at 0 for 1.4 s, energy is back near 2 once 4.5 s have passed since it
        // stopped. Yet Shift still does not start stealth at that partial level.
        Assert.Equal(2f, stealth.CurrentStealthEnergy, 1);
        Tap(Keyboard.current.leftShiftKey);
        Assert.False(stealth.IsStealthActive);
        Engine.Run(3.1f);
        Assert.Equal("4/4", text.text);
    }

    [Fact]
    public void NestedStoryLocksFreezeInputUntilTheLastPop()
    {
        MainCamera();
        GameObject player = Player();
        // Two pushes and one pop leave one lock in place, so everything below must stay frozen.
        PlayerStoryLock storyLock = player.GetComponent<PlayerStoryLock>();
        PlayerStealthAbility stealth = player.GetComponent<PlayerStealthAbility>();
        Mouse.current.position.Set(AheadOnScreen);
        storyLock.PushLock();
        storyLock.PushLock();
        storyLock.PopLock();

        // W stays held through the lock, and Shift and the click are tapped while it holds.
        Keyboard.current.wKey.Press();
        Tap(Mouse.current.leftButton);
        Tap(Keyboard.current.leftShiftKey);
        Engine.Run(0.5f);
        Assert.Equal(Vector3.zero, player.transform.position);
        Assert.Empty(Arrows());
        Assert.False(stealth.IsStealthActive);

        // The last pop frees input. The still-held W then moves the player forward with no new
        // press, and a fresh click and Shift now work.
        storyLock.PopLock();
        Tap(Mouse.current.leftButton);
        Tap(Keyboard.current.leftShiftKey);
        Engine.Run(1f);
        Assert.True(player.transform.position.z > 0.5f);
        Assert.Single(Arrows());
        Assert.True(stealth.IsStealthActive);
    }
}
