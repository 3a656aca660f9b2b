using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerHealthTests : TestWorld
{
    [Fact]
    public void DamageDeathAndRespawnShowOnTheHud()
    {
        GameObject player = Player();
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

        health.TakeDamage(30);
        Assert.Equal(0.7f, slider.value, 3);
        Assert.Equal("70/100", text.text);

        health.TakeDamage(100);
        health.TakeDamage(100);
        Assert.True(health.IsDead);
        Assert.Equal(1, deaths);

        health.Respawn();
        Assert.Equal("100/100", text.text);
    }
}
