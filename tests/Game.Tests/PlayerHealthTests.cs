/*
 * Runs one player through damage, death, frozen input and respawn, checking the HUD slider and
 * text and the animator flags at each stage. It also counts OnDeath calls. The HUD object stays
 * inactive while PlayerHUDUI is added and given its slider and text. That way the component first
 * runs with both references already in place.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class PlayerHealthTests : TestWorld
{
    [Fact]
    public void DamageDeathAndRespawnShowOnTheHudAndAnimatorAndDeathFreezesThePlayer()
    {
        MainCamera();
        GameObject player = Player();
        Animator animator = player.GetComponentInChildren<Animator>();
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        GameObject hud = new GameObject("HUD");
        hud.SetActive(false);
        Slider slider = new GameObject("Health Bar").AddComponent<Slider>();
        TextMeshProUGUI text = new GameObject("Health Text").AddComponent<TextMeshProUGUI>();
        PlayerHUDUI ui = hud.AddComponent<PlayerHUDUI>();
        Engine.Set(ui, "healthSlider", slider);
        Engine.Set(ui, "healthText", text);
        hud.SetActive(true);
        int deaths = 0;
        health.OnDeath += () => deaths++;
        Engine.Step();

        // 30 damage from 100 leaves 70, so the bar reads 70 / 100 = 0.7 and the text "70/100".
        health.TakeDamage(30);
        Assert.Equal(0.7f, slider.value, 3);
        Assert.Equal("70/100", text.text);
        Assert.True(animator.GetBool("Hit"));

        health.TakeDamage(100);
        // This hit lands on a player who is already dead. deaths staying at 1 shows that OnDeath
        // fires once, not once per overkill hit.
        health.TakeDamage(100);
        Assert.True(health.IsDead);
        Assert.Equal(1, deaths);
        Assert.True(animator.GetBool("Die") && animator.GetBool("IsDead"));

        // The aim is captured before any input, so the asserts below can show that moving, aiming
        // and shooting all do nothing while the player is dead.
        Vector3 aim = player.GetComponent<PlayerMovement>().LastAimDirection;
        Keyboard.current.wKey.Press();
        Mouse.current.position.Set(new Vector2(1900f, 540f));
        Mouse.current.leftButton.Press();
        Engine.Run(0.5f);
        Assert.Equal(Vector3.zero, player.transform.position);
        Assert.Equal(aim, player.GetComponent<PlayerMovement>().LastAimDirection);
        Assert.Null(Object.FindFirstObjectByType<ArrowProjectile>());

        // Respawn refills health to 100 and sets Revive while clearing IsDead.
        health.Respawn();
        Assert.Equal("100/100", text.text);
        Assert.True(animator.GetBool("Revive") && !animator.GetBool("IsDead"));
    }
}
